/*
 * A draggable watering can. It accepts only garden slots that hold an unwatered plant still below
 * its final level. It then drives the can's animator trigger, the looping water sound and the
 * particle effect.
 */
using UnityEngine;

public class WateringCan : DraggableObject {

	#region Editor Fields
	[SerializeField]
	private Animator m_animator;

	[SerializeField]
	private AudioSource m_audioSource;

	[SerializeField]
	private ParticleSystem m_waterParticles;
	#endregion

	#region Unity Lifecycle
	public WateringCan() {

	}
	#endregion

	/// <summary>
	/// The base fit check must pass first. With a LevelLimit of 3, only plants at level 0 or 1
	/// accept the can.
	/// </summary>
	public override bool FitOnRecipient (Recipient recipient)
	{
		if(base.FitOnRecipient(recipient)) {
			var gardenSlot = recipient.GetComponent<GardenSlotView>();

			if(gardenSlot != null && gardenSlot.Model.Plant != null && !gardenSlot.Model.Watered && gardenSlot.Model.Plant.Level < gardenSlot.Model.Plant.LevelLimit-1) {
				return true;
			}
		}

		return false;
	}

	
	public void PlayWatering(float duration)
    {
        // Durations under one second are raised to one, so PlayIdle is always scheduled at least
        // one second after watering starts.
        if (duration < 1)
        {
            duration = 1;
        }

		m_animator.SetTrigger("Watering");
		AudioManager.GetInstance().PlaySound(m_audioSource, m_audioSource.clip, true);
		// The string must match PlayIdle's method name for the scheduled call to reach it. That
		// call switches the animator back to idle and stops the sound.
		Invoke("PlayIdle", duration);
    }

    public void StartParticles()
    {
		m_waterParticles.Play();
		AudioManager.GetInstance().PlaySound(m_audioSource, m_audioSource.clip, true);
    }

	public void StopParticles()
	{
		m_waterParticles.Stop();
		AudioManager.GetInstance().StopSound(m_audioSource);
	}

    public void PlayIdle()
    {
		m_animator.SetTrigger("Idle");
		AudioManager.GetInstance().StopSound(m_audioSource);
    }
}
