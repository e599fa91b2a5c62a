// Stand-in for UnityEngine.UI.InputField (single line, standard content): text raises onValueChanged when it
// changes and shows in the text component (or placeholder); a tap or selection focuses it, and leaving it
// (DeactivateInputField, deselect) raises onEndEdit. No keyboard: a host types by setting text.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        Text m_TextComponent;
        Graphic m_Placeholder;
        SubmitEvent m_OnEndEdit = new SubmitEvent();
        OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        string m_Text = string.Empty;
        bool m_AllowInput;
        string m_OriginalText = string.Empty;
        bool m_WasCanceled;

        /// <summary>
        /// Keeps single-line text and a focus flag; focus begins on select, click or submit and
        /// ends with an onEndEdit call.
        /// </summary>
        protected InputField() { }

        public string text { get { return m_Text; } set { SetText(value); } }
        public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; UpdateLabel(); } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        protected void SetText(string value, bool sendCallback = true)
        {
            value = (value ?? "").Replace("\0", string.Empty).Replace("\n", "").Replace("\t", "");
            if (m_Text == value) return;
            m_Text = value;
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
            UpdateLabel();
        }

        void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Text == null) m_Text = string.Empty;
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            m_AllowInput = false;
            base.OnDisable();
        }

        public void ActivateInputField()
        {
            // Focus starts at once here, while Unity defers activation to the next update and
            // opens a caret or touch keyboard.
            if (!IsActive() || !IsInteractable() || m_AllowInput) return;
            m_AllowInput = true;
            m_OriginalText = m_Text;
            m_WasCanceled = false;
        }

        public void DeactivateInputField()
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            if (!IsInteractable()) return;
            // Nothing in this stub sets m_WasCanceled, unlike Unity, where Escape cancels an edit
            // and restores the original text.
            if (m_WasCanceled) text = m_OriginalText;
            m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            ActivateInputField();
        }
    }
}
