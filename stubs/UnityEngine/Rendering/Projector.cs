// Stand-in for UnityEngine.Projector: keeps its values (nothing is projected).
namespace UnityEngine
{
    public sealed class Projector : Behaviour
    {
        float m_FarClipPlane = 100f;
        public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
    }
}
