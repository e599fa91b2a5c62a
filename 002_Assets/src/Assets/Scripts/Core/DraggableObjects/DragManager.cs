using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Manages all relationships with the draggable objects.
/// </summary>
public class DragManager : MonoBehaviour {
	/// <summary>
	/// The instance of the class.
	/// </summary>
	private static DragManager _instance;

	[SerializeField]
	private SelectionManager m_selectionManager;

	[SerializeField]
	private InputHandler m_inputHandler;

	public Transform DragPivot {
		get {
			return m_dragPivot;
		}
	}

	[SerializeField]
	private Transform m_dragPivot;

	private Transform m_draggableParent;
	
	private Transform m_currentDraggableObject;

	private EnvironmentManager m_environmentManager;

	private bool m_dragging;

	/// <summary>
	/// Generation counter for drags: each new selection and each release increments it. Drag
	/// coroutines capture it at start and stop once it changes.
	/// </summary>
	private int m_selectionIndex;

	private Vector3 m_dragPointerPosition = Vector3.zero;

	private float m_hangingEffect;

	private Vector3 m_pickOffset = Vector3.zero;

	private Vector3 m_farReference;
	private Vector3 m_nearReference;

	private CharacterBehaviour m_draggingCharacter;


	private bool m_pausedDrag;

	/// <summary>
	/// Delegate for dragging objects
	/// </summary>
	public delegate void DraggingObjectHandler(DraggableObject draggable);

	/// <summary>
	/// Occurs when dragges object.
	/// </summary>
	public event DraggingObjectHandler OnDraggedObject;

	/// <summary>
	/// Gets the instance of this class.
	/// </summary>
	/// <returns>The instance.</returns>
	public static DragManager GetInstance()
	{
		// Looked up lazily and cached. It stays null, and the lookup repeats, while no DragManager
		// is in the scene.
		if (_instance == null)
			_instance = FindObjectOfType<DragManager>();
		
		return _instance;
	}

	/// <summary>
	/// Sets all relationships.
	/// </summary>
	void Start()
	{
		m_environmentManager = EnvironmentManager.GetInstance();

		m_selectionManager.OnSelectedObject += CheckForDraggableObject;

		// Near and far references are refreshed at the start of every environment transition.
		// Height-based depth therefore always uses the environment being entered.
		m_environmentManager.BeginTransition += (EnvironmentTransitionEventArgs t) => {
			SetReferences(t.Environment.Midground, t.Environment.Foreground);
		};

        m_inputHandler.OnPressed += UpdatePointer;
        // A release ends any drag only by bumping the counter. The running coroutine notices on
        // its next frame and cleans up there.
        m_inputHandler.OnReleased += (delegate (Vector2 screenPosition)
        {
            Release();
        });
	}

	public void SetReferences(Vector3 farReference, Vector3 nearReference)
	{
		m_farReference = farReference;
		m_nearReference = nearReference;
	}

	public bool IsDragging
	{
		get
		{
			// True for the whole drag, including frames without pointer input. m_dragging is only
			// the per-frame input flag.
			return m_currentDraggableObject != null;
		}
	}

	/// <summary>
	/// Begin to drag
	/// </summary>
	/// <param name="selectable">Selectable object.</param>
	/// <param name="pressedPosition">Pressed position.</param>
	void CheckForDraggableObject(SelectableObject selectable, Vector3 pressedPosition)
	{
		// Incremented before the draggable check, so selecting anything, draggable or not, ends
		// the current drag.
		m_selectionIndex++;

		DraggableObject draggable = selectable.GetComponent<DraggableObject>();
		
		if (draggable != null)
		{
			if (!draggable.enabled)
				return;

			if (draggable.usePickOffset)
			{
				// Keeps the grab point relative to the object in the screen plane only. Target
				// (2,1,5) pressed at (1.5,0,3) gives (0.5,1,0).
				m_pickOffset = draggable.Target.position - pressedPosition;
				m_pickOffset.z = 0;
			}
			else
			{
				m_dragPivot.position = draggable.transform.position;
				m_pickOffset = Vector3.zero;
			}

			m_dragPivot.position = pressedPosition;
			DragObject(draggable);
		}
	}

