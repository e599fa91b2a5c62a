using UnityEngine;

public class DadHammerManager : MonoBehaviour {
    #region Variables
    /// <summary>
    /// Audio component in charge of playing hammer sounds.
    /// </summary>
    [SerializeField] private AudioSource m_audioSource;

    /// <summary>
    /// Audio clips to pick from randomlu.
    /// </summary>
    [SerializeField] private AudioClip[] m_audioClips;
    #endregion

    /// <summary>
    /// Data-driven audio.
    /// </summary>
    public void HammerTime() {
        // Assigning a new clip and calling Play restarts the source, cutting off any hammer sound
        // still playing.
        m_audioSource.clip = m_audioClips.Next();
        m_audioSource.Play();
    }

}
