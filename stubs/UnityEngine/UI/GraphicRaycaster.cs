// Stand-in for UnityEngine.UI.GraphicRaycaster: the raycast-target graphics of its canvas whose rect contains the pointer,
// topmost (last drawn) first.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Collects the raycast-target graphics of its own canvas under the pointer, after driving the
    /// root canvas so their rects match the screen.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        bool m_IgnoreReversedGraphics = true;

        protected GraphicRaycaster() { }

        Canvas canvas { get { return GetComponent<Canvas>(); } }

        public override int sortOrderPriority
        {
            get { Canvas c = canvas; return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.sortingOrder : base.sortOrderPriority; }
        }

        public override int renderOrderPriority
        {
            get { Canvas c = canvas; return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? 0 : base.renderOrderPriority; }
        }

        public override Camera eventCamera
        {
            get
            {
                Canvas c = canvas;
                if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay || (c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null)) return null;
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas c = canvas;
            if (c == null) return;
            Canvas.DriveRootOf(c.transform);
            Vector2 pos = eventData.position;
            if (pos.x < 0f || pos.y < 0f || pos.x > Screen.width || pos.y > Screen.height) return;
            Camera cam = eventCamera;

            // Graphics in drawing order (depth) that this canvas draws, not a nested canvas.
            var hits = new List<(Graphic graphic, int depth)>();
            int depth = 0;
            foreach (Graphic g in c.GetComponentsInChildren<Graphic>())
            {
                if (g.canvas != c) continue;
                depth++;
                if (!g.raycastTarget || !g.isActiveAndEnabled || g.rectTransform == null) continue;
                // Only the rectangle is tested here; Unity's Graphic.Raycast also lets masks and
                // ICanvasRaycastFilter components reject the point.
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, pos, cam)) continue;
                hits.Add((g, depth));
            }
            hits.Sort((a, b) => b.depth.CompareTo(a.depth));

            Ray ray = RectTransformUtility.ScreenPointToRay(cam, pos);
            foreach (var (g, d) in hits)
            {
                Transform t = g.transform;
                Vector3 facing = t.rotation * Vector3.forward;
                if (m_IgnoreReversedGraphics && Vector3.Dot(cam == null ? Vector3.forward : cam.transform.rotation * Vector3.forward, facing) <= 0f) continue;
                float distance = 0f;
                if (cam != null && c.renderMode != RenderMode.ScreenSpaceOverlay)
                {
                    distance = Vector3.Dot(facing, t.position - ray.origin) / Vector3.Dot(facing, ray.direction);
                    if (distance < 0f) continue;
                }
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = g.gameObject,
                    module = this,
                    distance = distance,
                    screenPosition = pos,
                    index = resultAppendList.Count,
                    depth = d,
                    sortingLayer = 0,
                    sortingOrder = c.sortingOrder
                });
            }
        }
    }
}
