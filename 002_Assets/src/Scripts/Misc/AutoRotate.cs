/*
 * Spins the object each frame by the given Euler angles per second about its own axes.
 */
using UnityEngine;

public class AutoRotate : MonoBehaviour
{
    public Vector3 angles;

    private Transform m_transform;

    void Start()
    {
        m_transform = transform;
    }

    void Update()
    {
        transform.Rotate(angles * Time.deltaTime, Space.Self);
    }
}
