using UnityEngine;

// Base of the room activities (bath, garden): fades the activity's ambient audio in and out.
public class ActivityManager : MonoBehaviour
{
	[SerializeField]
	private AudioSource m_ambientAudioSource;

	protected void FadeInAmbientAudio(float delay, float fadeTimeIn)
	{
		if (m_ambientAudioSource == null)
		{
			return;
		}
		// Only a stopped source is zeroed and restarted; one still fading out rises from its
		// current volume instead.
		if (!m_ambientAudioSource.isPlaying)
		{
			m_ambientAudioSource.volume = 0f;
			m_ambientAudioSource.Play();
		}
		Tweens.PlayTweenVolume(m_ambientAudioSource, 1f, delay, fadeTimeIn, Tweens.EasingMode.inQuad, null);
	}

	protected void FadeOutAmbientAudio(float fadeTimeOut)
	{
		if (m_ambientAudioSource == null)
		{
			return;
		}
		Tweens.PlayTweenVolume(m_ambientAudioSource, 0f, fadeTimeOut, Tweens.EasingMode.inQuad, m_ambientAudioSource.Stop);
	}
}
