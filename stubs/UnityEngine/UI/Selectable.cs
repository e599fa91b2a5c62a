// Stand-in for UnityEngine.UI.Selectable and ColorBlock: interactable, transition colours (kept, not drawn), the target
// graphic, and selection by the EventSystem on pointer down.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Holds a Selectable's interactable flag, transition colours and target graphic, and makes it
    /// the selected object on a left pointer down.
    /// </summary>
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public Color disabledColor;
        public float colorMultiplier;
        public float fadeDuration;

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = new Color32(255, 255, 255, 255),
                    highlightedColor = new Color32(245, 245, 245, 255),
                    pressedColor = new Color32(200, 200, 200, 255),
                    selectedColor = new Color32(245, 245, 245, 255),
                    disabledColor = new Color32(200, 200, 200, 128),
                    colorMultiplier = 1f,
                    fadeDuration = 0.1f
                };
            }
        }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler, IMoveHandler
    {
        public enum Transition { None = 0, ColorTint = 1, SpriteSwap = 2, Animation = 3 }

        Transition m_Transition = Transition.ColorTint;
        ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        bool m_Interactable = true;
        Graphic m_TargetGraphic;
        bool m_IsPointerInside, m_IsPointerDown, m_HasSelection;

        public Transition transition { get { return m_Transition; } set { m_Transition = value; } }
        public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }
        /// <summary>
        /// The setter only stores the value; in Unity, turning interactable off also deselects this
        /// object if it is selected.
        /// </summary>
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }

        protected bool isPointerInside { get { return m_IsPointerInside; } }
        protected bool isPointerDown { get { return m_IsPointerDown; } }
        protected bool hasSelection { get { return m_HasSelection; } }

        protected override void Awake()
        {
            base.Awake();
            if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
        }

        protected override void OnDisable()
        {
            m_IsPointerInside = m_IsPointerDown = m_HasSelection = false;
            base.OnDisable();
        }

        /// <summary>
        /// Unity also requires every enclosing CanvasGroup to allow interaction; this stub reads
        /// only its own flag.
        /// </summary>
        public virtual bool IsInteractable() { return m_Interactable; }

        public virtual void Select()
        {
            EventSystem es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            EventSystem es = EventSystem.current;
            // Unity also skips selection when the navigation mode is None; this stub has no
            // navigation setting.
            if (IsInteractable() && es != null) es.SetSelectedGameObject(gameObject, eventData);
            m_IsPointerDown = true;
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_IsPointerDown = false;
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { m_IsPointerInside = true; }
        public virtual void OnPointerExit(PointerEventData eventData) { m_IsPointerInside = false; }
        public virtual void OnSelect(BaseEventData eventData) { m_HasSelection = true; }
        public virtual void OnDeselect(BaseEventData eventData) { m_HasSelection = false; }
        /// <summary>
        /// Empty here, while Unity moves the selection to the neighbouring Selectable in the given
        /// direction.
        /// </summary>
        public virtual void OnMove(AxisEventData eventData) { }
    }
}
