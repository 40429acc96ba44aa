// Stand-in for the Unity engine: Color, Color32 and ColorUtility (only the members DrainPlan calls).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            a = 1f;
        }

        public static Color black
        {
            get { return new Color(0f, 0f, 0f, 1f); }
        }

        public static Color white
        {
            get { return new Color(1f, 1f, 1f, 1f); }
        }

        public static Color red
        {
            get { return new Color(1f, 0f, 0f, 1f); }
        }

        public static Color green
        {
            get { return new Color(0f, 1f, 0f, 1f); }
        }

        // Unity's yellow is not pure yellow.
        public static Color yellow
        {
            get { return new Color(1f, 0.921568632f, 0.0156862754f, 1f); }
        }

        internal static Color clear
        {
            get { return new Color(0f, 0f, 0f, 0f); }
        }

        public static Color operator *(Color a, float b)
        {
            return new Color(a.r * b, a.g * b, a.b * b, a.a * b);
        }

        // Unity compares colours as four-component vectors: approximately.
        public static bool operator ==(Color lhs, Color rhs)
        {
            float dr = lhs.r - rhs.r;
            float dg = lhs.g - rhs.g;
            float db = lhs.b - rhs.b;
            float da = lhs.a - rhs.a;
            return dr * dr + dg * dg + db * db + da * da < 9.99999944E-11f;
        }

        public static bool operator !=(Color lhs, Color rhs)
        {
            return !(lhs == rhs);
        }

        public override bool Equals(object other)
        {
            if (!(other is Color))
            {
                return false;
            }
            Color c = (Color)other;
            return r.Equals(c.r) && g.Equals(c.g) && b.Equals(c.b) && a.Equals(c.a);
        }

        public override int GetHashCode()
        {
            return r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
        }
    }

    // Colour as four bytes; the conversions with Color are what the UI's vertex helper takes.
    public struct Color32
    {
        // Unity's serialised members; the JSON stand-in reads and writes them by name.
        internal byte r;
        internal byte g;
        internal byte b;
        internal byte a;

        internal Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        private static byte ToByte(float f)
        {
            return (byte)Math.Round(Mathf.Clamp01(f) * 255f);
        }

        public static implicit operator Color32(Color c)
        {
            return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        }

        public static implicit operator Color(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "RGBA({0}, {1}, {2}, {3})", r, g, b, a);
        }
    }

    public static class ColorUtility
    {
        // The colour names Unity's parser accepts (as in rich text), without a leading '#'.
        private static readonly Dictionary<string, uint> namedColours = new Dictionary<string, uint>(StringComparer.OrdinalIgnoreCase)
        {
            { "red", 0xFF0000FF },
            { "cyan", 0x00FFFFFF },
            { "blue", 0x0000FFFF },
            { "darkblue", 0x0000A0FF },
            { "lightblue", 0xADD8E6FF },
            { "purple", 0x800080FF },
            { "yellow", 0xFFFF00FF },
            { "lime", 0x00FF00FF },
            { "fuchsia", 0xFF00FFFF },
            { "white", 0xFFFFFFFF },
            { "silver", 0xC0C0C0FF },
            { "grey", 0x808080FF },
            { "black", 0x000000FF },
            { "orange", 0xFFA500FF },
            { "brown", 0xA52A2AFF },
            { "maroon", 0x800000FF },
            { "green", 0x008000FF },
            { "olive", 0x808000FF },
            { "navy", 0x000080FF },
            { "teal", 0x008080FF },
            { "aqua", 0x00FFFFFF },
            { "magenta", 0xFF00FFFF },
        };

        // Accepts #RGB, #RGBA, #RRGGBB, #RRGGBBAA and the named colours; on failure the colour is (0, 0, 0, 0).
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = Color.clear;
            if (string.IsNullOrEmpty(htmlString))
            {
                return false;
            }
            uint rgba;
            if (htmlString[0] != '#')
            {
                if (!namedColours.TryGetValue(htmlString, out rgba))
                {
                    return false;
                }
                color = FromRgba(rgba);
                return true;
            }
            string hex = htmlString.Substring(1);
            foreach (char c in hex)
            {
                if (!Uri.IsHexDigit(c))
                {
                    return false;
                }
            }
            if (hex.Length == 3 || hex.Length == 4)
            {
                string expanded = "";
                foreach (char c in hex)
                {
                    expanded += new string(c, 2);
                }
                hex = expanded;
            }
            if (hex.Length == 6)
            {
                hex += "FF";
            }
            if (hex.Length != 8)
            {
                return false;
            }
            rgba = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            color = FromRgba(rgba);
            return true;
        }

        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return string.Format(CultureInfo.InvariantCulture, "{0:X2}{1:X2}{2:X2}", c.r, c.g, c.b);
        }

        private static Color FromRgba(uint rgba)
        {
            return new Color32((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);
        }
    }
}
