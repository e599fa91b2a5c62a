/*
 * Starts a timed rain shower when pressed in one of a few named environments, or anywhere if no
 * environment manager is assigned. The particle system keeps playing from Awake, and rain is shown
 * by toggling its emission. A coroutine advances m_elapsed each frame and stops the rain and audio
 * once it passes m_timeOut. Pressing during rain pushes m_elapsed past the limit, so the coroutine
 * ends the rain on its next frame.
 */
using UnityEngine;
using System.Collections;

public class RainCloud : PressableObject
{
    [SerializeField] private AudioSource m_audioSource;

    // is the rain active
    private bool m_rainActive;
    [SerializeField] private ParticleSystem m_particleSystem;
    [SerializeField] private EnvironmentManager m_environmentManager;

    // time elapsed in activity
    private float m_elapsed = 0f;
    [SerializeField] private float m_timeOut = 8f;

    private void Awake()
    {
        // Play is started once here; after that, rain is turned on and off through emission alone.
        if(m_particleSystem)
            m_particleSystem.Play();
        SetParticleSystem(false);
    }


    private bool CanPress
    {
        get
        {
	        if (m_environmentManager == null)
		        return true;

            switch (m_environmentManager.CurrentEnvirontment.name)
            {
                case "MiffyHouseExterior":
                case "GardeningActivityEnvironment":
                case "SnuffyBallActivityEnvironment":
                case "FruitTreesActivityEnvironment":
                    return true;
                default:
                    return false;
            }
        }
    }

    public override void Pressed()
    {
        if (CanPress)
        {
            if (!m_rainActive)
            {
                m_elapsed = 0;
                StartRain();
            }
            else
                m_elapsed = m_timeOut + 1;// Override current value
        }

        base.Pressed();
    }

    IEnumerator RainTimeout(float span)
    {
        if (m_audioSource != null)
            m_audioSource.Play();

        // Loops on the shared m_elapsed field so Pressed can reset or end the shower; with
        // m_timeOut at 8, it runs until just over 8 seconds of frame time.
        while (m_elapsed <= m_timeOut)
        {
            m_elapsed += Time.deltaTime;
            yield return 0;
        }

        StopRain();
        if(m_audioSource != null)
            m_audioSource.Stop();
    }

    private void SetParticleSystem(bool active)
    {
        if (m_particleSystem != null)
        {
            var emission = m_particleSystem.emission;
            emission.enabled = active;
        }
    }

    private void StartRain()
    {
        if (!m_rainActive)
        {
            SetParticleSystem(true);
            m_rainActive = true;
            StartCoroutine(RainTimeout(m_timeOut));
        }
    }

    private void StopRain()
    {
        if (m_rainActive)
        {
            SetParticleSystem(false);
            m_rainActive = false;
        }
    }
}
