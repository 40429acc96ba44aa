// Stand-in for TextMeshPro: TMP_InputField (only the members DrainPlan calls), with the focus and typing the player drives.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
            internal OnChangeEvent()
            {
            }
        }

        internal class SubmitEvent : UnityEvent<string>
        {
        }

        internal class SelectionEvent : UnityEvent<string>
        {
        }

        internal enum ContentType
        {
            Standard,
            IntegerNumber,
            DecimalNumber,
        }

        // The field that has keyboard focus (at most one).
        internal static TMP_InputField Focused { get; private set; }

        private string m_Text = "";
        private int m_Anchor;
        private int m_Focus;
        private bool activateNext;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        internal SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        internal SubmitEvent onSubmit { get; set; } = new SubmitEvent();

        internal SelectionEvent onSelect { get; set; } = new SelectionEvent();

        internal SelectionEvent onDeselect { get; set; } = new SelectionEvent();

        public TMP_Text textComponent { get; set; }

        public Graphic placeholder { get; set; }

        public RectTransform textViewport { get; set; }

        public bool onFocusSelectAll { get; set; } = true;

        // 0 = no limit.
        internal int characterLimit { get; set; }

        internal ContentType contentType { get; set; } = ContentType.Standard;

        public bool isFocused => Focused == this;

        public string text
        {
            get
            {
                return m_Text;
            }
            set
            {
                SetText(value, true);
            }
        }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        public int caretPosition
        {
            get
            {
                return m_Focus;
            }
            set
            {
                m_Anchor = m_Focus = ClampIndex(value);
            }
        }

        public int selectionAnchorPosition
        {
            get
            {
                return m_Anchor;
            }
            set
            {
                m_Anchor = ClampIndex(value);
            }
        }

        public int selectionFocusPosition
        {
            get
            {
                return m_Focus;
            }
            set
            {
                m_Focus = ClampIndex(value);
            }
        }

        public void Select()
        {
            // With no current EventSystem the field is still activated here, whereas in Unity
            // Select returns at once when there is none, so the field gets no focus.
            EventSystem es = EventSystem.current;
            if (es != null)
                es.SetSelectedGameObject(gameObject);
            ActivateInputField();
        }

        // Gives the field keyboard focus (taking it from any other field) and selects its object, as Unity does: at the end
        // of the frame (LateUpdate), so a key this frame's handlers read does not reach the field focused because of it.
        public void ActivateInputField()
        {
            if (!isFocused && IsInteractable())
                activateNext = true;
        }

        private void LateUpdate()
        {
            if (!activateNext)
                return;
            activateNext = false;
            if (isFocused || !IsInteractable())
                return;
            TMP_InputField old = Focused;
            if (old != null)
                old.DeactivateInputField();
            Focused = this;
            if (onFocusSelectAll)
            {
                m_Anchor = 0;
                m_Focus = m_Text.Length;
            }
            else
            {
                m_Anchor = m_Focus = m_Text.Length;
            }
            EventSystem es = EventSystem.current;
            if (es != null)
                es.SetSelectedGameObject(gameObject);
            onSelect?.Invoke(m_Text);
        }

        // Also drops a focus still to come.
        public void DeactivateInputField(bool clearSelection = false)
        {
            activateNext = false;
            if (!isFocused)
                return;
            Focused = null;
            if (clearSelection)
                m_Anchor = m_Focus;
            onEndEdit?.Invoke(m_Text);
            onDeselect?.Invoke(m_Text);
        }

        // Keyboard input while focused: characters go in at the caret (replacing the selection);
        // '\b' deletes backwards; '\n' or '\r' submits.
        internal void TypeText(string s)
        {
            if (string.IsNullOrEmpty(s))
                return;
            foreach (char c in s)
            {
                if (!isFocused || !IsInteractable())
                    return;
                if (c == '\n' || c == '\r')
                {
                    Submit();
                    return;
                }
                int from = System.Math.Min(m_Anchor, m_Focus);
                int to = System.Math.Max(m_Anchor, m_Focus);
                string t = m_Text;
                if (c == '\b')
                {
                    if (from == to && from > 0)
                        from--;
                    t = t.Remove(from, to - from);
                }
                else
                {
                    if (!Accepts(c, t, from, to))
                        continue;
                    t = t.Remove(from, to - from);
                    if (characterLimit > 0 && t.Length >= characterLimit)
                        continue;
                    t = t.Insert(from, c.ToString());
                    from++;
                }
                m_Anchor = m_Focus = from;
                SetText(t, true);
                m_Anchor = m_Focus = ClampIndex(from);
            }
        }

        // Enter in a focused field: editing ends (onEndEdit) and the text is submitted (onSubmit).
        internal void Submit()
        {
            if (!isFocused)
                return;
            Focused = null;
            onEndEdit?.Invoke(m_Text);
            onSubmit?.Invoke(m_Text);
        }

        private bool Accepts(char c, string t, int from, int to)
        {
            if (contentType == ContentType.Standard)
                return true;
            if (char.IsDigit(c))
                return true;
            string rest = t.Remove(from, to - from);
            if (c == '-')
                return from == 0 && !rest.Contains("-");
            return contentType == ContentType.DecimalNumber && (c == '.' || c == ',') && !rest.Contains(".") && !rest.Contains(",");
        }

        private void SetText(string value, bool notify)
        {
            string v = value ?? "";
            if (characterLimit > 0 && v.Length > characterLimit)
                v = v.Substring(0, characterLimit);
            if (v == m_Text)
                return;
            m_Text = v;
            m_Anchor = ClampIndex(m_Anchor);
            m_Focus = ClampIndex(m_Focus);
            if (textComponent != null)
                textComponent.text = v;
            if (placeholder != null)
                placeholder.enabled = v.Length == 0;
            if (notify)
                onValueChanged?.Invoke(v);
        }

        private int ClampIndex(int i)
        {
            return i < 0 ? 0 : (i > m_Text.Length ? m_Text.Length : i);
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }
    }
}
