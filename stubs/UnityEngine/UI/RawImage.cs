// Stand-in for UnityEngine.UI.RawImage: keeps its texture and UV rect.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        Texture m_Texture;

        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
    }
}
