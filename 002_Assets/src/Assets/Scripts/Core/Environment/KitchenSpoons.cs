/*
 * Plays the spoon clips in turn, at most one every quarter second, while base.Clicked still runs
 * on every click.
 */
using UnityEngine;

public class KitchenSpoons : PressableObject {

    [SerializeField]
    private AudioSource m_audioSource;

    [SerializeField]
    private AudioClip[] m_audioClips;

    private int m_index;

    private float m_intervalTimer = 0;

    public override void Clicked()
    {
        if (Time.time > m_intervalTimer)
        {
            AudioManager.GetInstance().PlaySound(m_audioSource, m_audioClips[m_index]);

            // Wraps the index, so with three clips it goes 0, 1, 2, 0.
            m_index = (m_index + 1) % m_audioClips.Length;

            m_intervalTimer = Time.time + 0.25f;
        }

        base.Clicked();
    }
}
