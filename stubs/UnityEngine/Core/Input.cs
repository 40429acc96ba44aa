// Stand-in for the Unity engine: Input (fed by UnityStandIn.InputDevice, edges per frame), KeyCode, Time, Cursor and CursorMode.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Key and mouse state comes from Press and Release calls, which BeginFrame turns into this
    /// frame's down and up edges.
    /// </summary>
    public static class Input
    {
        // Keys by KeyCode value; mouse buttons as MouseBase + button.
        internal const int MouseBase = 1000;
        internal static readonly HashSet<int> held = new HashSet<int>();
        internal static HashSet<int> pendingDown = new HashSet<int>();
        internal static HashSet<int> pendingUp = new HashSet<int>();
        internal static HashSet<int> down = new HashSet<int>();
        internal static HashSet<int> up = new HashSet<int>();
        internal static float pendingScroll;
        internal static float scroll;
        internal static Vector3 mouse = new Vector3(0f, 0f, 0f);

        public static Vector3 mousePosition
        {
            get { return mouse; }
        }

        public static bool GetKey(KeyCode key)
        {
            return IsHeld((int)key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return down.Contains((int)key);
        }

        public static bool GetMouseButton(int button)
        {
            return IsHeld(MouseBase + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return down.Contains(MouseBase + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return up.Contains(MouseBase + button);
        }

        /// <summary>
        /// Only "Mouse ScrollWheel" is known here and any other name gives 0, whereas Unity throws
        /// an ArgumentException for an axis not set up in the Input Manager.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            return axisName == "Mouse ScrollWheel" ? scroll : 0f;
        }

        private static bool IsHeld(int code)
        {
            return held.Contains(code) || down.Contains(code);
        }

        internal static void Press(int code)
        {
            if (held.Add(code))
            {
                pendingDown.Add(code);
            }
        }

        internal static void Release(int code)
        {
            if (held.Remove(code))
            {
                pendingUp.Add(code);
            }
        }

        // At the start of a frame: what was pressed or released since the last frame becomes this frame's edges.
        internal static void BeginFrame()
        {
            down = pendingDown;
            up = pendingUp;
            pendingDown = new HashSet<int>();
            pendingUp = new HashSet<int>();
            scroll = pendingScroll;
            pendingScroll = 0f;
        }

        internal static void Reset()
        {
            held.Clear();
            pendingDown.Clear();
            pendingUp.Clear();
            down.Clear();
            up.Clear();
            pendingScroll = 0f;
            scroll = 0f;
            mouse = new Vector3(0f, 0f, 0f);
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        Delete = 127,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        RightCommand = 309,
        LeftCommand = 310
    }

    public static class Time
    {
        internal static float timeField;
        internal static float deltaTimeField;

        public static float time
        {
            get { return timeField; }
        }

        public static float deltaTime
        {
            get { return deltaTimeField; }
        }
    }

    public enum CursorMode
    {
        Auto = 0
    }

    public static class Cursor
    {
        internal static Texture2D texture;
        internal static Vector2 hotspot;

        /// <summary>
        /// cursorMode is ignored and the texture and hotspot are only stored, while Unity changes
        /// the displayed cursor.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Cursor.texture = texture;
            Cursor.hotspot = hotspot;
        }
    }
}
