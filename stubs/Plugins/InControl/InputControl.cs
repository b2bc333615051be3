// Stand-in for InControl's InputControl (InControl): one button or axis of a device.
namespace InControl
{
    public class InputControl
    {
        public bool WasPressed { get; internal set; }
    }
}
