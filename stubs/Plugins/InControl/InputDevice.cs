// Stand-in for InControl's InputDevice (InControl): a game controller. No gamepad is attached here, so the active
// device is InputDevice.Null, whose controls never read pressed.
namespace InControl
{
    public class InputDevice
    {
        public static readonly InputDevice Null = new InputDevice();

        public InputControl AnyButton { get; } = new InputControl();
    }
}
