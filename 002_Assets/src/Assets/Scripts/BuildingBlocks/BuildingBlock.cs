/*
 * Makes a physics block draggable by touch across a ring-shaped building plane around the camera's
 * ground point, then on release hands it to physics, throws it, or arcs it back to where it was
 * picked up. OnPointerDown freezes the body and starts sampling drag velocity, OnPointerDrag
 * places the block along the touch ray and smooths it, and OnPointerUp chooses drop, throw or
 * snap-back from that state. Collision callbacks keep a list of touching blocks and start impact
 * sounds or a fade-out. Several coroutines compare an id counter so that a newer run silences an
 * older one. After a drop in the plane, a coroutine waits for all of the controller's blocks to
 * settle and reports a successful or failed stack.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BuildingBlock : MonoBehaviour, IInteractable
{
	/// <summary>
	/// Per-component SmoothDamp velocities for the rotation's x, y, z and w; reset to identity at
	/// each drag start.
	/// </summary>
	private Quaternion rotDampVelocity = Quaternion.identity;
	private float rotSmoothTime = 0.1f;
	private float dragDistSmoothTime = 0.1f;

	public Transform[] collisionTestTransforms;
	public Renderer[] shadowRenderers;
	public AudioClip[] impactClips;
	/// <summary>
	/// Update only tests floor shadows while the block is below this height and its body is awake.
	/// </summary>
	public float shadowTestTreshold = 0.8f;

	/// <summary>
	/// Filled on collision enter and emptied on exit; cleared at drag start, after its count has
	/// been saved in wasInContactOnDragBegin.
	/// </summary>
	private List<BuildingBlock> buildingBlocksInContact = new List<BuildingBlock>();

	[HideInInspector]
	public Collider[] colliders = new Collider[0];
	[HideInInspector]
	public Rigidbody rgdBody;
	[HideInInspector]
	public Vector3 checkPos;

	private Camera cam;
	private Vector3 initPosition;
	private Quaternion initRotation;
	private Quaternion targetRotation;
	private Vector2 touchVelocty = Vector2.zero;
	private Vector3 targetDragPosition;
	private Vector3 dragVelocity = Vector3.zero;
	/// <summary>
	/// Lift applied while the touch lands on the building plane; also added to the position probed
	/// for overlaps.
	/// </summary>
	private Vector3 dragOffset = new Vector3(0, 0.4f, 0);
	private float dragDistVelocity;
	private Renderer rend;
	private Vector3[] collisionTestPoints;
	private float[] collisionTestVectorMagnitudes;
	private float currDragDistance;
	private int buildingBlocksLayer;
	private bool wasInContactOnDragBegin;
	private bool isInBuildingPlane;
	/// <summary>
	/// Bumped on each SnapToInitPosition call so an earlier snap still running stops moving the
	/// block.
	/// </summary>
	private int snapToInitPositionID;
	private bool wasBehindBuildingPlane;
	private Projector shadowProjector;
	/// <summary>
	/// Held so OnPointerUp can stop this exact coroutine instance.
	/// </summary>
	private IEnumerator trackDragVelocityCoroutine;
	private Material transparentMaterial;
	private Vector3 maxToleranceOffset = new Vector3(0, 0.4f, 0);
	/// <summary>
	/// Eased toward dragOffset or zero so the lift fades in and out over about 0.1 s.
	/// </summary>
	private Vector3 currentToleranceOffset = Vector3.zero;
	private Vector3 toleranceOffsetVelocity = Vector3.zero;
	private bool preventThrowing;
	private Transform[] shadowTransforms;
	private AudioSource aSource;
	private bool isDragged;
	private bool interactable = true;
	private int setShadowProjectorActiveID;

	void Awake()
	{
		// NameToLayer returns -1 for an unknown layer, in which case no collider matches in the
		// collision callbacks.
		buildingBlocksLayer = LayerMask.NameToLayer("BuildingBlocks");
	}

	// Use this for initialization
	void Start ()
	{
		rgdBody = GetComponent<Rigidbody>();
		colliders = GetComponentsInChildren<Collider>();
		cam = BuildingBlocksController.Instance.buildingBlocksCamera;
		rend = GetComponent<Renderer>();
		// Precomputes each edge length of the closed loop of test transforms, the last wrapping to
		// the first; four transforms give edges 0-1, 1-2, 2-3 and 3-0.
		collisionTestPoints = new Vector3[collisionTestTransforms.Length];
		collisionTestVectorMagnitudes = new float[collisionTestPoints.Length];
		for (int i = 0; i < collisionTestVectorMagnitudes.Length; i++)
		{
			collisionTestVectorMagnitudes[i] = (collisionTestTransforms[(i + 1) % collisionTestTransforms.Length].position - collisionTestTransforms[i].position).magnitude;
		}

		rend.material = BuildingBlocksController.Instance.GetNextMaterial();
		transparentMaterial = BuildingBlocksController.Instance.GetTransparentMaterial();

		shadowProjector = gameObject.GetComponentInChildren<Projector>();
		// The projector stays off until a drag begins.
		shadowProjector.enabled = false;

		// Cached so the per-frame floor test reads shadow heights directly.
		shadowTransforms = new Transform[shadowRenderers.Length];
		for (int i = 0; i < shadowTransforms.Length; i++)
		{
			shadowTransforms[i] = shadowRenderers[i].transform;
		}

		aSource = GetComponent<AudioSource>();
	}

	void Update()
	{
		if (transform.position.y < shadowTestTreshold && !rgdBody.IsSleeping())
		{
			TestFloorShadows();
		}
	}

	void OnCollisionEnter(Collision collision)
	{
		// Both blocks of a pair receive this callback; only the faster one plays a sound, so one
		// hit gives one sound, and equal speeds give none.
		if (collision.collider.gameObject.layer == buildingBlocksLayer)
		{
			BuildingBlock bb = collision.collider.gameObject.GetComponentInParent<BuildingBlock>();
			if (bb != null)
			{
				if (!buildingBlocksInContact.Contains(bb))
				{
					buildingBlocksInContact.Add(bb);
				}

				if (rgdBody.velocity.sqrMagnitude > bb.rgdBody.velocity.sqrMagnitude)
				{
					PlayImpactSfx(collision.relativeVelocity.magnitude);
				}
			}
		}
		else if (interactable && IsPosBehindBuildingPlane(transform.position))
		{
			// A hit on anything other than a block while beyond the plane's outer edge starts the
			// fade-out; a hit below 1.6 also triggers the controller's negative reaction.
			FadeOut();
			if (transform.position.y < 1.6f)
			{
				BuildingBlocksController.Instance.MiffyNegativeReaction();
			}
		}
	}

	void OnCollisionExit(Collision collision)
	{
		if (collision.collider.gameObject.layer == buildingBlocksLayer)
		{
			BuildingBlock bb = collision.collider.gameObject.GetComponentInParent<BuildingBlock>();
			if (bb != null)
			{
				if (buildingBlocksInContact.Contains(bb))
				{
					buildingBlocksInContact.Remove(bb);
				}
			}
		}
	}

	void OnBecameInvisible()
	{
		// Only notifies when the controller exists and its object is active in the hierarchy.
		if (BuildingBlocksController.Instance != null
			&& BuildingBlocksController.Instance.gameObject != null
			&& BuildingBlocksController.Instance.gameObject.activeInHierarchy)
		{
			BuildingBlocksController.Instance.BlockWanderedOffScreen(this);
		}
	}

	public bool HasActiveInteraction()
	{
		return isDragged;
	}

	public void OnPointerDown(InputManager.MyTouch touch)
	{
		if (!interactable)
		{
			return;
		}

		isDragged = true;
		// Kinematic body and disabled colliders let the block follow the touch without physics
		// pushing it or other blocks.
		rgdBody.isKinematic = true;
		SetCollidersActive(false);

		// Pick-up pose saved for SnapToInitPosition.
		initPosition = transform.position;
		initRotation = transform.rotation;

		BuildingBlocksController.Instance.WakeUpRigidbodies();
		BuildingBlocksController.Instance.buildingPlnaneCollider.enabled = true;

		// Starting from the current camera distance keeps the first smoothed drag frame from
		// jumping.
		currDragDistance = (cam.transform.position - transform.position).magnitude;
		dragDistVelocity = 0;
		rotDampVelocity = Quaternion.identity;
		wasInContactOnDragBegin = buildingBlocksInContact.Count > 0;
		buildingBlocksInContact.Clear();

		// Target is a small random yaw between -5 and 5 degrees that the drag eases into.
		targetRotation = Quaternion.Euler(Vector3.up * UnityEngine.Random.Range(-5f, 5f));
		// A block picked up beyond the outer edge is released to physics on drop instead of
		// snapped back.
		wasBehindBuildingPlane = IsPosBehindBuildingPlane(initPosition);

		shadowProjector.enabled = true;

		trackDragVelocityCoroutine = TrackDragVelocity(touch);
		StartCoroutine(trackDragVelocityCoroutine);

		preventThrowing = false;

		BuildingBlocksController.Instance.MakeMiffyLookAt(transform);
	}

	public void OnPointerDrag(InputManager.MyTouch touch)
	{
		if (!interactable)
		{
			return;
		}

		Ray originalRay = cam.ScreenPointToRay(touch.position);
		Ray invertedRay = BuildingBlocksController.InvertRay(cam.ScreenPointToRay(touch.position), 100);
		Vector3 intersection = BuildingBlocksController.GetIntersectionWithCollider(invertedRay, BuildingBlocksController.Instance.buildingPlnaneCollider);
		Vector3 offset;

		float targetDragDistance;
		// Probes at the lifted position the block would take on the plane.
		bool hasCollisionAtTargetPosition = TestCollisionAtPosition(intersection + dragOffset);
		// If the plane hit is below ground or blocked, the block floats at the controller's fixed
		// drag distance with a longer projector reach; otherwise it sits at the plane
		// intersection's distance, lifted by dragOffset.
		if (intersection.y < 0 || hasCollisionAtTargetPosition)
		{
			targetDragDistance = BuildingBlocksController.Instance.dragDistance;
			isInBuildingPlane = false;
			shadowProjector.farClipPlane = 3;
			offset = Vector3.zero;
		}
		else
		{
			isInBuildingPlane = true;
			targetDragDistance = (intersection - cam.transform.position).magnitude;
			shadowProjector.farClipPlane = 1;
			offset = dragOffset;
		}

		currentToleranceOffset = Vector3.SmoothDamp(currentToleranceOffset, offset, ref toleranceOffsetVelocity, 0.1f);

		currDragDistance = Mathf.SmoothDamp(currDragDistance, targetDragDistance, ref dragDistVelocity, dragDistSmoothTime);
		// Placed along the uninverted touch ray so it stays under the finger whatever the
		// distance.
		transform.position = cam.transform.position + originalRay.direction * currDragDistance + currentToleranceOffset;

		// Pushes the block up by any part of its bounds below y = 0; a bounds minimum of -0.2
		// raises it by 0.2.
		if (rend.bounds.min.y < 0)
		{
			transform.position += Vector3.down * rend.bounds.min.y;
		}

		// Each quaternion component is damped on its own toward targetRotation with the shared
		// smooth time.
		transform.rotation = new Quaternion(
			Mathf.SmoothDamp(transform.rotation.x, targetRotation.x, ref rotDampVelocity.x, rotSmoothTime),
			Mathf.SmoothDamp(transform.rotation.y, targetRotation.y, ref rotDampVelocity.y, rotSmoothTime),
			Mathf.SmoothDamp(transform.rotation.z, targetRotation.z, ref rotDampVelocity.z, rotSmoothTime),
			Mathf.SmoothDamp(transform.rotation.w, targetRotation.w, ref rotDampVelocity.w, rotSmoothTime));

		// True once the smoothed distance is within 0.05 of its target.
		preventThrowing = (Mathf.Abs(targetDragDistance - currDragDistance) < 0.05f);

		checkPos = transform.position;
	}

	public void OnPointerUp(InputManager.MyTouch touch)
	{
		if (!interactable)
		{
			return;
		}

		isDragged = false;
		shadowProjector.enabled = false;

		// Released to physics when dropped in the plane, when it touched other blocks at pick-up,
		// or when it started behind the plane; otherwise it is thrown or snapped back.
		if (isInBuildingPlane || wasInContactOnDragBegin || wasBehindBuildingPlane)
		{
			// Outside the plane and overlapping another block: every block in the controller list
			// gets drag 10 for 0.25 s. The test runs before the colliders are re-enabled below.
			if (!isInBuildingPlane && TestCollisionAtPosition(transform.position))
			{
				for (int i = 0; i < BuildingBlocksController.Instance.buildingBlocks.Count; i++)
				{
					BuildingBlocksController.Instance.buildingBlocks[i].DampenExplosion();
				}
			}

			rgdBody.isKinematic = false;
			SetCollidersActive(true);

			// Throws need drag speed above 5 units per second and a direction not mostly along z;
			// a drag velocity of (6,0,0) gives 36 > 25 and z = 0, so it throws.
			if (dragVelocity.sqrMagnitude > 25
				&& Mathf.Abs(dragVelocity.normalized.z) < 0.8f)
			{
				Throw();
			}

			if (isInBuildingPlane)
			{
				StartCoroutine(TestForSuccessfullStackCoroutine());
			}
		}
		else
		{
			if (dragVelocity.sqrMagnitude > 25
				&& Mathf.Abs(dragVelocity.normalized.z) < 0.8f)
			{
				rgdBody.isKinematic = false;
				SetCollidersActive(true);
				Throw();
			}
			else
			{
				StartCoroutine(SnapToInitPosition());
			}
		}

		// Drag velocity sampling ends with the drag.
		StopCoroutine(trackDragVelocityCoroutine);
	}

	private void Throw()
	{
		// Uses half the drag speed; an upward flick stronger than its sideways part also gets
		// forward z of four times its y. For (2,12,0): (1,6,0), then z = 24, squared length 613,
		// under 900, so it is kept.
		Vector3 throwVelocity = dragVelocity * 0.5f;

		if (throwVelocity.y > 0 && throwVelocity.y > Mathf.Abs(throwVelocity.x))
		{
			throwVelocity.z = throwVelocity.y * 4;
		}

		// Caps the throw at 30 units per second; VelocityChange applies it regardless of mass.
		if (throwVelocity.sqrMagnitude > 900)
		{
			throwVelocity = throwVelocity.normalized * 30;
		}

		rgdBody.AddForce(throwVelocity, ForceMode.VelocityChange);
	}

	/// <summary>
	/// Animates the projector's far clip plane to 1 or 0 over 0.3 s per unit of change, so going
	/// from 3 to 1 takes 0.6 s. A newer call bumps the id, and the older loop exits without its
	/// final step.
	/// </summary>
	private IEnumerator SetShadowProjectorActive(bool b)
	{
		setShadowProjectorActiveID++;
		int internalID = setShadowProjectorActiveID;
		shadowProjector.enabled = true;
		float time = 0;
		float targetFarClipPlane = b ? 1 : 0;
		float startFarClipPlane = shadowProjector.farClipPlane;
		float duration = Mathf.Abs(targetFarClipPlane - startFarClipPlane) * 0.3f;

		while (time < duration && internalID == setShadowProjectorActiveID)
		{
			shadowProjector.farClipPlane = Mathf.Lerp(startFarClipPlane, targetFarClipPlane, time / duration);

			time += Time.deltaTime;
			yield return null;
		}

		if (internalID == setShadowProjectorActiveID)
		{
			if (b)
			{
				shadowProjector.farClipPlane = targetFarClipPlane;
			}
			else
			{
				shadowProjector.enabled = false;
			}
		}
	}

	public void DampenExplosion()
	{
		StartCoroutine(DampenExplosionCoroutine());
	}

	private IEnumerator DampenExplosionCoroutine()
	{
		// Drag is set back to 0 afterwards, not to any earlier value.
		rgdBody.drag = 10;

		yield return new WaitForSeconds(0.25f);

		rgdBody.drag = 0;
	}

	private IEnumerator SnapToInitPosition()
	{
		snapToInitPositionID++;
		int internalID = snapToInitPositionID;

		float time = 0;
		float distance = (transform.position - initPosition).magnitude;
		// Travel takes 0.1 s per unit, capped at 0.67 s: 4 units take 0.4 s and 10 units take 0.67
		// s.
		float duration = Mathf.Min(0.67f, distance * 0.1f);

		// The pivot is the midpoint dropped below ground by 0.35 × distance; slerping the two
		// offsets around it moves the block along an arc.
		Vector3 pivot = (transform.position + initPosition) * 0.5f;
		pivot.y = -distance * 0.35f;
		Vector3 fromVector = transform.position - pivot;
		Vector3 toVector = initPosition - pivot;

		transform.rotation = targetRotation;

		while (time < duration && internalID == snapToInitPositionID)
		{
			transform.position = Vector3.Slerp(fromVector, toVector, time / duration) + pivot;
			time += Time.deltaTime;
			yield return null;
		}

		if (internalID == snapToInitPositionID)
		{
			transform.position = initPosition;
			rgdBody.isKinematic = false;
			SetCollidersActive(true);

			// The look-at override is stopped only when no other block is still being dragged.
			if (BuildingBlocksController.Instance.NoBlocksDragging())
			{
				BuildingBlocksController.Instance.lookAtOverride.Stop();
			}
		}
	}

	public void OnPointerUpAsButton(InputManager.MyTouch touch)
	{
		//don't need this one
	}

	private void SetCollidersActive(bool b)
	{
		for (int i = 0; i < colliders.Length; i++)
		{
			colliders[i].enabled = b;
		}
	}

	/// <summary>
	/// Places the test points with the current rotation at pos and casts along each loop edge
	/// against the block layer mask, returning on the first hit. During a drag the block's own
	/// colliders are disabled, so the rays only meet other blocks.
	/// </summary>
	private bool TestCollisionAtPosition(Vector3 pos)
	{
		for (int i = 0; i < collisionTestPoints.Length; i++)
		{
			collisionTestPoints[i] = (transform.rotation * collisionTestTransforms[i].localPosition) + pos;
		}

		for (int i = 0; i < collisionTestPoints.Length; i++)
		{
			Vector3 vec = collisionTestPoints[(i + 1) % collisionTestPoints.Length] - collisionTestPoints[i];

			if (Physics.Raycast(collisionTestPoints[i], vec, collisionTestVectorMagnitudes[i], BuildingBlocksController.Instance.buldingBlocksLayerMask))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// The three plane tests use horizontal distance d from the camera's ground point and radius r:
	/// in front when d &lt; r-1, in the plane when r-1 &lt; d &lt; r+1, behind when d &gt; r+1.
	/// With r = 5, d = 4.5 is in the plane and d = 6.2 is behind; d exactly 4 or 6 matches none.
	/// </summary>
	private bool IsPosInFrontOfBuildingPlane(Vector3 pos)
	{
		Vector3 buildingPosition = cam.transform.position;
		buildingPosition.y = 0;
		pos.y = 0;
		return (pos - buildingPosition).magnitude < (BuildingBlocksController.Instance.buildingPlaneRadius - 1);
	}

	public bool IsMostlyVisible()
	{
		// Only the pivot's screen point is tested against the screen rectangle.
		Vector3 p = cam.WorldToScreenPoint(transform.position);
		if (p.x > Screen.width || p.y > Screen.height || p.x < 0 || p.y < 0)
		{
			return false;
		}

		return true;
	}

	public bool IsInFrontOfBuildingPlane()
	{
		return IsPosInFrontOfBuildingPlane(transform.position);
	}

	private bool IsPosBehindBuildingPlane(Vector3 pos)
	{
		Vector3 buildingPosition = cam.transform.position;
		buildingPosition.y = 0;
		pos.y = 0;
		return (pos - buildingPosition).magnitude > (BuildingBlocksController.Instance.buildingPlaneRadius + 1);
	}

	public bool IsInBuildingPlane()
	{
		return IsPosInBuildingPlane(transform.position);
	}

	private bool IsPosInBuildingPlane(Vector3 pos)
	{
		Vector3 buildingPosition = cam.transform.position;
		buildingPosition.y = 0;
		pos.y = 0;
		float dist = (pos - buildingPosition).magnitude;

		return (dist < (BuildingBlocksController.Instance.buildingPlaneRadius + 1) && dist > (BuildingBlocksController.Instance.buildingPlaneRadius - 1));
	}

	private IEnumerator TestForSuccessfullStackCoroutine()
	{
		// The id is static, so a newer drop by any block cancels an older test.
		BuildingBlocksController.successfullStackCoroutineID++;
		int internalID = BuildingBlocksController.successfullStackCoroutineID;

		List<BuildingBlock> buildingBlocks = BuildingBlocksController.Instance.buildingBlocks;
		for (int i = 0; i < buildingBlocks.Count; i++)
		{
			buildingBlocks[i].checkPos = buildingBlocks[i].transform.position;
		}

		float t = 0;
		// Waits until every body sleeps, the test is superseded, or 3 s pass.
		while (!AreAllBlocksSleeping() && internalID == BuildingBlocksController.successfullStackCoroutineID && t < 3)
		{
			t += Time.deltaTime;
			yield return null;
		}

		if (internalID != BuildingBlocksController.successfullStackCoroutineID)
		{
			yield break;
		}

		if (IsPosInBuildingPlane(transform.position))
		{
			// This block's own settling is discounted, so only other blocks' movement since the
			// drop counts.
			checkPos = transform.position;

			// Total movement under 1 passes; three blocks that each moved 0.2 sum to 0.6.
			if (GetPositionDiffOfAllBlocks() < 1)
			{
				if (transform.position.y > 1f && BuildingBlocksController.Instance.NoBlocksDragging())
				{
					BuildingBlocksController.Instance.MiffyPositiveReaction();
				}
			}

			t = 0;
			while (internalID == BuildingBlocksController.successfullStackCoroutineID && t < 1)
			{
				t += Time.deltaTime;
				yield return null;
			}

			if (internalID != BuildingBlocksController.successfullStackCoroutineID)
			{
				yield break;
			}

			// Checks again after a further second, measured from the same snapshots, before
			// reporting success.
			if (GetPositionDiffOfAllBlocks() < 1)
			{
				//successfull stack
				BuildingBlocksController.Instance.OnSuccessfullStack();
				yield break;
			}
		}

		//unsuccessfull stack
		Debug.Log("Not a successfull stack");
		BuildingBlocksController.Instance.MiffyNegativeReaction();
	}

	private float GetPositionDiffOfAllBlocks()
	{
		float diff = 0;
		for (int i = 0; i < BuildingBlocksController.Instance.buildingBlocks.Count; i++)
		{
			// Sums each block's distance from its checkPos.
			diff += (BuildingBlocksController.Instance.buildingBlocks[i].transform.position - BuildingBlocksController.Instance.buildingBlocks[i].checkPos).magnitude;
		}

		return diff;
	}

	private bool AreAllBlocksSleeping()
	{
		for (int i = 0; i < BuildingBlocksController.Instance.buildingBlocks.Count; i++)
		{
			// Blocks without a rigidbody count as sleeping.
			if (BuildingBlocksController.Instance.buildingBlocks[i].rgdBody != null && !BuildingBlocksController.Instance.buildingBlocks[i].rgdBody.IsSleeping())
			{
				return false;
			}
		}

		return true;
	}

	private IEnumerator TrackDragVelocity(InputManager.MyTouch touch)
	{
		touchVelocty = Vector2.zero;
		dragVelocity = Vector3.zero;
		Vector2 prevTouchPosition = touch.position;
		Vector3 prevBlockPosition = transform.position;

		while (true)
		{
			// Samples every 0.05 s, and ×20 turns the change into per-second units: a block that
			// moved 0.3 in a sample gives 6. Runs until OnPointerUp stops it.
			touchVelocty = (touch.position - prevTouchPosition) * 20;
			prevTouchPosition = touch.position;

			dragVelocity = (transform.position - prevBlockPosition) * 20;
			prevBlockPosition = transform.position;

			yield return new WaitForSeconds(0.05f);
		}
	}

	private void FadeOut()
	{
		StartCoroutine(FadeOutCoroutine());
	}

	private IEnumerator FadeOutCoroutine()
	{
		// Set first so later pointer events are ignored during and after the fade.
		interactable = false;

		// Polls every 0.5 s until the body sleeps before fading.
		while (!rgdBody.IsSleeping())
		{
			yield return new WaitForSeconds(0.5f);
		}

		rend.material = transparentMaterial;

		float time = 0;
		Color c = rend.material.color;
		float duration = 0.5f;
		Color shadowColor = Color.white;
		if (shadowRenderers.Length > 0)
		{
			shadowColor = shadowRenderers[0].material.color;
		}

		while (time < duration)
		{
			// Alpha goes from 1 to 0 over 0.5 s, and the shadows follow the block's alpha.
			c.a = Mathf.Lerp(1, 0, time / duration);
			rend.material.color = c;

			shadowColor.a = c.a;
			for (int i = 0; i < shadowRenderers.Length; i++)
			{
				shadowRenderers[i].material.color = shadowColor;
			}

			time += Time.deltaTime;
			yield return null;
		}

		BuildingBlocksController.Instance.WakeUpRigidbodies();
		// Once faded, the controller is told as if the block had left the screen.
		BuildingBlocksController.Instance.BlockWanderedOffScreen(this);
	}

	private void TestFloorShadows()
	{
		for (int i = 0; i < shadowRenderers.Length; i++)
		{
			// Starts a fade-in and a deactivation watcher for each shadow below 0.03.
			if (shadowTransforms[i].position.y < 0.03f)
			{
				ActivateShadow(i);
			}
		}
	}

	private void ActivateShadow(int i)
	{
		StartCoroutine(FadeInShadowCoroutine(i));
		StartCoroutine(CheckForShadowDeactivation(i));
	}

	private IEnumerator FadeInShadowCoroutine(int i)
	{
		shadowRenderers[i].enabled = true;
		Color c = shadowRenderers[i].material.color;
		float startAlpha = c.a;
		float time = 0;
		// Duration scales with the missing alpha: a start alpha of 0.5 takes 0.3 s, and a full
		// alpha skips the loop. The fade stops early if the shadow lifts.
		float duration = 0.6f * (1-startAlpha);

		while (time < duration && (shadowTransforms[i].position.y < 0.03f))
		{
			c.a = Mathf.Lerp(startAlpha, 1, time / duration);
			shadowRenderers[i].material.color = c;
			time += Time.deltaTime;
			yield return null;
		}

		if (shadowTransforms[i].position.y < 0.03f)
		{
			c.a = 1;
			shadowRenderers[i].material.color = c;
		}
	}

	private IEnumerator CheckForShadowDeactivation(int i)
	{
		// Waits until the shadow transform rises to 0.03 or above, then hides the shadow at zero
		// alpha.
		while (shadowTransforms[i].position.y < 0.03f)
		{
			yield return null;
		}

		Color c = shadowRenderers[i].material.color;
		c.a = 0;
		shadowRenderers[i].material.color = c;
		shadowRenderers[i].enabled = false;
	}

	private void PlayImpactSfx(float impactMagnitude)
	{
		Debug.Log("impactMagnitude: " + impactMagnitude);

		// Volume is relative speed over 10, clamped to 0..1: 4 gives 0.4 and 15 gives 1. Pitch is
		// randomised between 0.7 and 1.3, and the integer Range picks any clip index below the
		// array length.
		float volume = Mathf.Clamp(impactMagnitude / 10f, 0f, 1f);
		aSource.pitch = UnityEngine.Random.Range(0.7f, 1.3f);
		aSource.PlayOneShot(impactClips[UnityEngine.Random.Range(0, impactClips.Length)], volume);
	}
}
