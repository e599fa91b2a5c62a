using UnityEngine;
using System;
using System.Collections.Generic;

public class DraggableObject : SelectableObject {
	/// <summary>
	/// Gets the target.
	/// </summary>
	/// <value>The target.</value>
	public Transform Target {
		get {
			// Defaults lazily to this object's transform when no target is assigned.
			if (target == null)
				target = transform;

			return target;
		}

		set {
			target = value;
		}
	}

	[SerializeField]
	private Transform target;

	private Vector3 m_position;
	private Vector3 m_delta;
	private Vector3 m_draggedAmount = Vector3.zero;

	/// <summary>
	/// Delegate for dragging.
	/// </summary>
	public delegate void DragHandler(Vector3 position, Vector3 delta);

	/// <summary>
	/// Occurs when on dragged event.
	/// </summary>
	public event DragHandler OnDragged;

	/// <summary>
	/// When set, DragManager still computes the pointer position but does not move the pivot.
	/// </summary>
	public bool SupressDrag { get; set; }

	/// <summary>
	/// Delegate for recipient
	/// </summary>
	public delegate void RecipientHandler(Recipient recipient);

	/// <summary>
	/// Occurs when on dropped on recipient
	/// </summary>
	public event RecipientHandler OnDroppedOnRecipient;

	// determines whether the object will move towards or away from camera dependant on height
	public bool depthBasedOnHeight;

	// determines whether object will lerp towards the z offset
	public bool LerpToZOffset;

	[SerializeField]
	private List<Recipient> m_specifiedRecipients;

	public bool fitInRecipients = true;

	/// <summary>
	/// Pull distance needed to start dragging. Zero or less means the drag starts immediately.
	/// </summary>
	public float rooted;

	public delegate void RootedHandler();

	/// <summary>
	/// Occurs when on unrooted
	/// </summary>
	public event RootedHandler OnUnrooted;

	public bool usePickOffset = true;

	public bool hangingEffect = true;

	public float inertiaMultiplier;

	public float inertiaDuration = 1;

	private Action m_releaseAction;

	/// <summary>
	/// List of pressable objects that will be pressed when this object is dragged over a recipient.
	/// </summary>
	[SerializeField]
	private PressableObject[] m_pressOnHoverRecipient = new PressableObject[0];

	/// <summary>
	/// List of pressable objects that will be released when this object is dragged over a recipient.
	/// </summary>
	[SerializeField]
	private PressableObject[] m_releaseOnHoverRecipient = new PressableObject[0];
	
	/// <summary>
	/// List of pressable objects that will be pressed when this object is dragged out of a recipient
	/// </summary>
	[SerializeField]
	private PressableObject[] m_pressOnHoverOutRecipient = new PressableObject[0];
	
	/// <summary>
	/// List of pressable objects that will be released when this object is dragged out of a recipient.
	/// </summary>
	[SerializeField]
	private PressableObject[] m_releaseOnHoverOutRecipient = new PressableObject[0];

	/// <summary>
	/// List of pressable objects that will be pressed when this object is dropped on a recipient
	/// </summary>
	[SerializeField]
	private PressableObject[] m_pressOnDroppedOnRecipient = new PressableObject[0];
	/// <summary>
	/// List of pressable objects that will be released when this object is dropped on a recipient
	/// </summary>
	[SerializeField]
	private PressableObject[] m_releaseOnDroppedOnRecipient = new PressableObject[0];

	/// <summary>
	/// Registers the press and release handlers.
	/// </summary>
	void Start()
	{
		OnPressed += () => {
			// A new press restarts the accumulated drag distance.
			m_draggedAmount = Vector3.zero;
		};

		OnReleased += () => {
			// Throws the object along its last frame's motion. A delta of (0.1,0,0) with
			// multiplier 5 tweens it 0.5 further over inertiaDuration. The release action is
			// handed to the tween instead of being run here.
			if (inertiaMultiplier > 0)
			{
				Tweens.PlayTweenPosition(Target, Target.position + m_delta * inertiaMultiplier, 0, inertiaDuration, Tweens.EasingMode.outQuad, m_releaseAction);
			}
			else if (m_releaseAction != null)
			{
				m_releaseAction();
			}
		};
	}

