/*
 * Builds six box colliders that wall in the active camera's view between a near and a far depth,
 * and places a navigator beside an environment's foreground. SetupColliders works out the view's
 * half-width and half-height at chosen depths. It then sizes, tilts and places each slab in the
 * group's local space, and finally parents the group to the camera with a zeroed local pose so the
 * walls move with it. MoveToEnvironment reuses the same horizontal field-of-view geometry at the
 * camera's follow distance.
 */
using UnityEngine;

public class CameraBoundsColliders : MonoBehaviour
{
    [SerializeField] private GameObject m_colliderGroup = null;
    [SerializeField] private BoxCollider m_leftCollider = null;
    [SerializeField] private BoxCollider m_rightCollider = null;
    [SerializeField] private BoxCollider m_topCollider = null;
    [SerializeField] private BoxCollider m_bottomCollider = null;
    [SerializeField] private BoxCollider m_nearPlaneCollider = null;
    [SerializeField] private BoxCollider m_farPlaneCollider = null;
    [SerializeField] private float m_nearPlaneDistance = 1f;
    [SerializeField] private float m_farPlaneDistance = 50f;

    /// <summary>
    /// Margin that pushes each wall outward past the view edge; the side, top and bottom walls also
    /// grow by it at both ends.
    /// </summary>
    [SerializeField] private float m_horizontalOffset = 2f;
    [SerializeField] private float m_verticalOffset = 2f;

