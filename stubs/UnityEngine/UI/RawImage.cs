// Stand-in for UnityEngine.UI.RawImage: keeps its texture and UV rect.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        Texture m_Texture;
        Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
    }
}
