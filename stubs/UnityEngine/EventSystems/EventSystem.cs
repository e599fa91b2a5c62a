// Stand-in for UnityEngine.EventSystems.EventSystem: the current system, the selected GameObject, raycasts over the
// raycasters; its Update runs its input module (touches and mouse from Input). Host entries: Tap, TapAt, PointerDown,
// PointerMove and PointerUp deliver a pointer as the input module does (down, drag, up, click), without a scene's layout.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        GameObject m_FirstSelected;
        int m_DragThreshold = 10;
        GameObject m_CurrentSelected;
        BaseInputModule m_CurrentInputModule;
        bool m_SelectionGuard;

        static EventSystem() { Engine.ResetHooks += s_EventSystems.Clear; }

        public static EventSystem current
        {
            get
            {
                s_EventSystems.RemoveAll(e => e == null);
                return s_EventSystems.Count > 0 ? s_EventSystems[0] : null;
            }
            set
            {
                int i = s_EventSystems.IndexOf(value);
                if (i < 0) return;
                s_EventSystems.RemoveAt(i);
                s_EventSystems.Insert(0, value);
            }
        }

        public GameObject firstSelectedGameObject { get { return m_FirstSelected; } set { m_FirstSelected = value; } }
        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }
        public int pixelDragThreshold { get { return m_DragThreshold; } set { m_DragThreshold = value; } }
        public BaseInputModule currentInputModule { get { return m_CurrentInputModule; } }
        public bool alreadySelecting { get { return m_SelectionGuard; } }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected) return;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally { m_SelectionGuard = false; }
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { Raycast(eventData, raycastResults); }

        internal static void Raycast(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (BaseRaycaster r in FindObjectsOfType<BaseRaycaster>())
                if (r.IsActive()) r.Raycast(eventData, raycastResults);
            raycastResults.Sort(Compare);
        }

        static int Compare(RaycastResult a, RaycastResult b)
        {
            if (a.module != b.module && a.module != null && b.module != null)
            {
                if (a.module.sortOrderPriority != b.module.sortOrderPriority) return b.module.sortOrderPriority.CompareTo(a.module.sortOrderPriority);
                if (a.module.renderOrderPriority != b.module.renderOrderPriority) return b.module.renderOrderPriority.CompareTo(a.module.renderOrderPriority);
            }
            if (a.sortingLayer != b.sortingLayer) return b.sortingLayer.CompareTo(a.sortingLayer);
            if (a.sortingOrder != b.sortingOrder) return b.sortingOrder.CompareTo(a.sortingOrder);
            if (a.depth != b.depth && a.module == b.module) return b.depth.CompareTo(a.depth);
            if (a.distance != b.distance) return a.distance.CompareTo(b.distance);
            return a.index.CompareTo(b.index);
        }

        protected override void OnEnable() { base.OnEnable(); s_EventSystems.Add(this); }
        protected override void OnDisable() { s_EventSystems.Remove(this); base.OnDisable(); }

        protected virtual void Update()
        {
            if (current != this) return;
            BaseInputModule module = null;
            foreach (BaseInputModule m in GetComponents<BaseInputModule>())
                if (m.IsActive() && m.IsModuleSupported()) { module = m; break; }
            if (module != m_CurrentInputModule)
            {
                if (m_CurrentInputModule != null) m_CurrentInputModule.DeactivateModule();
                m_CurrentInputModule = module;
                if (module != null) module.ActivateModule();
                return;
            }
            if (module != null) module.Process();
        }

        // ---- host entries ----

        /// <summary>Host: a tap on target (at the centre of its rect on screen unless given): down, up and click.</summary>
        public static void Tap(GameObject target, int pointerId = 0) { Tap(target, ScreenPositionOf(target), pointerId); }
        public static void Tap(GameObject target, Vector2 position, int pointerId = 0)
        {
            PointerDown(target, position, pointerId);
            PointerUp(position, pointerId);
        }

        /// <summary>Host: a tap at a screen position on whatever the raycasters hit there (as a touch would).</summary>
        public static void TapAt(Vector2 position, int pointerId = 0)
        {
            RaycastResult hit = PointerInput.RaycastAt(position);
            PointerInput.Process(pointerId, position, hit, true, false, true);
            PointerInput.Process(pointerId, position, PointerInput.RaycastAt(position), false, true, true);
        }

        /// <summary>Host: a pointer goes down on target at position.</summary>
        public static void PointerDown(GameObject target, Vector2 position, int pointerId = 0)
        {
            PointerInput.Process(pointerId, position, PointerInput.HitOn(target, position), true, false, true);
        }

        /// <summary>Host: the pointer moves (drags) to position, still over its target unless over is given.</summary>
        public static void PointerMove(Vector2 position, int pointerId = 0, GameObject over = null)
        {
            PointerInput.Process(pointerId, position, PointerInput.HitAfter(pointerId, over, position), false, false, true);
        }

        /// <summary>Host: the pointer is released at position, still over its target unless over is given.</summary>
        public static void PointerUp(Vector2 position, int pointerId = 0, GameObject over = null)
        {
            PointerInput.Process(pointerId, position, PointerInput.HitAfter(pointerId, over, position), false, true, true);
        }

        /// <summary>Where target shows on screen: the centre of its rect, or its position through the main camera.</summary>
        public static Vector2 ScreenPositionOf(GameObject target)
        {
            if (target.transform is RectTransform rt)
            {
                var corners = new Vector3[4];
                rt.GetWorldCorners(corners);
                BaseRaycaster module = PointerInput.RaycasterOf(target);
                return RectTransformUtility.WorldToScreenPoint(module != null ? module.eventCamera : null, (corners[0] + corners[2]) * 0.5f);
            }
            Camera cam = Camera.main;
            return cam != null ? RectTransformUtility.WorldToScreenPoint(cam, target.transform.position) : Vector2.zero;
        }
    }
}
