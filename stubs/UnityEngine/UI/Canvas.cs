// Stand-in for UnityEngine.Canvas: render mode, camera, sorting and scale factor. As in Unity, a root screen-space canvas's
// RectTransform is driven to cover the screen (before each frame and when UI geometry is read): in overlay mode one world
// unit is one screen pixel; in camera mode the canvas stands planeDistance in front of its camera and fills its view.
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        RenderMode m_RenderMode;
        Camera m_Camera;
        float m_PlaneDistance = 100f;
        float m_ScaleFactor = 1f;
        float m_ReferencePixelsPerUnit = 100f;
        int m_SortingOrder;

        static Canvas() { Engine.ResetHooks += Hook; Hook(); }
        static void Hook() { Engine.BeforeUpdate += ForceUpdateCanvases; }

        public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
        public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }
        public float planeDistance { get { return m_PlaneDistance; } set { m_PlaneDistance = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        public float referencePixelsPerUnit { get { return m_ReferencePixelsPerUnit; } set { m_ReferencePixelsPerUnit = value; } }

        /// <summary>The root canvas's scale: from its CanvasScaler when it has an enabled one (screen space), else as set.</summary>
        public float scaleFactor
        {
            get
            {
                Canvas root = rootCanvas;
                if (root != this) return root.scaleFactor;
                CanvasScaler scaler = GetComponent<CanvasScaler>();
                if (m_RenderMode != RenderMode.WorldSpace && scaler != null && scaler.isActiveAndEnabled) return scaler.ComputeScaleFactor();
                return m_ScaleFactor;
            }
            set { m_ScaleFactor = value; }
        }

        public bool isRootCanvas { get { return ParentCanvas() == null; } }
        public Canvas rootCanvas
        {
            get
            {
                Canvas c = this;
                for (Canvas p = ParentCanvas(); p != null; p = p.ParentCanvas()) c = p;
                return c;
            }
        }

        Canvas ParentCanvas()
        {
            if (transform == null) return null;
            for (Transform t = transform.parent; t != null; t = t.parent)
            {
                Canvas c = t.GetComponent<Canvas>();
                if (c != null && c.enabled) return c;
            }
            return null;
        }

        /// <summary>Drives every root screen-space canvas (the stand-in runs it before each frame).</summary>
        public static void ForceUpdateCanvases()
        {
            foreach (Canvas c in FindObjectsOfType<Canvas>()) if (c.isRootCanvas) c.Drive();
        }

        internal static void DriveRootOf(Transform t)
        {
            Canvas root = null;
            for (; t != null; t = t.parent)
            {
                Canvas c = t.GetComponent<Canvas>();
                if (c != null && c.enabled) root = c;
            }
            if (root != null) root.Drive();
        }

        internal void Drive()
        {
            if (m_RenderMode == RenderMode.WorldSpace || !(transform is RectTransform rt)) return;
            float scale = scaleFactor;
            if (scale <= 0f) scale = 1f;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width / scale, Screen.height / scale);
            Camera cam = m_RenderMode == RenderMode.ScreenSpaceCamera ? m_Camera : null;
            float worldScale = scale;
            if (cam != null)
            {
                Transform ct = cam.transform;
                float halfHeight = cam.orthographic ? cam.orthographicSize : m_PlaneDistance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
                worldScale = 2f * halfHeight * scale / Screen.height;
                rt.rotation = ct.rotation;
                rt.position = ct.position + ct.rotation * Vector3.forward * m_PlaneDistance;
            }
            else
            {
                rt.rotation = Quaternion.identity;
                rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            }
            Vector3 ps = rt.parent == null ? Vector3.one : rt.parent.lossyScale;
            rt.localScale = new Vector3(ps.x == 0f ? worldScale : worldScale / ps.x, ps.y == 0f ? worldScale : worldScale / ps.y, ps.z == 0f ? worldScale : worldScale / ps.z);
        }
    }
}
