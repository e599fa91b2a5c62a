// Stand-in for UnityEngine.Sprite: a rectangle of a Texture2D. A missing sprite is a blank one on a 2x2 white texture.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        Texture2D m_Texture;
        Rect m_Rect;

        internal Sprite()
        {
            m_Texture = new Texture2D();
            m_Rect = new Rect(0f, 0f, m_Texture.width, m_Texture.height);
        }

        /// <summary>
        /// pivot is dropped here; Unity keeps it in Sprite.pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (texture == null) { Debug.LogError("Sprite.Create: texture is null"); return null; }
            return new Sprite { m_Texture = texture, m_Rect = rect, name = texture.name };
        }

        public Texture2D texture { get { return m_Texture; } }
        public Rect rect { get { return m_Rect; } }
    }
}
