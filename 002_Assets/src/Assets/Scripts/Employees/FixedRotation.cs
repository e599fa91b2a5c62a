using UnityEngine;

/// <summary>
/// Fixed Rotation class.
/// </summary>
public class FixedRotation : MonoBehaviour
{
    private Transform m_transform;
    private Quaternion m_rotation;

    /// <summary>
    /// Stores the initial rotation.
    /// </summary>
    void Start()
    {
        m_transform = transform;
        m_rotation = m_transform.rotation;
    }

    /// <summary>
    /// Restores the stored rotation every frame.
    /// </summary>
    void LateUpdate()
    {
        // LateUpdate runs after Update each frame, so the world rotation captured in Start
        // overrides any rotation from the parent.
        m_transform.rotation = m_rotation;
    }
}
