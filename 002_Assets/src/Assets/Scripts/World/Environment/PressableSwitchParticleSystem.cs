/*
 * Toggles a particle system's emission on each press, using the emission module's enabled flag as
 * the on/off state instead of playing or stopping the system. Awake forces emission off, then
 * turns it on if m_playOnAwake is set. Reset turns it off.
 */
using UnityEngine;

public class PressableSwitchParticleSystem : PressableObject
{
    [SerializeField] private ParticleSystem m_particleSystem;
    [SerializeField] private bool m_playOnAwake;

    /// <summary>
    /// Reports false when no particle system is assigned, so in that case Play does nothing and
    /// Stop is skipped.
    /// </summary>
    public bool isEmitting
    {
        get
        {
            if (m_particleSystem == null)
            {
                return false;
            }
            
            var emission = m_particleSystem.emission;
            return emission.enabled;
        }
    }

    private void Awake()
    {
        Stop();
    
        if (m_playOnAwake)
            Play();
    }  

    public override void Pressed()
    {
        if (isEmitting)
            Stop();
        else
            Play();
        
        base.Pressed();
    }

    public void Play()
    {
        if (!isEmitting && m_particleSystem != null)
        {
            var emission = m_particleSystem.emission;
            emission.enabled = true;
        }
    }
        
    public void Stop()
    {
        if (isEmitting)
        {
            var emission = m_particleSystem.emission;
            emission.enabled = false;
        }
    }

    public override void Reset()
    {
        Stop();
        base.Reset();
    }
}
