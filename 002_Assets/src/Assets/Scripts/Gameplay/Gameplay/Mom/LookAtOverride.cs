using UnityEngine;

// Turns its transform (a character's head) towards a target each frame, smoothly, over the head's own pose;
// once stopped it turns back to that pose and leaves the head alone.
public class LookAtOverride : MonoBehaviour
{
    // How fast the head turns towards its target, and back.
    [SerializeField]
    private float m_speed = 5.0f;

    private Transform m_target;
    private bool m_overriding;

    // The rotation given to the head last frame, in world space.
    private Quaternion m_rotation;
    // The head's own local rotation (as its animation sets it).
    private Quaternion m_poseRotation;
    // The local rotation written last frame, to tell when an animation set the head since.
    private Quaternion m_writtenRotation;

    // Looks at target from now on; null stops.
    public void LookAt(Transform target)
    {
        if (target == null)
        {
            Stop();
            return;
        }

        if (!m_overriding)
        {
            m_poseRotation = transform.localRotation;
            m_writtenRotation = m_poseRotation;
            m_rotation = transform.rotation;
            m_overriding = true;
        }

        m_target = target;
    }

    // Turns back to the head's own pose.
    public void Stop()
    {
        m_target = null;
    }

    void LateUpdate()
    {
        if (!m_overriding)
        {
            return;
        }

        if (transform.localRotation != m_writtenRotation)
        {
            m_poseRotation = transform.localRotation;
        }

        Quaternion poseRotation = transform.parent != null ? transform.parent.rotation * m_poseRotation : m_poseRotation;
        Quaternion desiredRotation = poseRotation;
        if (m_target != null)
        {
            Vector3 direction = m_target.position - transform.position;
            if (direction.sqrMagnitude > 0.0001f)
            {
                desiredRotation = Quaternion.LookRotation(direction);
            }
        }

        m_rotation = Quaternion.Slerp(m_rotation, desiredRotation, Mathf.Clamp01(m_speed * Time.deltaTime));
        transform.rotation = m_rotation;

        if (m_target == null && Quaternion.Angle(m_rotation, poseRotation) < 0.5f)
        {
            transform.localRotation = m_poseRotation;
            m_overriding = false;
        }

        m_writtenRotation = transform.localRotation;
    }
}
