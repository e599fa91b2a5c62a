/*
 * Return puts the object back at the world pose recorded once and zeroes the linear velocity of a
 * non-kinematic Rigidbody.
 */
using UnityEngine;

// Puts an object back where it started (world position and rotation).
public class ReturnToPosition : MonoBehaviour
{
    private Vector3 m_startPosition;
    private Quaternion m_startRotation;
    private bool m_started;

    void Start()
    {
        if (!m_started)
        {
            m_startPosition = transform.position;
            m_startRotation = transform.rotation;
            m_started = true;
        }
    }

    public void Return()
    {
        // Records the pose now if Return comes before Unity's Start; m_started keeps the later
        // Start from overwriting it.
        Start();

        transform.position = m_startPosition;
        transform.rotation = m_startRotation;

        Rigidbody rigidbody = GetComponent<Rigidbody>();
        if (rigidbody != null && !rigidbody.isKinematic)
        {
            rigidbody.velocity = Vector3.zero;
        }
    }
}
