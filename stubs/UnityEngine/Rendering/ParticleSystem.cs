// Stand-in for UnityEngine.ParticleSystem: Play/Stop state, its time and the emission module's enabled flag;
// no particles are simulated. Modules are views on the system, as in Unity (`var e = ps.emission; e.enabled = false;`).
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        bool m_Playing;
        float m_PlayStart;
        bool m_EmissionEnabled = true;

        public struct EmissionModule
        {
            readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }
            public bool enabled { get { return m_System.m_EmissionEnabled; } set { m_System.m_EmissionEnabled = value; } }
        }

        public EmissionModule emission { get { return new EmissionModule(this); } }

        public bool isPlaying { get { return m_Playing; } }
        /// <summary>Seconds since Play (game time).</summary>
        public float time { get { return m_Playing ? Time.time - m_PlayStart : 0f; } }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
                if (!ps.m_Playing) { ps.m_Playing = true; ps.m_PlayStart = Time.time; }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren)) ps.m_Playing = false;
        }

        ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren && gameObject != null ? gameObject.GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }
    }
}