	public void DragObject(DraggableObject draggable)
	{
		m_currentDraggableObject = draggable.Target;

		// A rooted object resists until the pointer is pulled more than rooted units away from it.
		if (draggable.rooted > 0)
		{
			StartCoroutine(DraggingRooted(draggable));
		}
		else
		{
			CharacterBehaviour character = draggable.GetComponent<CharacterBehaviour>();
			
			// check if the character is being carried to hide the character
			if (character != null)
			{
				int state = character.GetState();
				
				// A character can only be dragged while in the carried state. Otherwise the
				// current object is cleared so IsDragging stays false.
				if (state != (int) State.IS_CARRIED)
				{
					m_currentDraggableObject = null;
					return;
				}

				m_draggingCharacter = character;
			}
			
			// The parent is recorded only when it is not already the pivot. A repeated drag, such
			// as after unrooting, would otherwise record the pivot as the parent to restore.
			if (draggable.Target.parent != m_dragPivot)
			{
				m_draggableParent = draggable.Target.parent;
			}

			draggable.Target.parent = m_dragPivot;

			draggable.Target.localPosition = new Vector3(draggable.Target.localPosition.x, draggable.transform.localPosition.y, 0);

			if (draggable.hangingEffect)
				m_hangingEffect = 0;
			
			// Stops running tweens, such as a release-inertia tween, so they do not fight the
			// pivot.
			Tweens.StopTweens(draggable.Target);
			
			StartCoroutine(DragObjectRoutine(draggable));
		}
	}

	public void Release()
	{
		m_selectionIndex++;
	}

	IEnumerator DraggingRooted(DraggableObject draggable)
	{
		int selectionIndex = m_selectionIndex;
		
		m_inputHandler.OnDragged += UpdatePointer;
		m_inputHandler.OnHold += UpdatePointer;
		
		// The loop first runs a frame after the drag starts.
		yield return null;
		
		while (selectionIndex == m_selectionIndex && m_currentDraggableObject != null)
		{
			// Projects the pointer onto the plane of the target's z, measured from the camera.
			Vector3 newPosition = Mathematiks.FindPointInScreenBasedOnDepth(-CameraManager.GetInstance().GetActiveCamera().transform.position.z + draggable.Target.position.z, m_dragPointerPosition);

			Vector3 direction = (newPosition - draggable.Target.position).normalized;

			float angle = Vector3.Angle(direction, Vector3.up);
			// Tilt is limited to 30 degrees from up, and PI/6 is that same 30 degrees.
			if (angle > 30)
			{
				direction = Vector3.RotateTowards(Vector3.up, direction, Mathf.PI / 6f, 0);
			}

			draggable.Target.up = Vector3.Lerp(draggable.Target.up, direction, Time.deltaTime * 10);

			
			// Pulling past the root distance unroots the object and switches to a normal drag. The
			// selection index is unchanged, so the new coroutine keeps running. The break lets
			// this routine drop its own pointer subscriptions.
			if (Vector3.Distance(newPosition, draggable.Target.position) > draggable.rooted)
			{
				draggable.Unroot();

				DragObject(draggable);

				break;
			}

			yield return true;
		}
		
		m_inputHandler.OnDragged -= UpdatePointer;
		m_inputHandler.OnHold -= UpdatePointer;
	}

