// Stand-in for InControl's InputManager (InControl): the active controller and the keyboard. No controller is active
// (InputDevice.Null) until the one pad is used: SetControl, not InControl's API, is how the host or a test drives it.
// The device last used is the active one: a key or mouse button pressed, or the pointer moved, after the pad's last use
// leaves no controller active again.
using System;
using UnityEngine;

namespace InControl
{
    public static class InputManager
    {
        private static InputDevice active = InputDevice.Null;

        public static event Action<InputDevice> OnActiveDeviceChanged;

        public static readonly InputDevice Pad = new InputDevice();

        // Where the pointer was when the pad was last used.
        private static Vector3 padMousePosition;

        // A control of the pad goes down (1, or a stick's -1..1) or up (0); a used control makes the pad the active
        // device, as InControl does.
        public static void SetControl(InputControlType type, float value)
        {
            Pad.Set(type, value);
            if (value == 0f) return;
            padMousePosition = Input.mousePosition;
            if (active != Pad) ActiveDevice = Pad;
        }

        public static InputDevice ActiveDevice
        {
            get
            {
                if (active != InputDevice.Null && (Input.anyKeyDown || Input.mousePosition != padMousePosition)) ActiveDevice = InputDevice.Null;
                return active;
            }
            set
            {
                active = value ?? InputDevice.Null;
                OnActiveDeviceChanged?.Invoke(active);
            }
        }

        // Keyboard keys only (the KeyCodes below the mouse buttons), as InControl's key detection reads them.
        public static bool AnyKeyIsPressed
        {
            get
            {
                foreach (KeyCode k in Enum.GetValues(typeof(KeyCode)))
                {
                    if (k < KeyCode.Mouse0 && Input.GetKey(k)) return true;
                }
                return false;
            }
        }
    }
}
