/*
 * Makes this object follow a hand transform in LateUpdate after FollowHand, keeping the rotation
 * offset taken at pickup, until StopFollowing clears the hand.
 */
using UnityEngine;

public class PickupObject : MonoBehaviour
{
    public Transform HandPivot;

    private Transform m_hand;
    private Vector3 m_angles;

    public void FollowHand(Transform hand, Transform character)
    {
        m_hand = hand;
        transform.rotation = character.rotation;
        // The offset is taken after matching the character's rotation, so the object keeps facing
        // the character's way relative to the hand.
        m_angles = transform.eulerAngles - m_hand.eulerAngles;
    }

    public void StopFollowing()
    {
        m_hand = null;
    }

    private void LateUpdate()
    {
        if (m_hand != null)
        {
            // Camera rotation takes in account rotation from when we picked up the things
            transform.position = m_hand.position - HandPivot.localPosition;
            transform.eulerAngles = m_hand.eulerAngles + m_angles;
        }
    }
}
