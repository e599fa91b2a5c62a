/*
 * Attaches one object at a time to a holding pivot and keeps it posed there. Hold first drops any
 * object already held. It then reparents the target under the pivot with a Holdable offset, makes
 * its Rigidbody kinematic, disables ReturnToPosition and hooks its DraggableObject's press to
 * Drop. Drop reverses each of these steps and restores the original parent. Carriable views are
 * told Carried and Dropped, OnHoldObject and OnDroppedObject fire after each change, and
 * LateUpdate reapplies the pose every frame while the object stays under the pivot.
 */
using UnityEngine;


public class Holder : MonoBehaviour 
{
    public delegate void HoldableObjectsHandler(Transform obj);

    public event HoldableObjectsHandler OnHoldObject;
    public event HoldableObjectsHandler OnDroppedObject;

    public Transform holdingPivot;

    /// <summary>
    /// The parent the held object had before Hold, restored on Drop.
    /// </summary>
    private Transform m_targetParent;
    private Transform m_target;

    private Quaternion m_targetRotation;
    private Vector3 m_targetOffset;

    public Transform HeldObject
    {
        get { return m_target; }
    }

    public void Hold(Transform target)
    {
        if (m_target != null)
        {
            // Looks up the previous object's draggable before Drop clears m_target, so it can
            // still be released after the swap.
            DraggableObject previousDraggable = m_target.GetComponentInChildren<DraggableObject>();
            Drop();
            if (previousDraggable != null)
            {
                previousDraggable.Released();
            }
        }
        
		m_targetParent = target.parent;
		target.parent = holdingPivot;

        // Objects without a Holdable sit exactly at the pivot with no rotation.
        Holdable holdable = target.GetComponent<Holdable>();
        if (holdable != null)
        {
            m_targetOffset = holdable.positionOffset;
            m_targetRotation = Quaternion.Euler(holdable.eulerAngles);
        }
        else
        {
            m_targetOffset = Vector3.zero;
            m_targetRotation = Quaternion.identity;
        }

        target.localPosition = m_targetOffset;
        target.localRotation = m_targetRotation;

        Rigidbody rigidbody = target.GetComponent<Rigidbody>();
        if (rigidbody)
        {
            // Kinematic so physics does not pull the object off the pivot while it is held.
            rigidbody.isKinematic = true;
        }

        ReturnToPosition rtp = target.GetComponent<ReturnToPosition>();
		if (rtp != null)
		{
			rtp.enabled = false;
		}

        DraggableObject draggable = target.GetComponentInChildren<DraggableObject>();
		if (draggable != null)
		{
            // Pressing the held draggable drops it; Drop removes this handler again.
            draggable.OnPressed += Drop;
		}

        ICarriableView carriable = target.GetComponent<ICarriableView>();
        if (carriable != null)
        {
            carriable.Carried();
        }

        // Assigned only after setup, so OnHoldObject listeners see HeldObject as the new target.
        m_target = target;

        if (OnHoldObject != null)
        {
            OnHoldObject(target);
        }
    }

    public void Drop()
    {
        if (m_target != null)
        {
            Rigidbody rigidbody = m_target.GetComponent<Rigidbody>();
            if (rigidbody)
            {
                rigidbody.isKinematic = false;
            }

            ReturnToPosition rtp = m_target.GetComponent<ReturnToPosition>();
            if (rtp != null)
            {
                rtp.enabled = true;
            }

			DraggableObject draggable = m_target.GetComponentInChildren<DraggableObject>();
			if (draggable != null)
			{
                draggable.OnPressed -= Drop;
				draggable.Released();
			}
		
            // Restores the parent saved at Hold time, which may be null for a root object.
            m_target.parent = m_targetParent;

            ICarriableView carriable = m_target.GetComponent<ICarriableView>();
            if (carriable != null)
            {
                carriable.Dropped();
            }

            if (OnDroppedObject != null)
            {
                OnDroppedObject(m_target);
            }

            // Cleared last so OnDroppedObject listeners can still read HeldObject.
            m_target = null;
        }
    }

    void LateUpdate()
    {
		if (m_target != null)
		{
			// Corrects the pose only while the object is still under the pivot; if something else
			// reparented it, it is left alone.
			if (m_target.parent == holdingPivot)
			{
				m_target.localPosition = m_targetOffset;
				m_target.localRotation = m_targetRotation;
			}
		}
    }
}
