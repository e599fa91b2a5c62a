using System.Collections.Generic;
using UnityEngine;

// Hands the player's touches to the IInteractable under them: down when a touch begins on it,
// drag while it is held, up (and up as button when it ends still over it).
public class InputManager : MonoBehaviour
{
	// A touch as the interactable follows it: its position is kept up to date while the finger is down.
	public class MyTouch
	{
		public int fingerId;
		public Vector2 position;
		public IInteractable interactable;
	}

	public Camera inputCamera;
	public LayerMask interactablesLayerMask;

	private Dictionary<int, MyTouch> touches = new Dictionary<int, MyTouch>();

	void Update()
	{
		for (int i = 0; i < Input.touchCount; i++)
		{
			Touch touch = Input.GetTouch(i);
			MyTouch myTouch;
			if (touch.phase == TouchPhase.Began)
			{
				IInteractable interactable = GetInteractableAt(touch.position);
				if (interactable != null && !interactable.HasActiveInteraction())
				{
					myTouch = new MyTouch { fingerId = touch.fingerId, position = touch.position, interactable = interactable };
					touches[touch.fingerId] = myTouch;
					interactable.OnPointerDown(myTouch);
				}
			}
			else if (touches.TryGetValue(touch.fingerId, out myTouch))
			{
				myTouch.position = touch.position;
				if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
				{
					touches.Remove(touch.fingerId);
					myTouch.interactable.OnPointerUp(myTouch);
					if (touch.phase == TouchPhase.Ended && GetInteractableAt(touch.position) == myTouch.interactable)
					{
						myTouch.interactable.OnPointerUpAsButton(myTouch);
					}
				}
				else
				{
					myTouch.interactable.OnPointerDrag(myTouch);
				}
			}
		}
	}

	private IInteractable GetInteractableAt(Vector2 position)
	{
		RaycastHit hit;
		if (Physics.Raycast(inputCamera.ScreenPointToRay(position), out hit, Mathf.Infinity, interactablesLayerMask))
		{
			return hit.collider.GetComponentInParent<IInteractable>();
		}
		return null;
	}
}
