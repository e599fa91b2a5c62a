// Stand-in for Unity's audio filter components (AudioHighPassFilter, AudioReverbFilter): they keep their values.
namespace UnityEngine
{
    public sealed class AudioHighPassFilter : Behaviour
    {
        float m_CutoffFrequency = 5000f;
        public float cutoffFrequency { get { return m_CutoffFrequency; } set { m_CutoffFrequency = Mathf.Clamp(value, 10f, 22000f); } }
    }

    public sealed class AudioReverbFilter : Behaviour { }
}