	IEnumerator DragObjectRoutine(DraggableObject draggable)
	{
		int selectionIndex = m_selectionIndex;

		m_inputHandler.OnDragged += UpdatePointer;
        m_inputHandler.OnHold += UpdatePointer;

		Vector3 draggablePosition = m_dragPivot.position;

		float depth = m_dragPivot.position.z - CameraManager.GetInstance().GetActiveCamera().transform.position.z;

		Recipient hoverRecipient = null;

		// release the draggable
		PressableObject.PressableObjectDelegate customOnRelease = () =>
        {
            m_inputHandler.OnDragged -= UpdatePointer;
            m_inputHandler.OnHold -= UpdatePointer;
			
			if (m_currentDraggableObject != null)
			{
				m_currentDraggableObject.parent = m_draggableParent;
				m_currentDraggableObject = null;
			}

            if (draggable != null)
			{
				if (hoverRecipient != null)
				{
					hoverRecipient.HoverExit(draggable);
				}

				CheckDropOnRecipient(draggable);
			}

			m_draggingCharacter = null;
		};

		draggable.OnReleased += customOnRelease;

		yield return 0;
		
		while (selectionIndex == m_selectionIndex && m_currentDraggableObject != null)
		{
			// only move on update if the pointer is dragging the mouse
			if (m_dragging)
			{
				if (m_draggingCharacter != null)
				{
					// treat the dragged position towards a world space respective to the current camera angle (effects the initial position with the pick offset set positions
					draggable.Target.localPosition = Vector3.Lerp(draggable.Target.localPosition, Quaternion.Euler(-draggable.Target.eulerAngles) * (draggable.Target.position - m_draggingCharacter.HandPivotLeft.position), Time.deltaTime * 6);
				}

				bool validRecipient = false;

				// check the recipients
				if (draggable.fitInRecipients)
				{
					// check for recipient using raycast
					Ray ray = CameraManager.GetInstance().GetActiveCamera().ScreenPointToRay(m_dragPointerPosition);
					
					RaycastHit[] hits = Physics.RaycastAll(ray, 100, LayerMasksDefinitions.GetInstance().GetInteractionMask());
					
					Recipient closestRecipient = null;
					
					foreach (RaycastHit hit in hits)
					{
						Recipient recipient = hit.transform.GetComponent<Recipient>();

						if (recipient != null)
						{
							// pass on collider on self
							GameObject draggableGameObject = draggable.gameObject;
							GameObject recipientGameObject = recipient.gameObject;
							if (recipientGameObject == draggableGameObject || !draggable.FitOnRecipient(recipient)) continue;

							// Among fitting recipients under the pointer, the one with the
							// greatest z wins.
							if (closestRecipient == null || recipient.transform.position.z > closestRecipient.transform.position.z)
							{
								closestRecipient = recipient;
							}
						}
					}
					
					// if we are on top of a recipient - move it there
					if (closestRecipient != null)
					{
						Vector3 pivotPosition = closestRecipient.GetPivotPosition(draggable);
						
						// A zero pivot is treated as no pivot, so a recipient whose pivot sits
						// exactly at the world origin is ignored.
						if (pivotPosition != Vector3.zero)
						{
							validRecipient = true;

							m_dragPivot.position = Vector3.Lerp(m_dragPivot.position, pivotPosition, Time.deltaTime * 5);

							bool placeOnHoverRecipient = false;

							// Exit is always sent to the old recipient before enter is sent to the
							// new one. Enter fires once per change, not every frame.
							if (hoverRecipient == null)
							{
								placeOnHoverRecipient = true;
							}
							else if (hoverRecipient != closestRecipient)
							{
								placeOnHoverRecipient = true;

								hoverRecipient.HoverExit(draggable);
								draggable.OnHoverOutRecipient(hoverRecipient);
							}

							if (placeOnHoverRecipient)
							{
								closestRecipient.HoverEnter(draggable);
								draggable.OnHoverRecipient(closestRecipient);
								hoverRecipient = closestRecipient;
							}
						}
					}
				}

				// if we are not on a recipient we go back to default behaviour
				if (!validRecipient)
				{
					Vector3 newPosition = new Vector3();
					
					// move the pivot around at the correct depth - for world/backgroung draggables
					if (draggable.depthBasedOnHeight)
					{
						// The interpolation factor is height*1.2-0.2, and Mathf.Lerp clamps it.
						// The bottom sixth of the screen stays at the near depth, mid-screen gives
						// 0.4, and the top gives the far depth.
						depth = Mathf.Lerp(-Vector3.Distance(m_nearReference, CameraManager.GetInstance().GetActiveCamera().transform.position), -Vector3.Distance(m_farReference, CameraManager.GetInstance().GetActiveCamera().transform.position), (GetPointerRelativeHeight() * 1.2f) - 0.2f);

						newPosition = Mathematiks.FindPointInScreenBasedOnDepth(depth, m_dragPointerPosition);
					}
					// move the pivot around at z zero for certain draggable - for inventory and environment draggables
					else if (draggable.LerpToZOffset)
					{
						newPosition = Mathematiks.FindPointInScreenBasedOnDepth(-CameraManager.GetInstance().GetActiveCamera().transform.position.z + m_environmentManager.CurrentEnvirontment.Foreground.z, m_dragPointerPosition);
					}
					// move the pivot around at the correct depth for foreground draggable - for environment pickups
					else
					{
						newPosition = Mathematiks.FindPointInScreenBasedOnDepth(-m_environmentManager.CurrentEnvirontment.DraggableObjectsDistance, m_dragPointerPosition);
					}
					
										
					// check if we can drag lower than the object collider and hit the floor
					CheckGround(ref newPosition);
					
					// The target position is still computed while drag is suppressed, but the
					// pivot does not follow it.
					if (!draggable.SupressDrag)
					{
						Vector3 pivotPosition = m_dragPivot.position;
	
						pivotPosition.x = Mathf.Lerp(m_dragPivot.position.x, newPosition.x, Time.deltaTime * 10);
						pivotPosition.y = Mathf.Lerp(m_dragPivot.position.y, newPosition.y, Time.deltaTime * 10);
						pivotPosition.z = Mathf.Lerp(m_dragPivot.position.z, newPosition.z, Time.deltaTime * 10);
	
						m_dragPivot.position = pivotPosition;
					}

					// debug lines
					Debug.DrawLine(newPosition, newPosition + Vector3.up, Color.red);

					if (hoverRecipient != null)
					{
						hoverRecipient.HoverExit(draggable);
						draggable.OnHoverOutRecipient(hoverRecipient);
						hoverRecipient = null;
					}
				}

				// Movement of the pivot since the last frame that had input.
				Vector3 delta = m_dragPivot.position - draggablePosition;

				// rotate draggable as a hanging effect
				if (draggable.hangingEffect)
				{
					// Decays toward zero, adds the horizontal motion, and is clamped to [-1,1],
					// which gives up to ±60° of swing. A delta.x of 0.3 from rest tilts about
					// -18°.
					m_hangingEffect = Mathf.Lerp(m_hangingEffect, 0, Time.deltaTime * 10);
					m_hangingEffect += delta.x;
					m_hangingEffect = Mathf.Clamp(m_hangingEffect, -1f, 1f);
					m_dragPivot.rotation = Quaternion.Lerp(m_dragPivot.rotation, Quaternion.Euler(new Vector3(0, 0, -60 * m_hangingEffect)), Time.deltaTime * 6);
				}

				draggablePosition = m_dragPivot.position;
				
				if (OnDraggedObject != null)
				{
					OnDraggedObject(draggable);
				}

				draggable.Dragged();
				
				m_dragging = false;
			}
			
			yield return 0;
		}
		
		// release the draggable when the manager is released
		if (draggable != null)
		{
			// Unsubscribed so handlers do not pile up across later drags of the same object.
			draggable.OnReleased -= customOnRelease;
		}

		// return the transform back to its original parent
		if(m_currentDraggableObject != null && m_draggableParent != null)
		{
			m_currentDraggableObject.parent = m_draggableParent;
		}
	}

