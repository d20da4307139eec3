// Stand-in for the TextMeshPro package (TMP_InputField): written for this project, not Unity's code.
//
// Focus: a left press (OnPointerDown, sent by the EventSystem) selects the field through
// EventSystem.current.SetSelectedGameObject; OnSelect raises onSelect(text) and asks for activation, which happens in
// the field's LateUpdate, as in TMP (isFocused becomes true then; ActivateInputField() is deferred the same way and
// selects the field if it is not selected). On activation the text is kept for Escape and, with onFocusSelectAll,
// all of it is selected; otherwise a press places the caret at the character under the pointer.
// While focused, OnUpdateSelected (sent each frame by the EventSystem to the selected object) reads UnityEngine.Input
// in this order:
//   1. Input.inputString: each character is validated (contentType, characterLimit, lineType) and inserted at the
//      caret, replacing the selection. Control characters in it are ignored (the keys below do that work), and so is
//      the whole string while Ctrl is held without Alt.
//   2. Ctrl+A select all; Backspace; Delete; Left/Right (Shift extends the selection); Home/End.
//   3. Return/KeypadEnter: MultiLineNewline inserts a line break; otherwise onSubmit(text), then deactivation
//      (onEndEdit), TMP's order. Escape: deactivation (onEndEdit) after restoring the text the field had on
//      activation when restoreOriginalTextOnEscape.
//   Tab is not consumed. Keys do not repeat while held; there is no clipboard and no word-wise movement.
// Deactivation (DeactivateInputField, OnDeselect, OnDisable) raises onEndEdit(text); OnDeselect then raises onDeselect.
// DeactivateInputField also cancels an activation still pending from ActivateInputField. Its parameter is named
// disablePlaceholder as src calls it: true hides the placeholder after deactivation.
// The textComponent shows the text (asterisks for Password and Pin) followed by a zero-width space, as TMP does; the
// placeholder is enabled when the text is empty (set on each change, activation and deactivation).
// Caret and selection positions are string indices into text.
// Scene dump: `InputField focused caret=N [sel=A..B]` while focused, `InputField interactable=false` when not interactable.
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IUpdateSelectedHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

        [System.Serializable] public class SubmitEvent : UnityEvent<string> { }
        [System.Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [System.Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] RectTransform m_TextViewport;
        [SerializeField] TMP_Text m_TextComponent;
        [SerializeField] Graphic m_Placeholder;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] LineType m_LineType = LineType.SingleLine;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] char m_AsteriskChar = '*';
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] SelectionEvent m_OnDeselect = new SelectionEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] string m_Text = "";
        [SerializeField] bool m_ReadOnly;
        [SerializeField] bool m_RichText = true;
        [SerializeField] bool m_OnFocusSelectAll = true;
        [SerializeField] bool m_ResetOnDeActivation = true;
        [SerializeField] bool m_RestoreOriginalTextOnEscape = true;

        bool m_AllowInput, m_ShouldActivateNextUpdate, m_WasCanceled;
        string m_OriginalText = "";
        int m_Anchor, m_Focus;

        // ------------------------------------------------------------ properties
        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);

        public TMP_Text textComponent { get => m_TextComponent; set { m_TextComponent = value; SetRichTextMode(); SetWrapMode(); UpdateLabel(); } }
        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; UpdateLabel(); } }
        public RectTransform textViewport { get => m_TextViewport; set => m_TextViewport = value; }

        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public SelectionEvent onSelect { get => m_OnSelect; set => m_OnSelect = value; }
        public SelectionEvent onDeselect { get => m_OnDeselect; set => m_OnDeselect = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public LineType lineType
        {
            get => m_LineType;
            set
            {
                m_LineType = value;
                SetWrapMode();
                if (value != LineType.SingleLine && m_ContentType != ContentType.Standard && m_ContentType != ContentType.Autocorrected)
                    m_ContentType = ContentType.Custom;
            }
        }

        public int characterLimit { get => m_CharacterLimit; set => m_CharacterLimit = Mathf.Max(0, value); }
        public bool isFocused => m_AllowInput;
        public bool onFocusSelectAll { get => m_OnFocusSelectAll; set => m_OnFocusSelectAll = value; }

        public int caretPosition { get => m_Focus; set { selectionAnchorPosition = value; selectionFocusPosition = value; } }
        public int selectionAnchorPosition { get => m_Anchor; set => m_Anchor = Clamp(value); }
        public int selectionFocusPosition { get => m_Focus; set => m_Focus = Clamp(value); }

        // A single-line field scrolls sideways: its text does not wrap.
        void SetWrapMode()
        {
            if (m_TextComponent != null)
                m_TextComponent.textWrappingMode = m_LineType == LineType.SingleLine ? TextWrappingModes.PreserveWhitespaceNoWrap : TextWrappingModes.Normal;
        }

        int Clamp(int position) => Mathf.Clamp(position, 0, m_Text.Length);
        bool HasSelection => m_Anchor != m_Focus;

        // ------------------------------------------------------------ text
        void SetText(string value, bool sendCallback)
        {
            value = (value ?? "").Replace("\0", "");
            if (m_Text == value) return;
            m_Text = value;
            m_Anchor = Clamp(m_Anchor);
            m_Focus = Clamp(m_Focus);
            UpdateLabel();
            if (sendCallback) Fire(m_OnValueChanged, m_Text);
        }

        void ApplyEdit(string newText, int caret)
        {
            m_Text = newText;
            m_Anchor = m_Focus = Clamp(caret);
            UpdateLabel();
            Fire(m_OnValueChanged, m_Text);
        }

        void UpdateLabel()
        {
            if (m_Text == null) m_Text = "";
            if (m_TextComponent != null)
            {
                bool masked = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin;
                m_TextComponent.ignoreCtrlCharacters = true;
                m_TextComponent.text = (masked ? new string(m_AsteriskChar, m_Text.Length) : m_Text) + "\u200B";
            }
            if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
        }

        void SetRichTextMode()
        {
            if (m_TextComponent != null) m_TextComponent.richText = m_RichText;
        }

        static void Fire(UnityEvent<string> e, string value)
        {
            if (e == null) return;
            try { e.Invoke(value); }
            catch (System.Exception ex) { Engine.Report(ex); }
        }

        // ------------------------------------------------------------ focus
        public void ActivateInputField()
        {
            if (m_TextComponent == null || !IsActive() || !IsInteractable()) return;
            if (!m_AllowInput) m_ShouldActivateNextUpdate = true;
        }

        void ActivateInputFieldInternal()
        {
            var es = EventSystem.current;
            if (es != null && es.currentSelectedGameObject != gameObject) es.SetSelectedGameObject(gameObject);
            m_AllowInput = true;
            m_ShouldActivateNextUpdate = false;
            m_OriginalText = m_Text;
            m_WasCanceled = false;
            if (m_OnFocusSelectAll) { m_Anchor = 0; m_Focus = m_Text.Length; }
            else { m_Anchor = Clamp(m_Anchor); m_Focus = Clamp(m_Focus); }
            UpdateLabel();
        }

        public void DeactivateInputField(bool disablePlaceholder = false)
        {
            m_ShouldActivateNextUpdate = false;
            if (!m_AllowInput) return;
            m_AllowInput = false;
            if (m_WasCanceled && m_RestoreOriginalTextOnEscape) SetText(m_OriginalText, true);
            m_WasCanceled = false;
            if (m_ResetOnDeActivation) m_Anchor = m_Focus = 0;
            UpdateLabel();
            if (disablePlaceholder && m_Placeholder != null) m_Placeholder.enabled = false;
            Fire(m_OnEndEdit, m_Text);
        }

        public void MoveTextStart(bool shift) { m_Focus = 0; if (!shift) m_Anchor = 0; }
        public void MoveTextEnd(bool shift) { m_Focus = m_Text.Length; if (!shift) m_Anchor = m_Focus; }

        /// <summary>
        /// Only a pending activation is finished here. TMP's LateUpdate also handles on-screen
        /// keyboard input, which this stub does not have.
        /// </summary>
        protected virtual void LateUpdate()
        {
            if (!m_ShouldActivateNextUpdate) return;
            m_ShouldActivateNextUpdate = false;
            if (!m_AllowInput && IsActive() && IsInteractable()) ActivateInputFieldInternal();
        }

        /// <summary>
        /// Unlike TMP's OnEnable, this creates no caret or selection-highlight object, so nothing
        /// is drawn for them. The caret and the selection exist only as the indices m_Anchor and
        /// m_Focus.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            SetRichTextMode();
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            Fire(m_OnSelect, m_Text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            Fire(m_OnDeselect, m_Text);
        }

        // ------------------------------------------------------------ pointer
        bool MayDrag(PointerEventData eventData) =>
            IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left && m_TextComponent != null;

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!MayDrag(eventData)) return;
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            bool hadFocusBefore = m_AllowInput;
            base.OnPointerDown(eventData);
            if (hadFocusBefore || !m_OnFocusSelectAll)
            {
                int index = CaretFromScreen(eventData.position, eventData.pressEventCamera);
                bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                m_Focus = index;
                if (!shift) m_Anchor = index;
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        /// <summary>
        /// These are empty in this stub, and so is OnEndDrag. In TMP, OnBeginDrag and OnEndDrag
        /// turn drag tracking on and off, so a drag past the edge of the text keeps extending the
        /// selection. Here only OnDrag moves the focus end, and it does so only while drag events
        /// arrive.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (MayDrag(eventData) && m_AllowInput) m_Focus = CaretFromScreen(eventData.position, eventData.pressEventCamera);
        }

        public virtual void OnEndDrag(PointerEventData eventData) { }

        int CaretFromScreen(Vector2 screen, Camera camera)
        {
            int glyph = TMP_TextUtilities.GetCursorIndexFromPosition(m_TextComponent, screen, camera);
            var info = m_TextComponent.textInfo;
            int index = glyph < info.characterCount ? info.characterInfo[glyph].index : m_Text.Length;
            return Clamp(index);
        }

        // ------------------------------------------------------------ keyboard
        public virtual void OnUpdateSelected(BaseEventData eventData)
        {
            if (!m_AllowInput) return;
            bool ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)
                     || Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand);
            bool alt = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
            bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

            string typed = Input.inputString;
            if (!string.IsNullOrEmpty(typed) && (!ctrl || alt))
                foreach (char c in typed)
                    if (!char.IsControl(c)) Append(c);

            if (ctrl && Input.GetKeyDown(KeyCode.A)) { m_Anchor = 0; m_Focus = m_Text.Length; }
            if (Input.GetKeyDown(KeyCode.Backspace)) Backspace();
            if (Input.GetKeyDown(KeyCode.Delete)) ForwardDelete();
            if (Input.GetKeyDown(KeyCode.LeftArrow)) MoveCaret(-1, shift);
            if (Input.GetKeyDown(KeyCode.RightArrow)) MoveCaret(+1, shift);
            if (Input.GetKeyDown(KeyCode.Home)) MoveTextStart(shift);
            if (Input.GetKeyDown(KeyCode.End)) MoveTextEnd(shift);

            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                if (m_LineType == LineType.MultiLineNewline) Append('\n');
                else
                {
                    Fire(m_OnSubmit, m_Text);
                    DeactivateInputField();
                    return;
                }
            }
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                m_WasCanceled = true;
                DeactivateInputField();
            }
        }

        void MoveCaret(int step, bool shift)
        {
            if (!shift && HasSelection)
            {
                m_Anchor = m_Focus = step < 0 ? Mathf.Min(m_Anchor, m_Focus) : Mathf.Max(m_Anchor, m_Focus);
                return;
            }
            m_Focus = Clamp(m_Focus + step);
            if (!shift) m_Anchor = m_Focus;
        }

        string WithoutSelection(out int caret)
        {
            int start = Mathf.Min(m_Anchor, m_Focus), end = Mathf.Max(m_Anchor, m_Focus);
            caret = start;
            return m_Text.Remove(start, end - start);
        }

        void Backspace()
        {
            if (m_ReadOnly) return;
            if (HasSelection) { ApplyEdit(WithoutSelection(out int caret), caret); return; }
            if (m_Focus > 0) ApplyEdit(m_Text.Remove(m_Focus - 1, 1), m_Focus - 1);
        }

        void ForwardDelete()
        {
            if (m_ReadOnly) return;
            if (HasSelection) { ApplyEdit(WithoutSelection(out int caret), caret); return; }
            if (m_Focus < m_Text.Length) ApplyEdit(m_Text.Remove(m_Focus, 1), m_Focus);
        }

        void Append(char c)
        {
            if (m_ReadOnly) return;
            string rest = WithoutSelection(out int caret);
            if (m_CharacterLimit > 0 && rest.Length >= m_CharacterLimit) return;
            if (c == '\n' && m_LineType != LineType.MultiLineNewline) return;
            c = Validate(rest, caret, c);
            if (c == '\0') return;
            ApplyEdit(rest.Insert(caret, c.ToString()), caret + 1);
        }

        const string EmailSpecials = "!#$%&'*+-/=?^_`{|}~";

        /// <summary>The character to insert at pos in text, or '\0' to refuse it, by the content type.</summary>
        char Validate(string text, int pos, char ch)
        {
            bool digit = ch >= '0' && ch <= '9';
            bool asciiLetter = (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z');
            bool leadingMinus = ch == '-' && pos == 0 && !text.StartsWith("-");
            switch (m_ContentType)
            {
                case ContentType.IntegerNumber:
                    return digit && !(pos == 0 && text.StartsWith("-")) || leadingMinus ? ch : '\0';
                case ContentType.DecimalNumber:
                    if (pos == 0 && text.StartsWith("-") && ch != '-') return '\0';
                    if (digit || leadingMinus) return ch;
                    return (ch == '.' || ch == ',') && text.IndexOfAny(new[] { '.', ',' }) < 0 ? ch : '\0';
                case ContentType.Pin:
                    return digit ? ch : '\0';
                case ContentType.Alphanumeric:
                    return digit || asciiLetter ? ch : '\0';
                case ContentType.Name:
                    char before = pos > 0 ? text[pos - 1] : ' ';
                    char after = pos < text.Length ? text[pos] : '\n';
                    if (char.IsLetter(ch)) return before == ' ' ? char.ToUpperInvariant(ch) : before == '\'' ? ch : char.ToLowerInvariant(ch);
                    if (ch == '\'') return char.IsLetter(before) && !text.Contains("'") ? ch : '\0';
                    if (ch == ' ') return pos > 0 && before != ' ' && before != '\'' && after != ' ' ? ch : '\0';
                    return '\0';
                case ContentType.EmailAddress:
                    if (digit || asciiLetter || EmailSpecials.IndexOf(ch) >= 0) return ch;
                    if (ch == '@') return text.IndexOf('@') < 0 ? ch : '\0';
                    if (ch == '.') return pos > 0 && text[pos - 1] != '.' && (pos >= text.Length || text[pos] != '.') ? ch : '\0';
                    return '\0';
                default:
                    return ch;
            }
        }

        // ------------------------------------------------------------ dump
        internal override string DumpInfo()
        {
            if (!m_AllowInput) return IsInteractable() ? null : "InputField interactable=false";
            var sb = new StringBuilder("InputField focused caret=").Append(m_Focus);
            if (HasSelection) sb.Append(" sel=").Append(Mathf.Min(m_Anchor, m_Focus)).Append("..").Append(Mathf.Max(m_Anchor, m_Focus));
            return sb.ToString();
        }
    }
}
