// Stand-in for InControl's InputDevice (InControl): a game controller. No gamepad is attached here, so the active
// device is InputDevice.Null, whose controls never read pressed.
using System.Collections.Generic;

namespace InControl
{
    public class InputDevice
    {
        public static readonly InputDevice Null = new InputDevice();

        private readonly Dictionary<InputControlType, InputControl> controls = new Dictionary<InputControlType, InputControl>();

        public InputControl AnyButton { get; } = new InputControl();

        public InputControl GetControl(InputControlType type)
        {
            InputControl control;
            if (!controls.TryGetValue(type, out control))
            {
                controls[type] = control = new InputControl();
            }
            return control;
        }
    }
}