	/// <summary>
	/// Checks how close the dragging object is to the ground
	/// </summary>
	/// <returns>The ground.</returns>
	/// <param name="currentPosition">Current position.</param>
	void CheckGround(ref Vector3 currentPosition)
	{
		if (m_currentDraggableObject == null)
			return;

		Vector3 colliderOffset = Vector3.zero;
		
		// find collider with offset from the center position
		BoxCollider boxCollider = m_currentDraggableObject.GetComponent<BoxCollider>();
		if (boxCollider != null)
		{
			// Offset from the transform to the bottom of the collider.
			colliderOffset = boxCollider.center - new Vector3(0, boxCollider.bounds.extents.y, 0);
		}
		else
		{
			SphereCollider sphereCollider = m_currentDraggableObject.GetComponent<SphereCollider>();
			if (sphereCollider != null)
			{
				colliderOffset = sphereCollider.center - new Vector3(0, sphereCollider.bounds.extents.y, 0);
			}
			else
			{
				CapsuleCollider capsuleCollider = m_currentDraggableObject.GetComponent<CapsuleCollider>();
				if (capsuleCollider != null)
				{
					colliderOffset = capsuleCollider.center - new Vector3(0, capsuleCollider.bounds.extents.y, 0);
				}
			}
		}

		// The ray starts 3 units above the object so the floor is still found when the object dips
		// slightly below it.
		Ray ray = new Ray(m_currentDraggableObject.position + new Vector3(0, 3, 0), Vector3.down);
		
		RaycastHit hit;
		
		if (Physics.Raycast(ray, out hit, 100, LayerMasksDefinitions.GetInstance().environmentLayerMask))
		{
			// Keeps the object's collider bottom 0.25 above the floor. With the floor at 0, the
			// object 0.5 above the pivot and an offset of -0.5, the pivot y cannot drop below
			// 0.25.
			currentPosition.y = Mathf.Clamp(currentPosition.y, hit.point.y + 0.25f - (m_currentDraggableObject.position.y - m_dragPivot.position.y) - colliderOffset.y, 100);
		}
	}

