/*
 * Plays the assigned audio source, if one is set, on every press before the base press handling.
 */
using UnityEngine;

public class PressablePlayAudioSource : PressableObject
{
	[SerializeField] private AudioSource m_audioSource;

    public override void Pressed()
    {
		if (m_audioSource != null)
		{
			m_audioSource.Play();
		}
				
		base.Pressed();
    }
}
