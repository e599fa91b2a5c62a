/*
 * Turns a tap on an interactive object that carries a PickupObject component into a walk-and-grab.
 * The tap records the object as the pending pickup and sends the character toward it, and the
 * character's arrival event hands that object to the character's Holder. The pending object is the
 * only shared state: any new move order, or a path change made by the user, clears it, so an
 * arrival after that grabs nothing.
 */
using UnityEngine;

public class PickupManager : MonoBehaviour {

    [SerializeField] InputHandler m_inputHandler;
    [SerializeField] CharacterBehaviour m_characterBehaviour;

    PickupObject m_pickingUpObject;

	void Start () {
        m_inputHandler.OnClicked += CheckPickupObject;

        m_characterBehaviour.OnArrivedAtPosition += ArrivedAtPickupObject;
        m_characterBehaviour.OnMoveToPosition += delegate(Transform navigator, Vector3 destination, bool userInput){
            CancelInvoke();
            CancelPickup();
        };
        m_characterBehaviour.OnChangedPath += delegate(Transform navigator, Vector3 destination, bool userInput){
            if (userInput) CancelPickup();
        };
	}

    void CheckPickupObject(Vector2 position)
    {
        Ray ray = CameraManager.GetInstance().GetActiveCamera().ScreenPointToRay(position);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit, 1000f, LayerMasksDefinitions.GetInstance().interactiveLayerMask.value))
        {

            PickupObject pickupObject = hit.transform.GetComponent<PickupObject>();
            if (pickupObject != null)
            {
                m_characterBehaviour.Move(hit.transform.position, false);
                // Assigned after Move. If Move raises OnMoveToPosition, the handler in Start
                // clears the old target first, and this line then stores the new one.
                m_pickingUpObject = pickupObject;
				Debug.Log ("Pickup ");
            }
        }
    }

    void ArrivedAtPickupObject(Transform navigator, Vector3 position)
    {
        if (m_pickingUpObject != null)
        {
            m_characterBehaviour.GetComponent<Holder>().Hold(m_pickingUpObject.transform);
            m_pickingUpObject = null;
        }
    }

    void CancelPickup()
    {
        m_pickingUpObject = null;
    }
}
