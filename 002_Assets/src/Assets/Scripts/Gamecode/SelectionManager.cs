/*
 * Turns press and release events from WorldInteractionManager into select and deselect events for
 * objects carrying a SelectableObject component. SelectedObject holds the current selection until
 * it is released or replaced. LastPressSelectionObject records what the most recent press hit, and
 * is null after presses on nothing.
 */
using UnityEngine;

public class SelectionManager : MonoBehaviour{

	public delegate void SelectionHandler(SelectableObject selected, Vector3 pressedPosition);

	public event SelectionHandler OnSelectedObject;
	public event SelectionHandler OnDeselectedObject;

	/// <summary>
	/// Counts selections made by pressing; SelectObject does not increase it.
	/// </summary>
	public int SelectionIndex { get; private set; }

	WorldInteractionManager m_worldInteractionManager;

	SelectableObject m_selectedObject;
	public SelectableObject LastPressSelectionObject {
		get {
			return m_lastSelectedObject;
		}
	}
	public SelectableObject SelectedObject {
		get {
			return m_selectedObject;
		}
	}

	SelectableObject m_lastSelectedObject;

	void Start(){
		m_worldInteractionManager = WorldInteractionManager.GetInstance();
		m_worldInteractionManager.OnPressedObject += SelectOnPress;
		m_worldInteractionManager.OnReleasedObject += ReleaseSelection;
		m_worldInteractionManager.OnPressedNothing += (Vector2 position) =>{
			m_lastSelectedObject = null;
		};
	}
	
	private void SelectOnPress(PressableObject pressed, Vector3 pressedPosition) {
		SelectableObject selectable = pressed.GetComponent<SelectableObject>();
		if (selectable != null) {
			SelectionIndex++;
			m_selectedObject = selectable;
			if (OnSelectedObject != null) {
				OnSelectedObject(selectable, pressedPosition);
			}
		}
		// Recorded even when the pressed object is not selectable, so it becomes null in that
		// case.
		m_lastSelectedObject = selectable;
	}

	/// <summary>
	/// Selects from code rather than by press. Deselect fires for the previous selection first, and
	/// both events use object positions instead of a press point.
	/// </summary>
	public void SelectObject(PressableObject pressed) {
		SelectableObject selectable = pressed.GetComponent<SelectableObject>();
		if(m_selectedObject!=null && OnDeselectedObject != null) {
			OnDeselectedObject(m_selectedObject, m_selectedObject.transform.position);
		}
		m_selectedObject = selectable;
		if (OnSelectedObject != null) {
			OnSelectedObject(selectable, selectable.transform.position);
		}
	}

	private void ReleaseSelection(PressableObject pressed, Vector3 releasedPosition) {
		SelectableObject selectable = pressed.GetComponent<SelectableObject>();
		// Releasing any object other than the current selection leaves the selection unchanged.
		if (selectable != null && selectable == m_selectedObject) {
			if (OnDeselectedObject != null) {
				OnDeselectedObject(selectable, releasedPosition);
			}
			m_selectedObject = null;
		}
	}
}
