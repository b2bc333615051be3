// Stand-in for InControl's InputManager (InControl): the active controller (none attached: InputDevice.Null) and the keyboard.
using System;
using UnityEngine;

namespace InControl
{
    public static class InputManager
    {
        private static InputDevice active = InputDevice.Null;

        public static event Action<InputDevice> OnActiveDeviceChanged;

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
