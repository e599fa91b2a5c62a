// Stand-in for UnityEngine.Audio.AudioMixer, AudioMixerSnapshot and AudioMixerGroup (a blank output): a mixer
// keeps its exposed parameters and the snapshots it was last sent to with their weights. A missing mixer is a blank
// one that has every snapshot asked for.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        Dictionary<string, AudioMixerSnapshot> m_Snapshots = new Dictionary<string, AudioMixerSnapshot>();
        AudioMixerSnapshot[] m_ActiveSnapshots = new AudioMixerSnapshot[0];
        float[] m_ActiveWeights = new float[0];

        internal AudioMixer() { }

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            if (!m_Snapshots.TryGetValue(name, out AudioMixerSnapshot s)) m_Snapshots[name] = s = new AudioMixerSnapshot() { name = name };
            return s;
        }

        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            m_ActiveSnapshots = (AudioMixerSnapshot[])snapshots.Clone();
            m_ActiveWeights = (float[])weights.Clone();
        }

        /// <summary>Stand-in: the snapshot with the highest weight in the last transition, or null.</summary>
        public AudioMixerSnapshot currentSnapshot
        {
            get
            {
                AudioMixerSnapshot best = null;
                float w = float.NegativeInfinity;
                for (int i = 0; i < m_ActiveSnapshots.Length && i < m_ActiveWeights.Length; i++)
                    if (m_ActiveWeights[i] > w) { w = m_ActiveWeights[i]; best = m_ActiveSnapshots[i]; }
                return best;
            }
        }

        public bool SetFloat(string name, float value) { m_Floats[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return m_Floats.TryGetValue(name, out value); }
    }

    public class AudioMixerSnapshot : Object
    {
        internal AudioMixerSnapshot() { }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup() { }
    }
}
