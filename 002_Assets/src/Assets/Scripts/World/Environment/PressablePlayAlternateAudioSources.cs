/*
 * Cycles through the audio sources, playing one per press after m_delay seconds.
 */
using UnityEngine;

public class PressablePlayAlternateAudioSources : PressableObject
{
	[SerializeField] private AudioSource[] m_audioSource;

	[SerializeField] private float m_delay;

	private int m_index = 0;
	public override void Pressed()
	{
		// The wrap check runs before the index is used, so with three sources, successive presses
		// play 0, 1, 2, 0.
		if (m_index >= m_audioSource.Length)
		{
			m_index = 0;
		}

		if (m_audioSource != null)
		{
			m_audioSource[m_index].PlayDelayed(m_delay);
		}

		base.Pressed();
		m_index++;
	}
}
