using UnityEngine;

// Homes its transform in on a target each frame: turns toward it and moves after it (the flying kite).
public class MissileBehaviour : MonoBehaviour
{
    // Units per second the transform moves toward the target.
    [SerializeField]
    private float m_speed = 10f;

    // Degrees per second the transform turns toward the target.
    [SerializeField]
    private float m_turnSpeed = 180f;

    private Transform m_target;

    public void SetTarget(Transform target)
    {
        m_target = target;
    }

    public void Stop()
    {
        m_target = null;
    }

    void Update()
    {
        if (m_target == null)
        {
            return;
        }

        Vector3 toTarget = m_target.position - transform.position;
        // Turning is skipped within 0.01 units of the target, because LookRotation of a near-zero
        // vector gives no usable direction.
        if (toTarget.sqrMagnitude > 0.0001f)
        {
            Quaternion look = Quaternion.LookRotation(toTarget);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, look, m_turnSpeed * Time.deltaTime);
        }

        // MoveTowards never overshoots, so the transform ends exactly on the target.
        transform.position = Vector3.MoveTowards(transform.position, m_target.position, m_speed * Time.deltaTime);
    }
}
