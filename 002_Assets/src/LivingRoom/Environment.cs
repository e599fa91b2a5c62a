/*
 * Describes one scrollable area of the scene: its depth layers, left and right borders, spawn
 * point, and links to neighbouring areas in four directions. It also carries sky, equator and
 * ground colours plus camera and drop-distance settings for other code to read, and fades a
 * looping ambient source in and out. The position getters give other code world positions without
 * exposing the transforms.
 */
using UnityEngine;

public enum EnvironmentRepeat
{
    None,
    OnEntering,
    OnExiting,
    Always
}

/// <summary>
/// RequireComponent makes Unity add an AudioAssetPlayer together with this component.
/// </summary>
[RequireComponent(typeof(AudioAssetPlayer))]
public class Environment : MonoBehaviour
{
    [SerializeField]
    private Transform m_foreground;
    [SerializeField]
    private Transform m_midground;
    [SerializeField]
    private Transform m_background;
    [SerializeField]
    private Transform m_borderLimitLeft;
    [SerializeField]
    private Transform m_borderLimitRight;
    [SerializeField]
    private Transform m_spawnPoint;
    [SerializeField]
    private Transform m_cameraPlane;

    /// <summary>
    /// Neighbouring areas, each link with its own timing and target settings.
    /// </summary>
    [SerializeField]
    public EnvironmentTransition LeftEnvironmentTransition;
    [SerializeField]
    public EnvironmentTransition RightEnvironmentTransition;
    [SerializeField]
    public EnvironmentTransition UpEnvironmentTransition;
    [SerializeField]
    public EnvironmentTransition DownEnvironmentTransition;
    [SerializeField]
    private string m_AudioFileUrl;
    [SerializeField]
    private AudioSource m_ambientAudioSource;
    
    public Color SkyColor;
    public Color EquatorColor;
    public Color GroundColor;

    public bool ReverbAudio = false;

    public float ObjectDropZOffset = 1;
    public float ObjectDropZOffsetRandomness = 0.2f;
    public float CameraDistance = 22;
    public float CameraHeight = 1.75f;
    public float DraggableObjectsDistance = 10;
    public bool CanScooter = true;

    /// <summary>
    /// Falls back from the camera plane to the midground to the world origin, depending on which
    /// transforms are assigned.
    /// </summary>
    public Vector3 CameraStartPosition
    {
        get
        {
            if (m_cameraPlane != null)
            {
                return m_cameraPlane.position;
            }
            if (m_midground != null)
            {
                return m_midground.position;
            }
            return Vector3.zero;
        }
    }

    public Vector3 Foreground
    {
        get
        {
            return m_foreground.position;
        }
    }

    public Vector3 Midground
    {
        get
        {
            return m_midground.position;
        }
    }

    public Vector3 Background
    {
        get
        {
            return m_background.position;
        }
    }

    public Vector3 BorderLimitLeft
    {
        get
        {
            return m_borderLimitLeft.position;
        }
    }

    public Vector3 BorderLimitRight
    {
        get
        {
            return m_borderLimitRight.position;
        }
    }

    /// <summary>
    /// Uses the midground when no spawn point is assigned.
    /// </summary>
    public Transform SpawnPoint
    {
        get
        {
            return m_spawnPoint != null ? m_spawnPoint : m_midground;
        }
    }

    public void CrossFadeBackgroundMusic(float delayOut, float fadeTimeOut, float delayIn, float fadeTimeIn)
    {
    }

    /// <summary>
    /// Does nothing without a source or while it is already playing; the volume tween to 1 is set
    /// up before Play.
    /// </summary>
    public void FadeInAmbientAudio(float fadeTimeIn)
    {
        if (m_ambientAudioSource == null)
        {
            return;
        }
        if (!m_ambientAudioSource.isPlaying)
        {
            Tweens.PlayTweenVolume(m_ambientAudioSource, 1, fadeTimeIn, Tweens.EasingMode.inQuad);
            m_ambientAudioSource.Play();
        }
    }

    /// <summary>
    /// The source stops only after the tween reaches volume 0.
    /// </summary>
    public void FadeOutAmbientAudio(float fadeTimeOut)
    {
        Tweens.PlayTweenVolume(m_ambientAudioSource, 0, fadeTimeOut, Tweens.EasingMode.inQuad, () => {
            m_ambientAudioSource.Stop();
        });
    }
}
