using System;
using InControl;
using UnityEngine;

namespace SydaVio.Libs.Input
{
    // One control of Profile/controls.ini: a key (a KeyCode name, "Mouse0" for the left button) and a gamepad
    // control (an InControl InputControlType name). An empty name leaves that side unbound.
    public class AdaptiveBindKey
    {
        private readonly KeyCode key;
        private readonly InputControlType control;

        public AdaptiveBindKey() : this("", "")
        {
        }

        public AdaptiveBindKey(string keyboard, string joystick)
        {
            // Names match case-insensitively. An unknown name makes Enum.Parse throw, so one bad
            // entry fails construction.
            key = string.IsNullOrEmpty(keyboard) ? KeyCode.None : (KeyCode)Enum.Parse(typeof(KeyCode), keyboard, true);
            control = string.IsNullOrEmpty(joystick) ? InputControlType.None : (InputControlType)Enum.Parse(typeof(InputControlType), joystick, true);
        }

        private InputControl Pad()
        {
            // The gamepad side is read only while InputService reports a gamepad; otherwise only
            // the key counts.
            return control != InputControlType.None && InputService.HaveGamepad() ? InputManager.ActiveDevice.GetControl(control) : null;
        }

        public bool IsUsed()
        {
            InputControl pad = Pad();
            return UnityEngine.Input.GetKey(key) || (pad != null && pad.IsPressed);
        }

        public bool WasUsed()
        {
            InputControl pad = Pad();
            // While events are dropped no press is reported, but IsUsed still reports a held
            // control.
            return !InputService.IsEventDropped() && (UnityEngine.Input.GetKeyDown(key) || (pad != null && pad.WasPressed));
        }

        // How far the control is pushed, 0..1: a held key gives 1; a stick axis gives its positive or its negative half.
        public float GetMoveValue(bool positive)
        {
            InputControl pad = Pad();
            float value = pad == null ? 0f : positive ? Mathf.Max(pad.Value, 0f) : Mathf.Max(-pad.Value, 0f);
            // A held key gives 1 and overrides the stick, so keyboard and pad never add up.
            return UnityEngine.Input.GetKey(key) ? 1f : value;
        }

        public string GetName()
        {
            // Without a gamepad, or with no pad control bound, this shows the key name ("None"
            // when the key is unbound).
            return InputService.HaveGamepad() && control != InputControlType.None ? control.ToString() : key.ToString();
        }
    }
}
