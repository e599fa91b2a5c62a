using UnityEngine;

public class CameraManager : MonoBehaviour
{
    public delegate void CameraSwitchHandler(Camera previousCam, Camera currentCam);
    public event CameraSwitchHandler OnSwitchedCamera;

    [SerializeField] Camera m_mainCamera = null;
    Camera m_activeCamera = null;
    Camera m_previousCamera = null;

    static CameraManager _cameraManager;

    /// <summary>
    /// Cached after the first successful lookup. While none exists in the scene this returns null
    /// and searches again on every call.
    /// </summary>
    public static CameraManager GetInstance()
    {
        if (_cameraManager == null)
        {
            _cameraManager = FindObjectOfType<CameraManager>();
        }
        return _cameraManager;
    }

    private void Awake()
    {
        // Set the main camera to enabled, and any others to disabled.
        m_previousCamera = m_mainCamera;
        // No camera is active yet, so the disable step is skipped and the first OnSwitchedCamera
        // passes the main camera as both previous and current.
        SetCamera(m_mainCamera);
    }

    /// <summary>
    /// Set the camera to active.
    /// First disables existing active camera and it's AudioListener.
    /// Sets the given camera to active and invokes the OnSwitchedCamera event.
    /// </summary>
    /// <param name="camera"></param>
    public void SetCamera(Camera camera)
    {
        Debug.Log("Set Camera: " + camera);

        // First disable the active camera and any AudioListener if it has one. 
        if (m_activeCamera != null)
        {
            // Previous only changes when a camera was active. Setting the current camera again
            // makes it its own previous.
            m_previousCamera = m_activeCamera;
            m_activeCamera.enabled = false;
        }

        // Set the camera to active.
        m_activeCamera = camera;
        // A null camera throws here, after the old camera has already been disabled.
        m_activeCamera.enabled = true;

        // If there is a previous camera, disable it's AudioListener, if it has one.
        if (m_previousCamera != null)
        {
            // Order matters: the previous listener is disabled before the current one is enabled,
            // so re-selecting the same camera leaves its listener on.
            var prevAudio = m_previousCamera.GetComponent<AudioListener>();
            if (prevAudio != null)
            {
                prevAudio.enabled = false;
            }
        }

        // Set the current camera's AudioListener, if it has one.
        var currentAudio = m_activeCamera.GetComponent<AudioListener>();
        if (currentAudio != null)
        {
            currentAudio.enabled = true;
        }

        // Notify of camera switch.
        if (OnSwitchedCamera != null)
        {
            OnSwitchedCamera(m_previousCamera, m_activeCamera);
        }
    }

    /// <summary>
    /// Sets the active camera back to the previous camera.
    /// </summary>
    public void ReturnToPreviousCamera()
    {
        // Previous is overwritten on every switch, so repeated calls toggle between the last two
        // cameras.
        SetCamera(m_previousCamera);
    }

    /// <summary>
    /// Sets the active camera back to the main camera.
    /// </summary>
    public void ReturnToMainCamera()
    {
        SetCamera(m_mainCamera);
    }

    /// <summary>
    /// Gets the current active camera.
    /// </summary>
    /// <returns>The current active camera.</returns> 
    public Camera GetActiveCamera()
    {
        return m_activeCamera;
    }

    /// <summary>
    /// Gets the main camera.
    /// </summary>
    /// <returns>The main camera.</returns>
    public Camera GetMainCamera()
    {
        return m_mainCamera;
    }

    /// <summary>
    /// Gets the previous camera.
    /// </summary>
    /// <returns>The previous camera.</returns>
    public Camera GetPreviousCamera()
    {
        return m_previousCamera;
    }
}
