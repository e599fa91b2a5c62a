/*
 * Drops a draggable object onto the floor in front of the current environment whenever it is
 * released. The object's screen point is converted to a point at the drop depth, and a downward
 * raycast finds the floor. Position and, optionally, rotation are then tweened there.
 */
using UnityEngine;

public class DraggableGravity : MonoBehaviour
{
    [SerializeField] private DraggableObject m_draggableObject = null;
    [SerializeField] private bool m_fixRotation = true;
    public Vector3 rotationOffset;

    void Start()
    {
        if (m_draggableObject == null)
            m_draggableObject = GetComponent<DraggableObject>();

        m_draggableObject.OnReleased += () =>
        {
            FallDown();
        };
    }

    public void FallDown()
    {
        // Skipped while this component is disabled or while the object's rooted counter is above
        // zero.
        if (enabled && m_draggableObject.rooted <= 0)
        {
            Environment environment = EnvironmentManager.GetInstance().CurrentEnvirontment;
            float zLimit = EnvironmentManager.GetInstance().CurrentEnvirontment.Foreground.z + environment.ObjectDropZOffset;

            // Rotation is cleared briefly so the collider's bounds are measured unrotated; the
            // offset is the collider center minus its half-height, i.e. its bottom.
            Quaternion rot = m_draggableObject.Target.rotation;
            m_draggableObject.Target.rotation = Quaternion.identity;
            Vector3 centerOffsetNormalized = Vector3.zero;
            SphereCollider sphere = m_draggableObject.GetComponentInChildren<SphereCollider>();
            if (sphere != null)
            {
                centerOffsetNormalized = sphere.center - new Vector3(0f, sphere.bounds.extents.y, 0f);
            }
            // When both a sphere and a box collider exist, the box's offset wins because it is
            // assigned last.
            BoxCollider box = m_draggableObject.GetComponentInChildren<BoxCollider>();
            if (box != null)
            {
                centerOffsetNormalized = box.center - new Vector3(0f, box.bounds.extents.y, 0f);
            }
            m_draggableObject.Target.rotation = rot;

            Vector3 objectPosition = m_draggableObject.Target.position;
            Camera camera = CameraManager.GetInstance().GetActiveCamera();
            Vector3 screenCameraPosition = camera.WorldToScreenPoint(objectPosition);
            // Passes the object's screen point and a depth of zLimit minus the camera's z.
            objectPosition = Mathematiks.FindPointInScreenBasedOnDepth(-camera.transform.position.z + zLimit, screenCameraPosition);
            // The ray starts 3 units above that point and reaches 100 units down, hitting only
            // floor layers.
            Ray ray = new Ray(objectPosition + Vector3.up * 3f, Vector3.down);
            RaycastHit hitInfo;

            if (Physics.Raycast(ray, out hitInfo, 100, LayerMasksDefinitions.GetInstance().floorLayerMask.value))
            {
                Vector3 initialPosition = objectPosition;
                // Subtracting the bottom offset rests the collider's bottom on the hit point.
                initialPosition.y = hitInfo.point.y - centerOffsetNormalized.y;
                initialPosition.z += Random.Range(0f, environment.ObjectDropZOffsetRandomness);

                // BorderLimitRight.x is the minimum and BorderLimitLeft.x the maximum; a small
                // random jitter is added after clamping.
                initialPosition.x = Mathf.Clamp(initialPosition.x, environment.BorderLimitRight.x, environment.BorderLimitLeft.x);

                initialPosition.x += Random.Range(-0.15f, 0.15f);

                Tweens.PlayTweenPosition(m_draggableObject.Target, initialPosition, 0, 0.3f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);

                if (m_fixRotation)
                {
                    Vector3 fixedRotation = Vector3.zero;
                    Tweens.PlayTweenRotation(m_draggableObject.Target, fixedRotation + rotationOffset, 0.3f, Tweens.EasingMode.outQuad);
                }
            }
        }
    }
}
