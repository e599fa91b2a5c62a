/*
 * Stops the pickup following on every dragged event the linked draggable raises.
 */
using UnityEngine;

public class DropPickupOnDrag : MonoBehaviour {
    [SerializeField]
    private PickupObject m_pickupObject;

    [SerializeField]
    private DraggableObject m_draggableObject;

    private void Start()
    {
        m_draggableObject.OnDragged += ((position, delta) => {
            m_pickupObject.StopFollowing();
        });
    }
}
