/*
 * Plays the rain particle system while the weather manager reports rain and stops it otherwise.
 * The current state is applied once at Start, and each StateChanged event is followed after that.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class RainfallBehaviour : MonoBehaviour
{
    [SerializeField] private WeatherManager m_weatherManager;
    [SerializeField] private ParticleSystem m_particleSystem;
    
    // Start is called before the first frame update
    void Start()
    {
        SetState(m_weatherManager.State);
        m_weatherManager.StateChanged += SetState;
    }

    private void SetState(WeatherState state)
    {
        switch (state)
        {
            case WeatherState.Rain:
                m_particleSystem.Play();
                break;
            
            case WeatherState.Sun:
            case WeatherState.None:
            // Sun, None and every other state all stop the particles.
            default:
                m_particleSystem.Stop();
                break;
        }
    }
}
