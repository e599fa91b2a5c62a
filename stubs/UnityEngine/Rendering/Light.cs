// Stand-in for UnityEngine.Light: keeps its values (nothing is lit).
namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        Color m_Color = Color.white;

        public Color color { get { return m_Color; } set { m_Color = value; } }
    }
}
