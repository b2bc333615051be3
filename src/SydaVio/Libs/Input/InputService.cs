/*
 * Routes keyboard, mouse and gamepad reads through two gates: the layer check that
 * AdaptiveControll answers, and a drop flag that lasts one frame. The constructor publishes itself
 * in the static instance and builds the AdaptiveControll that AdaptiveBindKey and the static
 * helpers reach. The layer stack lives in AdaptiveControll and is read here by reflection. "Was"
 * reads (a key, button or gamepad press this frame) pass both gates, while "is" reads of held
 * state and stick values pass only the layer check, so DropEvent hides new presses but not holds.
 */
using System.Collections.Generic;
using System.Reflection;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SydaVio.Libs.Input
{
    // The game's input: keyboard and mouse from UnityEngine.Input, the gamepad from InControl. A press reaches a
    // reader only through the layer on top of the stack (windows push theirs), and not after DropEvent this frame.
    public class InputService
    {
        /// <summary>
        /// Set by each construction, so a later InputService replaces the earlier one both here and
        /// in adaptiveControll.
        /// </summary>
        public static InputService instance;
        public static AdaptiveControll adaptiveControll;

        // The one layer stack is AdaptiveControll's (the console and the grenade aim push there directly).
        private static readonly FieldInfo layersField = typeof(AdaptiveControll).GetField("inputLayersStack", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// -1 matches no frame, so nothing counts as dropped until DropEvent first runs.
        /// </summary>
        private int droppedFrame = -1;

        public InputService()
        {
            instance = this;
            adaptiveControll = new AdaptiveControll(this);
        }

        public static bool HaveGamepad()
        {
            return InputManager.ActiveDevice != InputDevice.Null;
        }

        internal static bool IsEventDropped()
        {
            // The drop holds for one frame only: after DropEvent in frame 120, reads later in
            // frame 120 see nothing, and in frame 121 this comparison fails again without any
            // reset. Reads made earlier in frame 120 already got the press. With no instance,
            // nothing is dropped.
            return instance != null && instance.droppedFrame == Time.frameCount;
        }

        private Stack<string> Layers
        {
            // Reads AdaptiveControll's private stack by reflection, so PushFrame, PopFrame,
            // RemoveFrame and these reads all share one stack. The field name must match the one
            // declared in AdaptiveControll.
            get { return (Stack<string>)layersField.GetValue(adaptiveControll); }
        }

        public string currentLayer
        {
            // Stack.Peek throws InvalidOperationException when the stack is empty.
            get { return Layers.Peek(); }
        }

        public void PushFrame(string name)
        {
            adaptiveControll.PushFrame(name);
        }

        public void RemoveFrame(string name)
        {
            adaptiveControll.RemoveFrame(name);
        }

        public void PopFrame()
        {
            adaptiveControll.PopFrame();
        }

        public bool ContainsFrame(string name)
        {
            return Layers.Contains(name);
        }

        public bool CheckLayer(string layer = null)
        {
            return adaptiveControll.CheckLayer(layer);
        }

        // The press of this frame has been handled: no other reader sees it.
        public void DropEvent()
        {
            // Needs no undo: the mark expires once Time.frameCount moves on.
            droppedFrame = Time.frameCount;
        }

        public bool IsGamepad()
        {
            return HaveGamepad();
        }

        private bool Reaches(string layer)
        {
            return !IsEventDropped() && CheckLayer(layer);
        }

        public bool GetKeyDown(KeyCode key, string layer = null)
        {
            return Reaches(layer) && UnityEngine.Input.GetKeyDown(key);
        }

        public bool GetMouseButton(int button, string layer = null)
        {
            // A held button passes only the layer check, so a dropped frame does not hide it.
            return CheckLayer(layer) && UnityEngine.Input.GetMouseButton(button);
        }

        // overUI false: a click on a UI element does not count.
        public bool GetMouseButtonDown(int button, string layer = null, bool overUI = true)
        {
            // The EventSystem is queried only when overUI is false and the click has already
            // passed the other tests.
            return Reaches(layer) && UnityEngine.Input.GetMouseButtonDown(button)
                && (overUI || !EventSystem.current.IsPointerOverGameObject());
        }

        private static InputControl Control(InputControlType type)
        {
            // Uses InControl's active device; with no gamepad it is InputDevice.Null, the same
            // device HaveGamepad tests for.
            return InputManager.ActiveDevice.GetControl(type);
        }

        private bool WasPressed(InputControlType type, string layer)
        {
            return Reaches(layer) && Control(type).WasPressed;
        }

        private bool IsPressed(InputControlType type, string layer)
        {
            return CheckLayer(layer) && Control(type).IsPressed;
        }

        public bool WasAnyGamepadButtonPressed()
        {
            // Only the drop gate applies and no layer is checked, so a reader on any layer sees
            // this press.
            return !IsEventDropped() && InputManager.ActiveDevice.AnyButton.WasPressed;
        }

        public bool BottomButtonWasPressed(string layer = null) => WasPressed(InputControlType.Action1, layer);
        public bool BottomButtonIsPressed(string layer = null) => IsPressed(InputControlType.Action1, layer);
        public bool RightButtonWasPressed(string layer = null) => WasPressed(InputControlType.Action2, layer);
        public bool LeftButtonWasPressed(string layer = null) => WasPressed(InputControlType.Action3, layer);
        public bool TopButtonWasPressed(string layer = null) => WasPressed(InputControlType.Action4, layer);
        public bool DPadUpWasPressed(string layer = null) => WasPressed(InputControlType.DPadUp, layer);
        public bool DPadDawnWasPressed(string layer = null) => WasPressed(InputControlType.DPadDown, layer);
        public bool DPadLeftWasPressed(string layer = null) => WasPressed(InputControlType.DPadLeft, layer);
        public bool DPadRightWasPressed(string layer = null) => WasPressed(InputControlType.DPadRight, layer);
        public bool LeftBumperWasPressed(string layer = null) => WasPressed(InputControlType.LeftBumper, layer);
        public bool LeftBumperIsPressed(string layer = null) => IsPressed(InputControlType.LeftBumper, layer);
        public bool RightBumperWasPressed(string layer = null) => WasPressed(InputControlType.RightBumper, layer);
        public bool RightBumperIsPressed(string layer = null) => IsPressed(InputControlType.RightBumper, layer);
        public bool LeftTriggerWasPressed(string layer = null) => WasPressed(InputControlType.LeftTrigger, layer);
        public bool RightTriggerWasPressed(string layer = null) => WasPressed(InputControlType.RightTrigger, layer);
        public bool OptionWasPressed(string layer = null) => WasPressed(InputControlType.Back, layer);
        public bool StartWasPressed(string layer = null) => WasPressed(InputControlType.Start, layer);
        public bool RightStickButtonWasPressed(string layer = null) => WasPressed(InputControlType.RightStickButton, layer);
        public bool LeftStickXWasPressed(string layer = null) => WasPressed(InputControlType.LeftStickX, layer);
        public bool LeftStickXIsPressed(string layer = null) => IsPressed(InputControlType.LeftStickX, layer);
        public bool LeftStickYWasPressed(string layer = null) => WasPressed(InputControlType.LeftStickY, layer);
        public bool LeftStickYIsPressed(string layer = null) => IsPressed(InputControlType.LeftStickY, layer);

        // A stick as a move on the ground: x to the right, z forward.
        private Vector3 Stick(InputControlType x, InputControlType y, string layer)
        {
            // The stick's Y value becomes z and y is always 0, so a full forward push gives (0, 0,
            // 1). Outside the layer the result is zero, but the drop flag is not consulted.
            return CheckLayer(layer) ? new Vector3(Control(x).Value, 0f, Control(y).Value) : Vector3.zero;
        }

        public Vector3 LeftStickValues(string layer = null)
        {
            return Stick(InputControlType.LeftStickX, InputControlType.LeftStickY, layer);
        }

        public Vector3 GetLookValue(string layer = null)
        {
            return Stick(InputControlType.RightStickX, InputControlType.RightStickY, layer);
        }

        public string GetActiveDeviceScheme()
        {
            // These two strings are the icon folder names that GetActiveButtonImage builds its
            // path from.
            return IsGamepad() ? "gamepad" : "default";
        }

        // The icon of a context button ("1".."4") for the device in use.
        public Sprite GetActiveButtonImage(string button)
        {
            // For example, button "2" with a gamepad active loads
            // data/textures/icons/buttons/gamepad/2.png, and with keyboard and mouse it loads
            // data/textures/icons/buttons/default/2.png.
            return GameFacadeSingleton.Instance.textureDatabase.GetSprite("data/textures/icons/buttons/" + GetActiveDeviceScheme() + "/" + button + ".png");
        }
    }
}
