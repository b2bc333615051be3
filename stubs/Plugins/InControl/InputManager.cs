// Stand-in for InControl's InputManager (InControl): the active controller and the keyboard. No controller is active
// (InputDevice.Null) until the one pad is used: SetControl, not InControl's API, is how the host or a test drives it.
using System;
using UnityEngine;

namespace InControl
{
    public static class InputManager
    {
        private static InputDevice active = InputDevice.Null;

        public static event Action<InputDevice> OnActiveDeviceChanged;

        public static readonly InputDevice Pad = new InputDevice();

        // A control of the pad goes down or up; a pressed control makes the pad the active device, as InControl does.
        public static void SetControl(InputControlType type, bool isPressed)
        {
            Pad.Set(type, isPressed);
            if (isPressed && active != Pad) ActiveDevice = Pad;
        }

        public static InputDevice ActiveDevice
        {
            get { return active; }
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
