/*
 * Emits every assigned particle system and plays the optional audio source while the object is
 * held, and stops both on release. PlayParticles and StopParticles give outside callers the same
 * switch.
 */
using UnityEngine;

public class PressableParticleSystem : PressableObject
{
	[SerializeField] private ParticleSystem[] m_particles;
	[SerializeField] private AudioSource m_audioSource;
	
    public override void Pressed()
    {
		SetParticles(true);
		base.Pressed();
    }

	public override void Released()
	{
		SetParticles(false);
		base.Released();
	}
	    
	public void SetParticles(bool emit)
	{
		if (m_audioSource != null)
		{
			if(emit)
				m_audioSource.Play();
			else 
				m_audioSource.Stop();
		}
	
		for (int i = 0; i < m_particles.Length; i++)
        {
			if(emit)
				m_particles[i].Play();
			else
				m_particles[i].Stop();
        }
    }
	
	public void PlayParticles()
	{
		SetParticles(true);
	}
	
	public void StopParticles()
	{
		SetParticles(false);
	}
}
