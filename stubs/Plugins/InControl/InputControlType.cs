// Stand-in for InControl's InputControlType (InControl): the names of a controller's buttons and axes.
namespace InControl
{
    public enum InputControlType
    {
        None,
        LeftStickX, LeftStickY, RightStickX, RightStickY, RightStickButton,
        DPadUp, DPadDown, DPadLeft, DPadRight,
        Action1, Action2, Action3, Action4,
        LeftBumper, RightBumper, LeftTrigger, RightTrigger,
        Back, Start
    }
}
