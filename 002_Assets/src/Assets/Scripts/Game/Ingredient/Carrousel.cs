/*
 * A pressable carousel of items loaded from Resources. BeginUpdateModel starts a new view model,
 * UpdateModel adds one object pool per resource path, and EndUpdateModel takes one object from
 * each pool and schedules UpdatePositions. Starting at the current index, UpdatePositions spreads
 * visible items along the line from the queue start to the queue end, and only the focused item
 * keeps its collider. Items whose names are in HiddenViewObjects are skipped. An item dragged far
 * enough is replaced by a new object from its pool, the carousel advances, and the thrown object
 * goes back to its pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static Tweens;

public class Carrousel : PressableObject
{
	[SerializeField]
	Transform m_selectionDisplayPosition;
	[SerializeField]
	Transform m_queueInitialPosition;
	[SerializeField]
	Transform m_queueEndPosition;
	[SerializeField]
	int m_maxNextVisibleItems = 2;

	GameObject m_lastActiveObject;
	int m_index = 0;
	ViewModel m_viewModel;

	public void BeginUpdateModel ()
	{
		// Resets the index and replaces the model reference. Objects belonging to the previous
		// model are destroyed only by Clear.
		m_index = 0;
		m_viewModel = new ViewModel (this, m_queueInitialPosition);
	}

	public void UpdateModel (string resourcePath)
	{
		// BeginUpdateModel must be called first, because m_viewModel is null until then.
		m_viewModel.Add (resourcePath);
	}

	public void EndUpdateModel ()
	{
		if (m_viewModel == null) {
			return;
		}
		m_viewModel.Commit ();
		// Invoke by name with a short delay runs the layout on a later frame rather than right
		// away.
		Invoke ("UpdatePositions", 0.01f);
	}

	public void Clear (float delay)
	{
		if (m_viewModel == null) {
			return;
		}
		// Disables only the collider of the current item, which is the only collider
		// UpdatePositions leaves on, so it cannot be dragged while destruction waits.
		DisableColliders (m_viewModel);
		StartCoroutine (DestroyViewModel (m_viewModel, delay));
	}

	void DisableColliders (ViewModel model)
	{
		if (model.ViewObjects.Count == 0) {
			return;
		}
		model.ViewObjects [m_index].GetComponent<Collider> ().enabled = false;
	}

	IEnumerator DestroyViewModel (ViewModel model, float delay)
	{
		// The non-anchor children are collected before the delay. Anything parented to the
		// carousel after this point is not destroyed here.
		var dangling = FindDangling ();
		yield return new WaitForSeconds (delay);
		for (var i = 0; i < model.ViewObjects.Count; i++) {
			Destroy (model.ViewObjects [i].gameObject);
			// Each view object is paired with the pool at the same index.
			model.ViewObjectPools [i].DestroyAll (0f);
		}
		DestroyDanglingObjects (dangling);
		// The lists are cleared on the model that m_viewModel still references, so later
		// UpdatePositions and Clear calls find it empty.
		model.ViewObjectPools.Clear ();
		model.ViewObjects.Clear ();
	}

	List<Transform> FindDangling ()
	{
		var dangling = new List<Transform> ();
		foreach (var child in transform) {
			var childAsTransform = child as Transform;
			if (childAsTransform == null) {
				continue;
			}
			// The three anchor transforms are kept, and every other child of the carousel counts
			// as dangling.
			if (ReferenceEquals (childAsTransform, m_queueEndPosition.transform) ||
			    ReferenceEquals (childAsTransform, m_queueInitialPosition.transform) ||
			    ReferenceEquals (childAsTransform, m_selectionDisplayPosition.transform)) {
				continue;
			}
			dangling.Add (childAsTransform);
		}
		return dangling;
	}

	void DestroyDanglingObjects (List<Transform> dangling)
	{
		foreach (var transform in dangling) {
			Destroy (transform.gameObject);
        }
    }

	public void Next ()
	{
		// Checking for visible items first stops the recursive Next below from looping forever
		// when every item is hidden.
		if (m_viewModel == null || GetValidObjects ().Count == 0) {
			return;
		}
		// Example: with three items and index 2, the index wraps to 0. If item 0 is hidden, Next
		// recurses and lands on item 1.
		m_index ++;
		if (m_index >= m_viewModel.ViewObjects.Count) {
			m_index = 0;
		}
		if (ShouldHideObject (m_viewModel.ViewObjects[m_index])) {
			Next ();
		} else {
			Invoke ("UpdatePositions", 0.01f);
		}
	}

	public void UpdatePositions ()
	{
		if (m_viewModel == null || m_viewModel.ViewObjects.Count == 0) {
			return;
		}
		var validViewObjects = m_viewModel.ViewObjects;

		// Next moves m_index to a visible item, and the loop below starts from that new index.
		if (ShouldHideObject (m_viewModel.ViewObjects[m_index])) {
			Next ();
		}

		var shouldUpdateFocus = true;
		var validCount = 0;
		var maxValidCount = 0;
		var index = m_index;
		// Visits every object exactly once, starting at m_index and wrapping at the end of the
		// list.
		while (validCount < validViewObjects.Count) {
			if (index >= validViewObjects.Count) {
				index = 0;
			}
			var currentObject = validViewObjects [index];
			currentObject.transform.StopTweens ();
			var shouldHide = ShouldHideObject (validViewObjects [index]);
			// maxValidCount is the slot the next visible item would take. A hidden item decrements
			// it below, so it does not use up a slot.
			if (maxValidCount > m_maxNextVisibleItems + 1 || shouldHide) {
				currentObject.SetActive (false);
			} else {
				currentObject.SetActive (true);
				// Example: with m_maxNextVisibleItems at 2, visible items take t = 0, 1/3, 2/3 and
				// 1, and the fifth visible item onward is deactivated.
				var t = ((float)maxValidCount) / ((float)m_maxNextVisibleItems + 1);
				currentObject.transform.position = Vector3.Lerp (m_queueInitialPosition.position, m_queueEndPosition.position, t);
				// Only the first visible item, the focus, gets an enabled collider.
				currentObject.GetComponent<Collider> ().enabled = shouldUpdateFocus;

				currentObject.transform.localRotation = Quaternion.identity;

				if (shouldUpdateFocus) {
					m_lastActiveObject = currentObject;
				}
				shouldUpdateFocus = false;
			}

			if (shouldHide) {
				maxValidCount--;
			}
			validCount++;
			maxValidCount++;
			index = index + 1;
		}
	}

	bool ShouldHideObject (GameObject obj)
	{
		for (int i = 0; i < m_viewModel.HiddenViewObjects.Count; i++)
		{
			// Matching is by GameObject name, so every object that shares a hidden name is hidden.
			if (m_viewModel.HiddenViewObjects[i].Equals(obj.name))
			{
				return true;
			}
		}
		return false;
	}

	public void HideViewObject(string viewObjectName)
	{
		if (m_viewModel.HiddenViewObjects.Contains(viewObjectName))
		{
			return;
		}
		// A name is recorded only if some current view object has that exact name.
		for (int i = 0; i < m_viewModel.ViewObjects.Count; i++)
		{
			if (m_viewModel.ViewObjects[i].name.Equals(viewObjectName)) {
				m_viewModel.HiddenViewObjects.Add(viewObjectName);
        		break;
			}
		}
	}

	public void UnhideViewObject(GameObject viewObject)
	{
		// Collapses a doubled "(Clone)" suffix in the object's own name before comparing it with
		// the hidden names.
		viewObject.name = viewObject.name.Replace("(Clone)(Clone)","(Clone)");
		for (int i = 0; i < m_viewModel.HiddenViewObjects.Count; i++)
		{
			if (viewObject.name.Equals(m_viewModel.HiddenViewObjects[i]))
			{
				m_viewModel.HiddenViewObjects.RemoveAt(i);
				break;
			}
		}
	}

	List<GameObject> GetValidObjects()
	{
		List<GameObject> valid = new List<GameObject>();
		for (int i = 0; i < m_viewModel.ViewObjects.Count; i++)
		{
			if (!ShouldHideObject(m_viewModel.ViewObjects[i]))
			{
				valid.Add(m_viewModel.ViewObjects[i]);
			}
		}
		return valid;
	}

	/// <summary>
	/// Per-load state. ViewObjects[i] is the object currently shown for ViewObjectPools[i].
	/// </summary>
	class ViewModel
	{
		public readonly List<GameObject> ValidViewObjects = new List<GameObject> ();
		public readonly List<GameObject> ViewObjects = new List<GameObject> ();
		public readonly List<ObjectPool> ViewObjectPools = new List<ObjectPool> ();
		public readonly List<GameObject> Dangling = new List<GameObject> ();
		public readonly List<string> HiddenViewObjects = new List<string> ();

		readonly Carrousel m_owner;
		readonly Transform m_initialPosition;

		public ViewModel (Carrousel owner, Transform initialPosition)
		{
			m_owner = owner;
			m_initialPosition = initialPosition;
		}

		public void Add (string resourcePath)
		{
			var resource = Resources.Load (resourcePath) as GameObject;
			if (resource == null) {
				Debug.Log (string.Format ("Carrousel::ViewModel::Add - An error occured loading '{0}' from Resources - Ignoring!", resourcePath));
				return;
			}
			var pool = new ObjectPool(resource);
			// A failed load adds no pool, so pool indices stay contiguous and, after Commit, match
			// the positions in ViewObjects.
			pool.Index = ViewObjectPools.Count;
			// Runs for each object the pool creates: parents the object under the carousel and
			// hooks its release handling.
			pool.CreationCallback = (gObj) => {
				gObj.transform.parent = m_owner.transform;
				var draggable = gObj.GetComponent<DraggableObject>();
				draggable.OnReleased += () => {
					var dragAmount = draggable.GetDragAmount();
					dragAmount.z = 0;
					// The drag is measured in the x/y plane only. Example: a drag of (0.3, 0.3, 1)
					// has magnitude about 0.42, which is over 0.4, so the item is thrown.
					if (dragAmount.magnitude > 0.4f) {
						// The slot gets a new object from the same pool before advancing, so the
						// carousel still shows an item for this pool.
						ViewObjects[pool.Index] = pool.Acquire();
                        m_owner.Next();
						gObj.gameObject.SetActive(true);
						gObj.GetComponent<Collider>().enabled = false;

						// Throws the object along its drag delta scaled by 50, plus 2 on z, over
						// one second, then deactivates it and returns it to the pool.
						gObj.transform.PlayTweenPositionWithGravity(gObj.transform.position + (draggable.GetDelta() * 50.0f) + new Vector3(0,0,2), 1, EasingMode.outQuad, EasingMode.outQuad, EasingMode.outQuad, () => {
							gObj.gameObject.SetActive(false);
							pool.Release(gObj);
						});
					} else {
						// A short drag tweens the object back to the queue start over 0.3 seconds.
						gObj.transform.PlayTweenPosition(m_initialPosition.position, 0.0f, 0.3f, EasingMode.outQuad, EasingMode.outQuad, EasingMode.outQuad, null);
					}
				};
			};
			ViewObjectPools.Add (pool);
		}

		public void Commit ()
		{
			foreach (var objectPool in ViewObjectPools) {
				// Takes one object per pool, in pool order, which keeps pool.Index aligned with
				// ViewObjects.
				ViewObjects.Add (objectPool.Acquire());
			}
		}
	}
}