	/// <summary>
	/// Accumulates the dragged amount and raises the dragged event
	/// </summary>
	public virtual void Dragged()
	{
		// Absolute values make back-and-forth motion accumulate instead of cancelling. A delta of
		// (-0.2,0.1,0) adds (0.2,0.1,0).
		Vector3 dragAmount = new Vector3(Mathf.Abs(m_delta.x), Mathf.Abs(m_delta.y), Mathf.Abs(m_delta.z));
		
		m_draggedAmount += dragAmount;

		if (OnDragged != null)
		{
			OnDragged(Target.position, m_delta);
		}
	}

	/// <summary>
	/// Invokes pressable objects when this draggable is moved on top of a recipient.
	/// </summary>
	/// <param name="recipient">The recipient the object has been dragged onto</param>
	public virtual void OnHoverRecipient(Recipient recipient)
	{
		// An empty list means every recipient counts.
		if (m_specifiedRecipients.Count > 0 && !m_specifiedRecipients.Contains(recipient))
		{
			return;
		}

		for (int i = 0; i < m_pressOnHoverRecipient.Length; i++)
		{
			m_pressOnHoverRecipient[i].Pressed();
		}

		for (int i = 0; i < m_releaseOnHoverRecipient.Length; i++)
		{
			m_releaseOnHoverRecipient[i].Released();
		}
	}

	/// <summary>
	/// Invokes pressable objects when this draggable is moved off a recipient.
	/// </summary>
	/// <param name="recipient">The recipient the object has been dragged off from</param>
	public virtual void OnHoverOutRecipient(Recipient recipient)
	{
		if (m_specifiedRecipients.Count > 0 && !m_specifiedRecipients.Contains(recipient))
		{
			return;
		}
		
		for (int i = 0; i < m_pressOnHoverOutRecipient.Length; i++)
		{
			m_pressOnHoverOutRecipient[i].Pressed();
		}
		
		for (int i = 0; i < m_releaseOnHoverOutRecipient.Length; i++)
		{
			m_releaseOnHoverOutRecipient[i].Released();
		}
	}

	/// <summary>
	/// Sets the object onto the recipient.
	/// Events are called and pressable objects invoked when dropped on a recipient.
	/// </summary>
	/// <param name="recipient">The recipient this object was dropped on</param>
	public virtual void DroppedOnRecipient(Recipient recipient)
	{
		// event action for when this object is dropped on the recipient
		if (OnDroppedOnRecipient != null)
		{
			// The event fires for any recipient, but the pressables below react only to specified
			// ones.
			OnDroppedOnRecipient(recipient);
		}

		if (m_specifiedRecipients.Count > 0 && !m_specifiedRecipients.Contains(recipient))
		{
			return;
		}


		for (int i = 0; i < m_pressOnDroppedOnRecipient.Length; i++)
		{
			m_pressOnDroppedOnRecipient[i].Pressed();
		}

		for (int i = 0; i < m_releaseOnDroppedOnRecipient.Length; i++)
		{
			m_releaseOnDroppedOnRecipient[i].Released();
		}
	}

	public void SetReleaseAction(Action releaseAction)
	{
		m_releaseAction = releaseAction;
	}

	public Vector3 GetDelta()
	{
		return m_delta;
	}

	public Vector3 GetDragAmount()
	{
		return m_draggedAmount;
	}

	// update position and delta late
	/// <summary>
	/// Raises the late update event.
	/// Used to update the position and delta values late so other objects dragging this object can get the correct values animating for this frames change.
	/// </summary>
	void LateUpdate()
	{
		if (Target != null)
		{
			// m_position starts at zero, so the first frame's delta equals the whole position.
			m_delta = Target.position - m_position;
			m_position = Target.position;
		}
	}

	public void AddSpecifiedRecipient(Recipient recipient)
	{
		m_specifiedRecipients.Add(recipient);
	}

	public virtual bool FitOnRecipient(Recipient recipient)
	{
		if (fitInRecipients)
		{
			// Fits any recipient when the list is empty, and never fits when fitInRecipients is
			// off.
			if (m_specifiedRecipients.Count == 0 || m_specifiedRecipients.Contains(recipient))
			{
				return true;
			}
		}

		return false;
	}


	/// <summary>
	/// Handles the unrooting of the drag
	/// </summary>
	public virtual void Unroot()
	{
		// Zero makes the next DragObject call take the normal drag path.
		rooted = 0;

		if (OnUnrooted != null)
		{
			OnUnrooted();
		}
	}

	public void SetUnrootAction(Action action)
	{
		// Replaces all existing unroot subscribers with this single action.
		OnUnrooted = null;

		OnUnrooted += () => {
			action();
		};
	}
}
