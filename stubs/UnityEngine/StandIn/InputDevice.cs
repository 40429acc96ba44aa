// Stand-in for the Unity engine: the keyboard and mouse the player and the tests drive (read by UnityEngine.Input).
using UnityEngine;

namespace UnityStandIn
{
    // Changes made between two frames show in the next frame: GetKeyDown/GetMouseButtonDown are true in that frame only.
    public static class InputDevice
    {
        // Mouse position in screen pixels, (0,0) at the bottom-left.
        public static void SetMousePosition(float x, float y)
        {
            Input.mouse = new Vector3(x, y, 0f);
        }

        public static void PressMouseButton(int button)
        {
            Input.Press(Input.MouseBase + button);
        }

        public static void ReleaseMouseButton(int button)
        {
            Input.Release(Input.MouseBase + button);
        }

        public static void PressKey(KeyCode key)
        {
            Input.Press((int)key);
        }

        public static void ReleaseKey(KeyCode key)
        {
            Input.Release((int)key);
        }

        // Scroll wheel for the next frame (Input.GetAxis("Mouse ScrollWheel")); amounts given before a frame add up.
        public static void Scroll(float amount)
        {
            Input.pendingScroll += amount;
        }
    }
}
