// Stand-in for InControl's InputDevice (InControl): a game controller. Until a pad's control is used the active device
// is InputDevice.Null, whose controls never read pressed. The one pad (InputManager.Pad) is driven by the host or a test:
// a control set down reads pressed, and WasPressed until the frame ends; AnyButton stands for all of its buttons.
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    public class InputDevice
    {
        public static readonly InputDevice Null = new InputDevice();

        private readonly Dictionary<InputControlType, InputControl> controls = new Dictionary<InputControlType, InputControl>();

        public InputControl AnyButton { get; } = new InputControl();

        public InputDevice()
        {
            Engine.frameEnded += () =>
            {
                AnyButton.WasPressed = false;
                foreach (InputControl c in controls.Values) c.WasPressed = false;
            };
        }

        public InputControl GetControl(InputControlType type)
        {
            InputControl control;
            if (!controls.TryGetValue(type, out control))
            {
                controls[type] = control = new InputControl();
            }
            return control;
        }

        // A button: 1 down, 0 up; a stick axis: -1..1.
        internal void Set(InputControlType type, float value)
        {
            InputControl control = GetControl(type);
            bool isPressed = value != 0f;
            control.WasPressed |= isPressed && !control.IsPressed;
            control.IsPressed = isPressed;
            control.Value = value;
            AnyButton.WasPressed |= control.WasPressed;
            AnyButton.IsPressed = false;
            foreach (InputControl c in controls.Values) AnyButton.IsPressed |= c.IsPressed;
        }
    }
}
