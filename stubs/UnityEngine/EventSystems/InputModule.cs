// Stand-in for UnityEngine.EventSystems.BaseInputModule and StandaloneInputModule: each frame the current EventSystem's
// module turns Input's touches (or the mouse's left button) into pointer events on what the raycasters hit, with Unity's
// order: exit/enter, down, potential drag, begin drag/drag past the drag threshold, up, click (or drop), end drag.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }
        public abstract void Process();
        public virtual bool IsModuleSupported() { return true; }
        public virtual void DeactivateModule() { }
        public virtual void ActivateModule() { }
        protected virtual BaseEventData GetBaseEventData() { return new BaseEventData(eventSystem); }
    }

    public class StandaloneInputModule : BaseInputModule
    {
        const int kMouseLeftId = -1;

        public override void ActivateModule()
        {
            EventSystem es = eventSystem;
            GameObject toSelect = es.currentSelectedGameObject;
            if (toSelect == null) toSelect = es.firstSelectedGameObject;
            es.SetSelectedGameObject(toSelect, GetBaseEventData());
        }

        /// <summary>
        /// The stub only forgets the pointers: hovered objects get no exit events and the selection
        /// stays. Unity's module sends those exits and clears the selection when deactivated.
        /// </summary>
        public override void DeactivateModule() { PointerInput.Clear(); }

        /// <summary>
        /// The stub reads touches and the mouse's left button only, with no scroll delta. Unity's
        /// module also handles the right and middle buttons and the scroll wheel, and sends move,
        /// submit and cancel events to the selected object.
        /// </summary>
        public override void Process()
        {
            EventSystem es = eventSystem;
            if (es.currentSelectedGameObject != null)
                ExecuteEvents.Execute(es.currentSelectedGameObject, GetBaseEventData(), ExecuteEvents.updateSelectedHandler);
            if (Input.touchCount > 0)
            {
                foreach (Touch t in Input.touches)
                {
                    bool pressed = t.phase == TouchPhase.Began;
                    bool released = t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled;
                    PointerInput.Process(t.fingerId, t.position, PointerInput.RaycastAt(t.position), pressed, released, true);
                }
                return;
            }
            Vector2 mouse = Input.mousePosition;
            bool down = Input.GetMouseButtonDown(0), up = Input.GetMouseButtonUp(0);
            PointerInput.Process(kMouseLeftId, mouse, PointerInput.RaycastAt(mouse), down, false, false);
            if (up) PointerInput.Process(kMouseLeftId, mouse, PointerInput.RaycastAt(mouse), false, true, false);
        }
    }

    /// <summary>The pointers' state and Unity's pointer sequence, shared by the input module and the host entries.</summary>
    internal static class PointerInput
    {
        static readonly Dictionary<int, PointerEventData> s_Pointers = new Dictionary<int, PointerEventData>();

        static PointerInput() { Engine.ResetHooks += Clear; }
        internal static void Clear() { s_Pointers.Clear(); }

        internal static RaycastResult RaycastAt(Vector2 position)
        {
            var results = new List<RaycastResult>();
            EventSystem.Raycast(new PointerEventData(EventSystem.current) { position = position }, results);
            foreach (RaycastResult r in results) if (r.gameObject != null) return r;
            return new RaycastResult { screenPosition = position };
        }

        internal static BaseRaycaster RaycasterOf(GameObject target)
        {
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                BaseRaycaster r = t.GetComponent<BaseRaycaster>();
                if (r != null) return r;
            }
            return null;
        }

        internal static RaycastResult HitOn(GameObject target, Vector2 position)
        {
            if (target == null) return new RaycastResult { screenPosition = position };
            return new RaycastResult { gameObject = target, module = RaycasterOf(target), screenPosition = position };
        }

        internal static RaycastResult HitAfter(int pointerId, GameObject over, Vector2 position)
        {
            if (over != null || !s_Pointers.TryGetValue(pointerId, out PointerEventData pe)) return HitOn(over, position);
            RaycastResult hit = pe.pointerCurrentRaycast;
            hit.screenPosition = position;
            return hit;
        }

        internal static void Process(int id, Vector2 position, RaycastResult hit, bool pressed, bool released, bool touch)
        {
            bool created = !s_Pointers.TryGetValue(id, out PointerEventData pe);
            if (created)
            {
                pe = new PointerEventData(EventSystem.current) { pointerId = id, position = position };
                s_Pointers[id] = pe;
            }
            pe.Reset();
            pe.delta = pressed ? Vector2.zero : position - pe.position;
            pe.position = position;
            pe.button = PointerEventData.InputButton.Left;
            pe.scrollDelta = Vector2.zero;
            pe.pointerCurrentRaycast = hit;
            GameObject over = hit.gameObject;
            if (pressed) Press(pe, over);
            if (released) Release(pe, over, touch);
            if (released && touch) { s_Pointers.Remove(id); return; }
            HandlePointerExitAndEnter(pe, pe.pointerCurrentRaycast.gameObject);
            Drag(pe);
        }

        static void Press(PointerEventData pe, GameObject over)
        {
            pe.eligibleForClick = true;
            pe.delta = Vector2.zero;
            pe.dragging = false;
            pe.useDragThreshold = true;
            pe.pressPosition = pe.position;
            pe.pointerPressRaycast = pe.pointerCurrentRaycast;
            EventSystem es = EventSystem.current;
            if (es != null && ExecuteEvents.GetEventHandler<ISelectHandler>(over) != es.currentSelectedGameObject)
                es.SetSelectedGameObject(null, pe);
            if (pe.pointerEnter != over) HandlePointerExitAndEnter(pe, over);
            GameObject newPressed = ExecuteEvents.ExecuteHierarchy(over, pe, ExecuteEvents.pointerDownHandler);
            if (newPressed == null) newPressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            float time = Time.unscaledTime;
            if (newPressed == pe.lastPress) pe.clickCount = time - pe.clickTime < 0.3f ? pe.clickCount + 1 : 1;
            else pe.clickCount = 1;
            pe.pointerPress = newPressed;
            pe.rawPointerPress = over;
            pe.clickTime = time;
            pe.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
            if (pe.pointerDrag != null) ExecuteEvents.Execute(pe.pointerDrag, pe, ExecuteEvents.initializePotentialDrag);
        }

        static void Release(PointerEventData pe, GameObject over, bool touch)
        {
            ExecuteEvents.Execute(pe.pointerPress, pe, ExecuteEvents.pointerUpHandler);
            GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            if (pe.pointerPress != null && pe.pointerPress == clickHandler && pe.eligibleForClick)
                ExecuteEvents.Execute(pe.pointerPress, pe, ExecuteEvents.pointerClickHandler);
            else if (pe.pointerDrag != null && pe.dragging)
                ExecuteEvents.ExecuteHierarchy(over, pe, ExecuteEvents.dropHandler);
            pe.eligibleForClick = false;
            pe.pointerPress = null;
            pe.rawPointerPress = null;
            if (pe.pointerDrag != null && pe.dragging) ExecuteEvents.Execute(pe.pointerDrag, pe, ExecuteEvents.endDragHandler);
            pe.dragging = false;
            pe.pointerDrag = null;
            if (touch)
            {
                ExecuteEvents.ExecuteHierarchy(pe.pointerEnter, pe, ExecuteEvents.pointerExitHandler);
                pe.pointerEnter = null;
            }
            else if (over != pe.pointerEnter)
            {
                HandlePointerExitAndEnter(pe, null);
                HandlePointerExitAndEnter(pe, over);
            }
        }

        static void Drag(PointerEventData pe)
        {
            if (!pe.IsPointerMoving() || pe.pointerDrag == null) return;
            if (!pe.dragging)
            {
                EventSystem es = EventSystem.current;
                float threshold = es != null ? es.pixelDragThreshold : 10f;
                if (!pe.useDragThreshold || (pe.pressPosition - pe.position).sqrMagnitude >= threshold * threshold)
                {
                    ExecuteEvents.Execute(pe.pointerDrag, pe, ExecuteEvents.beginDragHandler);
                    pe.dragging = true;
                }
            }
            if (!pe.dragging) return;
            if (pe.pointerPress != pe.pointerDrag)
            {
                ExecuteEvents.Execute(pe.pointerPress, pe, ExecuteEvents.pointerUpHandler);
                pe.eligibleForClick = false;
                pe.pointerPress = null;
                pe.rawPointerPress = null;
            }
            ExecuteEvents.Execute(pe.pointerDrag, pe, ExecuteEvents.dragHandler);
        }

        static void HandlePointerExitAndEnter(PointerEventData pe, GameObject newEnterTarget)
        {
            if (newEnterTarget == null || pe.pointerEnter == null)
            {
                foreach (GameObject h in pe.hovered.ToArray()) ExecuteEvents.Execute(h, pe, ExecuteEvents.pointerExitHandler);
                pe.hovered.Clear();
                if (newEnterTarget == null) { pe.pointerEnter = null; return; }
            }
            if (pe.pointerEnter == newEnterTarget) return;
            GameObject commonRoot = CommonRoot(pe.pointerEnter, newEnterTarget);
            if (pe.pointerEnter != null)
            {
                for (Transform t = pe.pointerEnter.transform; t != null; t = t.parent)
                {
                    if (commonRoot != null && commonRoot.transform == t) break;
                    ExecuteEvents.Execute(t.gameObject, pe, ExecuteEvents.pointerExitHandler);
                    pe.hovered.Remove(t.gameObject);
                }
            }
            pe.pointerEnter = newEnterTarget;
            for (Transform t = newEnterTarget.transform; t != null && t.gameObject != commonRoot; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, pe, ExecuteEvents.pointerEnterHandler);
                pe.hovered.Add(t.gameObject);
            }
        }

        static GameObject CommonRoot(GameObject a, GameObject b)
        {
            if (a == null || b == null) return null;
            for (Transform t1 = a.transform; t1 != null; t1 = t1.parent)
                for (Transform t2 = b.transform; t2 != null; t2 = t2.parent)
                    if (t1 == t2) return t1.gameObject;
            return null;
        }
    }
}
