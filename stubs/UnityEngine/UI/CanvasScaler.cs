// Stand-in for UnityEngine.UI.CanvasScaler: the scale factor a screen-space canvas takes from the screen size.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Gives the scale factor that the stub Canvas reads on demand; Unity's scaler instead pushes
    /// it to its canvas every update.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

        ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        float m_ReferencePixelsPerUnit = 100f;
        float m_ScaleFactor = 1f;
        Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        float m_MatchWidthOrHeight;

        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; } }
        public float referencePixelsPerUnit { get { return m_ReferencePixelsPerUnit; } set { m_ReferencePixelsPerUnit = value; } }
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = Mathf.Max(0.01f, value); } }
        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }

        internal float ComputeScaleFactor()
        {
            switch (m_UiScaleMode)
            {
                case ScaleMode.ScaleWithScreenSize:
                    float w = Screen.width / m_ReferenceResolution.x, h = Screen.height / m_ReferenceResolution.y;
                    if (m_ScreenMatchMode == ScreenMatchMode.Expand) return Mathf.Min(w, h);
                    if (m_ScreenMatchMode == ScreenMatchMode.Shrink) return Mathf.Max(w, h);
                    return (float)Math.Pow(2, Mathf.Lerp((float)Math.Log(w, 2), (float)Math.Log(h, 2), m_MatchWidthOrHeight));
                // This stub has no physical unit or fallback-DPI setting: it always divides by 72
                // (points) and falls back to 96 DPI, which are Unity's defaults.
                case ScaleMode.ConstantPhysicalSize:
                    return (Screen.dpi == 0f ? 96f : Screen.dpi) / 72f;
                default:
                    return m_ScaleFactor;
            }
        }
    }
}
