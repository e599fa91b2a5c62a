// Stand-in for UnityEngine.UI.Text: keeps its text, font and settings (nothing is laid out).
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        Font m_Font;
        string m_Text = string.Empty;
        int m_FontSize = 14;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
        public Font font { get { return m_Font; } set { m_Font = value; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
    }
}
