/*
 * Each frame sets a sphere collider's radius linearly from its distance to a point 5 units ahead
 * of the active camera, clamped to the min–max range; with the defaults, a distance of 10 gives
 * 0.5 + 2.5·0.5 = 1.75.
 */
using UnityEngine;

public class ColliderRadiusBasedOnDistance : MonoBehaviour
{
    [SerializeField] private SphereCollider m_sphereCollider = null;

    [SerializeField] private float m_minRadius = 0.5f;
    [SerializeField] private float m_maxRadius = 3f;
    [SerializeField] private float m_maxDistance = 20f;

    private void Update()
    {
        Transform activeCamera = CameraManager.GetInstance().GetActiveCamera().transform;
        float distance = Vector3.Distance(transform.position, activeCamera.position + activeCamera.forward * 5f);
        float percentage = Mathf.Clamp01(distance / m_maxDistance);
        m_sphereCollider.radius = m_minRadius + (m_maxRadius - m_minRadius) * percentage;
    }
}
