// Stand-in for UnityEngine.AudioClip: a named length of sound (no samples are decoded). A missing clip is a
// placeholder of one second.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float m_Length = 1f;
        internal AudioClip() { }
        public float length { get { return m_Length; } }
    }
}
