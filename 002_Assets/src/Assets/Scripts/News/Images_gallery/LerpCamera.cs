/*
 * Animates this object between a camera's pose and the pose it had on Awake over 1.5 seconds,
 * raising OnFinished at the end. Both directions share a routine counter, so starting either
 * animation cancels one still running.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Lerp camera.
/// </summary>
public class LerpCamera : MonoBehaviour
{
    /// <summary>
    /// Pose captured on Awake, used as the destination of one direction and the start of the other.
    /// </summary>
    private Vector3 m_myPosition;
    private Quaternion m_myRotation;
    private int m_routineIndex;
    private float m_time = 1.5f;

    /// <summary>
    /// Raised when a camera animation finishes.
    /// </summary>
    public event FinishHandler OnFinished;
    /// <summary>
    /// Finish handler.
    /// </summary>
    public delegate void FinishHandler();

    /// <summary>
    /// Unity's Awake method.
    /// </summary>
    void Awake()
    {
        m_myPosition = transform.position;
        m_myRotation = transform.rotation;
    }

    /// <summary>
    /// Animates the actual camera to my position.
    /// </summary>
    public void FromMainToMyPosition()
    {
        // Activated first because a coroutine cannot start on an inactive GameObject.
        gameObject.SetActive(true);
        StartCoroutine(FromMainToMyPositionRoutine());
    }

    /// <summary>
    /// Back to de main camera.
    /// </summary>
    public void FromMyPositionToMain()
    {
        gameObject.SetActive(true);
        StartCoroutine(FromMyPositionToMainRoutine());
    }

    /// <summary>
    /// Froms my position to main routine.
    /// </summary>
    private IEnumerator FromMyPositionToMainRoutine()
    {
        m_routineIndex++;
        int index = m_routineIndex;

        // The main camera's pose is read every frame, so the lerp follows it if it moves.
        Transform mainCamera = CameraManager.GetInstance().GetMainCamera().transform;

        float startTime = Time.time;

        Vector3 initialPosition = m_myPosition;
        Quaternion initialRotation = m_myRotation;

        // Stops early once a newer routine raises the counter; progress is elapsed time over
        // m_time, so 0.75 s gives 0.5.
        while (Time.time < startTime + m_time && index == m_routineIndex)
        {
            float progress = (Time.time - startTime) / m_time;

            transform.position = Vector3.Lerp(initialPosition, mainCamera.position, progress);
            transform.rotation = Quaternion.Lerp(initialRotation, mainCamera.rotation, progress);
            yield return 0;
        }

        // A cancelled routine exits without snapping or raising OnFinished.
        if (index != m_routineIndex)
            yield break;

        // Snaps to the exact end pose because the last frame's progress stays below 1.
        transform.position = mainCamera.position;
        transform.rotation = mainCamera.rotation;

        if (OnFinished != null)
            OnFinished();
    }

    /// <summary>
    /// Froms the main to my position.
    /// </summary>
    private IEnumerator FromMainToMyPositionRoutine()
    {
        m_routineIndex++;
        int index = m_routineIndex;

        float startTime = Time.time;

        // This direction starts from the active camera's pose, captured once.
        Transform mainCamera = CameraManager.GetInstance().GetActiveCamera().transform;

        Vector3 initialPosition = mainCamera.position;
        Quaternion initialRotation = mainCamera.rotation;

        while (Time.time < startTime + m_time && index == m_routineIndex)
        {
            float progress = (Time.time - startTime) / m_time;

            transform.position = Vector3.Lerp(initialPosition, m_myPosition, progress);
            transform.rotation = Quaternion.Lerp(initialRotation, m_myRotation, progress);
            yield return 0;
        }

        if (index != m_routineIndex)
            yield break;

        transform.position = m_myPosition;
        transform.rotation = m_myRotation;

        if (OnFinished != null)
            OnFinished();
    }

}//end of LerpCamera class