	void UpdatePointer(Vector2 position)
	{
		if (m_pausedDrag)
			return;
		
		m_dragPointerPosition = position;
		m_dragging = true;
	}

	float GetPointerRelativeHeight()
	{
		// Screen y starts at the bottom, so this gives 0 at the bottom and 1 at the top.
		return m_dragPointerPosition.y / Screen.height;
	}

	/// <summary>
	/// Overload matching the signature of the drag and hold events.
	/// </summary>
	void UpdatePointer(Vector2 position, Vector2 delta)
	{
		UpdatePointer(position);
	}

	/// <summary>
	/// Dcks if the draggable is close enough to a recipient to drop it in
	/// </summary>
	/// <param name="draggable">Draggable.</param>
	void CheckDropOnRecipient(DraggableObject draggable)
	{
        if (draggable == null)
            return;

        if (!draggable.fitInRecipients)
            return;

		// check for recipient using raycast
		Ray ray = CameraManager.GetInstance().GetActiveCamera().ScreenPointToRay(m_dragPointerPosition);

		RaycastHit[] hits = Physics.RaycastAll(ray, 100, LayerMasksDefinitions.GetInstance().GetInteractionMask());

		Recipient closestRecipient = null;

		foreach (RaycastHit hit in hits)
		{
			Recipient recipient = hit.transform.GetComponent<Recipient>();

			if (recipient != null)
			{
				// pass on collider on self
				GameObject draggableGameObject = draggable.gameObject;
				GameObject recipientGameObject = recipient.gameObject;
				if (recipientGameObject == draggableGameObject) continue;

				if (closestRecipient == null || recipient.transform.position.z > closestRecipient.transform.position.z)
				{
					closestRecipient = recipient;
				}
			}
		}
		
		// if we are on top of a recipient - attemp to drop it
		if (closestRecipient != null)
		{
			Vector3 pivotPosition = closestRecipient.GetPivotPosition(draggable);

			if (pivotPosition != Vector3.zero)
			{
				// Snaps the object onto the pivot before the recipient and draggable are notified.
				draggable.Target.position = closestRecipient.GetPivotPosition(draggable);
				
				closestRecipient.DropOnRecipient(draggable);

				draggable.DroppedOnRecipient(closestRecipient);
			}
		}
	}
}
