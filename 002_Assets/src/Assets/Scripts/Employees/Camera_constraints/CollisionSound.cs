using UnityEngine;

public class CollisionSound : MonoBehaviour
{
	[SerializeField] private AudioClip m_audioClip = null;
	[SerializeField] private AudioSource m_audioSource = null;
	[SerializeField] private float m_volume;

    /// <summary>
    /// Unity's function on collision
    /// </summary>
    /// <param name="collision">The collision object</param>
    private void OnCollisionEnter(Collision collision)
	{
        // Plays on every collision entry, whatever the other collider or the impact strength.
        AudioManager.GetInstance().PlaySound(m_audioSource, m_audioClip, false);
    }
}
