// Stand-in for TextMeshPro: TMP_Text, TextMeshProUGUI, FontStyles, TextWrappingModes, TMP_TextUtilities (only the members DrainPlan calls). Text is measured, not drawn.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [System.Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
    }

    public enum TextWrappingModes
    {
        NoWrap = 0,
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        // TextWrappingModes.Normal in TextMeshPro (the default: wrap at the width of the rectangle).
        internal const TextWrappingModes WrapNormal = (TextWrappingModes)1;

        // Rough metrics of a proportional font: average advance and line height as fractions of the font size.
        internal const float CharWidthFactor = 0.5f;
        internal const float LineHeightFactor = 1.2f;
        internal const float BoldWidthFactor = 1.1f;

        private static readonly Regex Tag = new Regex(@"</?[A-Za-z#/][^<>]*>");

        private string m_Text = "";
        private float m_FontSize = 36f;
        private bool m_AutoSizing;

        public string text
        {
            get
            {
                return m_Text;
            }
            set
            {
                if (m_Text == value)
                    return;
                m_Text = value;
                SetVerticesDirty();
            }
        }

        // With auto-sizing on, the size that fits the rectangle (kept when auto-sizing is turned off).
        public float fontSize
        {
            get
            {
                return m_AutoSizing ? AutoSize() : m_FontSize;
            }
            set
            {
                m_FontSize = value;
                SetVerticesDirty();
            }
        }

        internal float fontSizeMin { get; set; } = 18f;

        internal float fontSizeMax { get; set; } = 72f;

        public bool enableAutoSizing
        {
            get
            {
                return m_AutoSizing;
            }
            set
            {
                if (m_AutoSizing && !value)
                    m_FontSize = AutoSize();
                m_AutoSizing = value;
                SetVerticesDirty();
            }
        }

        public FontStyles fontStyle { get; set; } = FontStyles.Normal;

        public TextWrappingModes textWrappingMode { get; set; } = WrapNormal;

        // Left, top, right, bottom padding inside the rectangle.
        public Vector4 margin { get; set; }

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            // Both arguments are ignored and the mesh is rebuilt even on an inactive object,
            // whereas TextMeshPro skips inactive text unless ignoreActiveState is true.
            Rebuild();
        }

        // Width of the text unwrapped; height of the text wrapped at the current width (when wrapping).
        public Vector2 GetPreferredValues()
        {
            float width = float.PositiveInfinity;
            RectTransform rt = rectTransform;
            if (textWrappingMode != TextWrappingModes.NoWrap && rt != null && rt.rect.width > 0f)
                width = rt.rect.width;
            float size = fontSize;
            return new Vector2(Measure(float.PositiveInfinity, size).x, Measure(width, size).y);
        }

        public Vector2 GetPreferredValues(float width, float height)
        {
            return Measure(width, fontSize);
        }

        // The text without rich-text tags (what is measured).
        internal string visibleText
        {
            get
            {
                string s = m_Text ?? "";
                s = Regex.Replace(s, "<br>", "\n", RegexOptions.IgnoreCase);
                // Every tag-shaped run is removed here, known or not, whereas TextMeshPro strips
                // only the tags it recognises. So "<foo>" adds 5 visible characters there and none
                // here.
                return Tag.Replace(s, "");
            }
        }

        internal float CharWidth(float size)
        {
            return size * CharWidthFactor * ((fontStyle & FontStyles.Bold) != 0 ? BoldWidthFactor : 1f);
        }

        internal float LineHeight(float size)
        {
            return size * LineHeightFactor;
        }

        // Size of the text laid out in a box of the given width (margins included).
        internal Vector2 Measure(float width, float size)
        {
            string s = visibleText;
            if (s.Length == 0)
                return new Vector2(0f, 0f);
            Vector4 m = margin;
            List<int[]> lines = Layout(s, width - m.x - m.z, size);
            int longest = 0;
            foreach (int[] line in lines)
                longest = System.Math.Max(longest, line[1]);
            return new Vector2(longest * CharWidth(size) + m.x + m.z, lines.Count * LineHeight(size) + m.y + m.w);
        }

        // Lines as {start index, length}; breaks at newlines and, when wrapping, at the last space that fits.
        internal List<int[]> Layout(string s, float width, float size)
        {
            var lines = new List<int[]>();
            bool wrap = textWrappingMode != TextWrappingModes.NoWrap && !float.IsInfinity(width);
            int maxChars = wrap ? System.Math.Max(1, (int)System.Math.Floor(width / CharWidth(size) + 0.001f)) : int.MaxValue;
            int start = 0;
            while (true)
            {
                int end = s.IndexOf('\n', start);
                if (end < 0)
                    end = s.Length;
                int pos = start;
                while (end - pos > maxChars)
                {
                    int space = s.LastIndexOf(' ', pos + maxChars, maxChars + 1);
                    int cut = space > pos ? space : pos + maxChars;
                    lines.Add(new[] { pos, cut - pos });
                    pos = space > pos ? space + 1 : cut;
                }
                lines.Add(new[] { pos, end - pos });
                if (end >= s.Length)
                    break;
                start = end + 1;
            }
            return lines;
        }

        private float AutoSize()
        {
            RectTransform rt = rectTransform;
            if (rt == null || rt.rect.width <= 0f || rt.rect.height <= 0f || visibleText.Length == 0)
                return m_FontSize;
            Rect r = rt.rect;
            float lo = fontSizeMin, hi = fontSizeMax;
            if (!Fits(lo, r))
                return lo;
            for (int i = 0; i < 24; i++)
            {
                float mid = (lo + hi) * 0.5f;
                if (Fits(mid, r))
                    lo = mid;
                else
                    hi = mid;
            }
            return lo;
        }

        private bool Fits(float size, Rect r)
        {
            Vector2 wrapped = Measure(r.width, size);
            Vector2 unwrapped = Measure(float.PositiveInfinity, size);
            float w = textWrappingMode == TextWrappingModes.NoWrap ? unwrapped.x : System.Math.Min(wrapped.x, unwrapped.x);
            return w <= r.width + 0.01f && wrapped.y <= r.height + 0.01f;
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // The mesh stays empty, whereas TextMeshPro builds a quad for each visible character.
            vh.Clear();
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public static class TMP_TextUtilities
    {
        // Index of the caret position nearest to a screen point, from the left/top aligned layout of the text.
        public static int GetCursorIndexFromPosition(TMP_Text textComponent, Vector3 position, Camera camera)
        {
            string s = textComponent.text ?? "";
            RectTransform rt = textComponent.rectTransform;
            if (s.Length == 0 || rt == null)
                return 0;
            Vector2 local;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, position, camera, out local);
            Rect r = rt.rect;
            Vector4 m = textComponent.margin;
            float size = textComponent.fontSize;
            List<int[]> lines = textComponent.Layout(s, r.width - m.x - m.z, size);
            int row = (int)System.Math.Floor((r.yMax - m.y - local.y) / textComponent.LineHeight(size));
            row = System.Math.Max(0, System.Math.Min(lines.Count - 1, row));
            int col = (int)System.Math.Round((local.x - r.xMin - m.x) / textComponent.CharWidth(size));
            col = System.Math.Max(0, System.Math.Min(lines[row][1], col));
            return lines[row][0] + col;
        }
    }
}
