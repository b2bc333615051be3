// Stand-in for Unity's Input (UnityEngine): keys, mouse buttons, pointer and wheel as state that the host or a test sets.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();

        static Input() { Engine.frameEnded += EndFrame; }

        public static Vector3 mousePosition { get; set; }
        // The wheel's movement this frame; it returns to zero when the frame ends.
        public static Vector2 mouseScrollDelta { get; set; }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        // A key or mouse button went down this frame.
        public static bool anyKeyDown { get { return down.Count > 0; } }
        /// <summary>
        /// Button 7 and up read joystick keys here (Mouse0 + 7 is JoystickButton0); Unity throws
        /// for them.
        /// </summary>
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }

        // A press shows in GetKeyDown, a release in GetKeyUp, until the frame ends.
        public static void SetKey(KeyCode key, bool isHeld)
        {
            if (isHeld) { if (held.Add(key)) down.Add(key); }
            else if (held.Remove(key)) up.Add(key);
        }

        public static void SetMouseButton(int button, bool isHeld) { SetKey(KeyCode.Mouse0 + button, isHeld); }

        static void EndFrame()
        {
            down.Clear();
            up.Clear();
            mouseScrollDelta = Vector2.zero;
        }
    }
}