    public void SetupColliders()
    {
        Camera camera = CameraManager.GetInstance().GetActiveCamera();

        float middlePlaneDistance = m_nearPlaneDistance / 2 + m_farPlaneDistance / 2;

        float vFOVInRads = camera.fieldOfView * Mathf.Deg2Rad;
        // Horizontal field of view from the vertical one and the aspect ratio,
        // 2·atan(tan(v/2)·aspect); a 60° vertical view at aspect 1 stays 60°.
        float hFOV = 2f * Mathf.Atan(Mathf.Tan(vFOVInRads / 2f) * camera.aspect);
        float horizontalFieldOfViewInAngles = (hFOV) * Mathf.Rad2Deg;
        float hFOVhalf = horizontalFieldOfViewInAngles / 2f;

        float thirdAngle = 180 - (90f + hFOVhalf);
        float vAngleHalf = camera.fieldOfView / 2f;
        float thirdVAngle = 180 - (90f + vAngleHalf);

        // The Rad2Deg factors cancel, and sine over the sine of the complement is the tangent, so
        // each limit is depth·tan(half angle). The midpoint of 1 and 50 is 25.5, which with a 30°
        // half angle gives about 14.7.
        float middleXLimit = (middlePlaneDistance * (Mathf.Sin(hFOVhalf * Mathf.Deg2Rad) * Mathf.Rad2Deg)) / (Mathf.Sin(thirdAngle * Mathf.Deg2Rad) * Mathf.Rad2Deg);
        float middleYLimit = (middlePlaneDistance * (Mathf.Sin(vAngleHalf * Mathf.Deg2Rad) * Mathf.Rad2Deg)) / (Mathf.Sin(thirdVAngle * Mathf.Deg2Rad) * Mathf.Rad2Deg);
        float farXLimit = (m_farPlaneDistance * (Mathf.Sin(hFOVhalf * Mathf.Deg2Rad) * Mathf.Rad2Deg)) / (Mathf.Sin(thirdAngle * Mathf.Deg2Rad) * Mathf.Rad2Deg);
        float nearXLimit = (m_nearPlaneDistance * (Mathf.Sin(hFOVhalf * Mathf.Deg2Rad) * Mathf.Rad2Deg)) / (Mathf.Sin(thirdAngle * Mathf.Deg2Rad) * Mathf.Rad2Deg);

        m_leftCollider.size = new Vector3(10, farXLimit * 3f, m_farPlaneDistance - m_nearPlaneDistance + m_horizontalOffset + m_horizontalOffset);
        // Shifting the center by half the 10-unit thickness puts the inner face on the transform's
        // position, so the slab extends outward from the view.
        m_leftCollider.center = new Vector3(-5f, 0, 0);
        // Yawing by half the horizontal field of view lays the wall along the view's edge.
        m_leftCollider.transform.localEulerAngles = new Vector3(0, -horizontalFieldOfViewInAngles / 2f, 0);
        m_leftCollider.transform.localPosition = new Vector3(-middleXLimit - m_horizontalOffset, 0, middlePlaneDistance);

        m_rightCollider.size = new Vector3(10, farXLimit * 3f, m_farPlaneDistance - m_nearPlaneDistance + m_horizontalOffset + m_horizontalOffset);
        m_rightCollider.center = new Vector3(5f, 0, 0);
        m_rightCollider.transform.localEulerAngles = new Vector3(0, horizontalFieldOfViewInAngles / 2f, 0);
        m_rightCollider.transform.localPosition = new Vector3(middleXLimit + m_horizontalOffset, 0, middlePlaneDistance);

        m_topCollider.size = new Vector3(farXLimit * 3f, 10, m_farPlaneDistance - m_nearPlaneDistance + m_verticalOffset + m_verticalOffset);
        m_topCollider.center = new Vector3(0, 5f, 0);
        // Top and bottom walls mirror the sides, pitched by half the vertical field of view and
        // offset by the vertical margin.
        m_topCollider.transform.localEulerAngles = new Vector3(-camera.fieldOfView / 2f, 0, 0);
        m_topCollider.transform.localPosition = new Vector3(0, middleYLimit + m_verticalOffset, middlePlaneDistance);

        m_bottomCollider.size = new Vector3(farXLimit * 3f, 10, m_farPlaneDistance - m_nearPlaneDistance + m_verticalOffset + m_verticalOffset);
        m_bottomCollider.center = new Vector3(0, -5f, 0);
        m_bottomCollider.transform.localEulerAngles = new Vector3(camera.fieldOfView / 2f, 0, 0);
        m_bottomCollider.transform.localPosition = new Vector3(0, -middleYLimit - m_verticalOffset, middlePlaneDistance);

        m_farPlaneCollider.size = new Vector3(farXLimit * 3f, farXLimit * 3f, 10);
        m_farPlaneCollider.center = new Vector3(0, 0, 5f);
        m_farPlaneCollider.transform.localEulerAngles = Vector3.zero;
        m_farPlaneCollider.transform.localPosition = new Vector3(0, 0, m_farPlaneDistance);

        // The near cap is sized from the near half-width on both axes plus the margins, and its
        // center sits just behind its depth, toward the camera.
        m_nearPlaneCollider.size = new Vector3(nearXLimit * 2f + m_horizontalOffset * 2f, nearXLimit * 2f + m_verticalOffset * 2f, 10);
        m_nearPlaneCollider.center = new Vector3(0, 0, -5f);
        m_nearPlaneCollider.transform.localEulerAngles = Vector3.zero;
        m_nearPlaneCollider.transform.localPosition = new Vector3(0, 0, m_nearPlaneDistance);

        m_colliderGroup.SetActive(true);
        // Sizes and poses above are local to the group, so zeroing its local pose after
        // reparenting aligns the group with the camera.
        m_colliderGroup.transform.parent = camera.transform;
        m_colliderGroup.transform.localPosition = Vector3.zero;
        m_colliderGroup.transform.localEulerAngles = Vector3.zero;
    }

    public void MoveToEnvironment(Environment environment, NavigatorBehaviour n)
    {
        if (n.CanMove())
        {
            Camera camera = CameraManager.GetInstance().GetActiveCamera();
            // The z of the camera behaviour's offset is the depth at which the half-width is
            // measured; a depth of 10 with a 45° half angle gives 10 units along +x from the
            // foreground.
            float cameraDistanceToMiffy = camera.GetComponent<CameraBehaviour>().Offset.z;

            float vFOVInRads = camera.fieldOfView * Mathf.Deg2Rad;
            float hFOV = 2 * Mathf.Atan(Mathf.Tan(vFOVInRads / 2f) * camera.aspect);
            float horizontalFieldOfViewInAngles = (hFOV) * Mathf.Rad2Deg;
            float hFOVhalf = horizontalFieldOfViewInAngles / 2;

            float thirdAngle = 180 - (90f + hFOVhalf);
            float middleXLimit = (cameraDistanceToMiffy * (Mathf.Sin(hFOVhalf * Mathf.Deg2Rad) * Mathf.Rad2Deg)) / (Mathf.Sin(thirdAngle * Mathf.Deg2Rad) * Mathf.Rad2Deg);
            n.transform.position = environment.Foreground + new Vector3(middleXLimit, 0, 0);
            n.Move(environment.Foreground, false);
        }
    }
}
