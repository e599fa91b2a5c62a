/*
 * Makes an object trail its parent's rotation: each frame it restores last frame's world rotation,
 * then eases its local rotation back toward the starting value by deltaTime·m_speed.
 */
using UnityEngine;

public class LagRotation : MonoBehaviour
{
    [SerializeField] private float m_speed = 1f;

    private Quaternion m_origin;
    private Quaternion m_lastRotation;
    private Quaternion m_currentRotation;

    void Start()
    {
        m_origin = transform.localRotation;
        m_lastRotation = transform.rotation;
    }

    void Update()
    {

        m_currentRotation = transform.rotation;

        transform.rotation = m_lastRotation;
        transform.localRotation = Quaternion.Lerp(transform.localRotation,
                                                   m_origin, Time.deltaTime * m_speed);

        m_lastRotation = m_currentRotation;
    }
}
