// Stand-in for UnityEngine.UI.InputField: text (limited and validated by content type) raises onValueChanged when it
// changes and shows in the text component (or placeholder); a tap or selection focuses it, and leaving it
// (DeactivateInputField, deselect) raises onEndEdit. No keyboard: a host types by setting text.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        Text m_TextComponent;
        Graphic m_Placeholder;
        ContentType m_ContentType = ContentType.Standard;
        InputType m_InputType = InputType.Standard;
        char m_AsteriskChar = '*';
        LineType m_LineType = LineType.SingleLine;
        CharacterValidation m_CharacterValidation = CharacterValidation.None;
        int m_CharacterLimit;
        SubmitEvent m_OnEndEdit = new SubmitEvent();
        OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        bool m_ReadOnly;
        string m_Text = string.Empty;
        bool m_AllowInput;
        string m_OriginalText = string.Empty;
        bool m_WasCanceled;

        protected InputField() { }

        public string text { get { return m_Text; } set { SetText(value); } }
        public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; UpdateLabel(); } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        void SetToCustom() { if (m_ContentType != ContentType.Custom) m_ContentType = ContentType.Custom; }
        void SetToCustomIfContentTypeIsNot(params ContentType[] allowed) { if (Array.IndexOf(allowed, m_ContentType) < 0) SetToCustom(); }

        void EnforceContentType()
        {
            switch (m_ContentType)
            {
                case ContentType.Standard: m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.None; break;
                case ContentType.Autocorrected: m_InputType = InputType.AutoCorrect; m_CharacterValidation = CharacterValidation.None; break;
                case ContentType.IntegerNumber: Single(InputType.Standard, CharacterValidation.Integer); break;
                case ContentType.DecimalNumber: Single(InputType.Standard, CharacterValidation.Decimal); break;
                case ContentType.Alphanumeric: Single(InputType.Standard, CharacterValidation.Alphanumeric); break;
                case ContentType.Name: Single(InputType.Standard, CharacterValidation.Name); break;
                case ContentType.EmailAddress: Single(InputType.Standard, CharacterValidation.EmailAddress); break;
                case ContentType.Password: Single(InputType.Password, CharacterValidation.None); break;
                case ContentType.Pin: Single(InputType.Password, CharacterValidation.Integer); break;
            }
            UpdateLabel();
        }

        void Single(InputType input, CharacterValidation validation)
        {
            m_LineType = LineType.SingleLine;
            m_InputType = input;
            m_CharacterValidation = validation;
        }

        protected void SetText(string value, bool sendCallback = true)
        {
            if (m_Text == value) return;
            value = (value ?? "").Replace("\0", string.Empty);
            if (m_LineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\t", "");
            if (m_CharacterValidation != CharacterValidation.None)
            {
                string validated = "";
                int count = m_CharacterLimit > 0 ? Math.Min(m_CharacterLimit, value.Length) : value.Length;
                for (int i = 0; i < count; i++)
                {
                    char c = Validate(validated, validated.Length, value[i]);
                    if (c != 0) validated += c;
                }
                value = validated;
            }
            else if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (m_Text == value) return;
            m_Text = value;
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
            UpdateLabel();
        }

        // Unity's per-character validation of the content types.
        char Validate(string text, int pos, char ch)
        {
            switch (m_CharacterValidation)
            {
                case CharacterValidation.Integer:
                case CharacterValidation.Decimal:
                    if (ch >= '0' && ch <= '9') return ch;
                    if (ch == '-' && pos == 0 && !text.Contains("-")) return ch;
                    if ((ch == '.' || ch == ',') && m_CharacterValidation == CharacterValidation.Decimal && !text.Contains(".") && !text.Contains(",")) return ch;
                    return (char)0;
                case CharacterValidation.Alphanumeric:
                    return char.IsLetterOrDigit(ch) && ch < 128 ? ch : (char)0;
                case CharacterValidation.Name:
                    char last = pos > 0 ? text[pos - 1] : ' ';
                    if (char.IsLetter(ch))
                    {
                        if (char.IsLower(ch) && last == ' ') return char.ToUpper(ch);
                        if (char.IsUpper(ch) && last != ' ' && last != '\'') return char.ToLower(ch);
                        return ch;
                    }
                    if (ch == '\'' && last != ' ' && last != '\'' && !text.Contains("'")) return ch;
                    if (ch == ' ' && pos > 0 && last != ' ' && last != '\'') return ch;
                    return (char)0;
                case CharacterValidation.EmailAddress:
                    if (ch < 128 && char.IsLetterOrDigit(ch)) return ch;
                    if (ch == '@' && text.IndexOf('@') == -1) return ch;
                    if ("!#$%&'*+-/=?^_`{|}~".IndexOf(ch) != -1) return ch;
                    if (ch == '.' && pos > 0 && text[pos - 1] != '.') return ch;
                    return (char)0;
            }
            return ch;
        }

        void UpdateLabel()
        {
            if (m_TextComponent != null)
                m_TextComponent.text = m_InputType == InputType.Password ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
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
