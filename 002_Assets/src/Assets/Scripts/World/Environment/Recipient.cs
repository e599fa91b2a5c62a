/*
 * Drop target for draggable objects. It reports drops and hover enter/exit through events and
 * supplies the pivot where objects are placed. Each hover enter starts a coroutine that fires
 * OnHoverStay after hoverStayThreshold seconds, but only if that same hover is still active.
 */
using UnityEngine;

public class Recipient : MonoBehaviour 
{
	[SerializeField] protected Transform m_pivot;

	public delegate void DraggableDropHandler(DraggableObject draggable);

	public event DraggableDropHandler OnDroppedObject;
	public event DraggableDropHandler OnHoverEnter;
	public event DraggableDropHandler OnHoverExit;
	public event DraggableDropHandler OnHoverStay;

	public virtual void DropOnRecipient(DraggableObject draggable)
	{
	    if (OnDroppedObject != null)
		    OnDroppedObject(draggable);
	}

	public virtual Vector3 GetPivotPosition(DraggableObject draggable)
	{
	    return m_pivot.position;
	}

	public virtual void HoverEnter(DraggableObject draggable)
	{
		if (OnHoverEnter != null)
			OnHoverEnter(draggable);
		hovering = true;
		m_hoverIndex++;
		StartCoroutine(HoverStayRoutine(draggable));
	}

	public virtual void HoverExit(DraggableObject draggable)
	{
		if (OnHoverExit != null)
			OnHoverExit(draggable);
		hovering = false;
	}
	
	bool hovering;
	int m_hoverIndex;
	public float hoverStayThreshold = 0.5f;
	/// <summary>
	/// The captured index detects a newer hover: exiting and re-entering within the threshold bumps
	/// m_hoverIndex, so only the latest routine can fire.
	/// </summary>
	System.Collections.IEnumerator HoverStayRoutine(DraggableObject draggable)
	{
		if (OnHoverStay != null)
		{
			var index = m_hoverIndex;
			yield return new WaitForSeconds(hoverStayThreshold);
			if (m_hoverIndex == index && hovering)
				OnHoverStay(draggable);
		}
	}
}
