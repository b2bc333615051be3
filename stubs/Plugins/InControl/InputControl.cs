// Stand-in for InControl's InputControl (InControl): one button or axis of a device.
namespace InControl
{
    public class InputControl
    {
        public bool WasPressed { get; internal set; }
        public bool IsPressed { get; internal set; }
        // -1..1 for an axis, 0..1 for a button or trigger.
        public float Value { get; internal set; }
    }
}
