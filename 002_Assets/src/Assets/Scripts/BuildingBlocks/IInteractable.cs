// A scene object the InputManager hands the touches that begin on it.
public interface IInteractable
{
	bool HasActiveInteraction();
	void OnPointerDown(InputManager.MyTouch touch);
	void OnPointerDrag(InputManager.MyTouch touch);
	void OnPointerUp(InputManager.MyTouch touch);
	void OnPointerUpAsButton(InputManager.MyTouch touch);
}
