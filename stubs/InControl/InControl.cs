// Stand-in for InControl: devices pressed by the host, digital controls, action sets.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl {
    public enum InputControlType {
        None, LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight,
        DPadUp, DPadDown, DPadLeft, DPadRight, Action1, Action2, Action3, Action4, Start
    }

    public class OneAxisInputControl {
        private bool state, wasPressed, wasReleased;

        public virtual bool IsPressed => state;
        public virtual bool WasPressed => wasPressed;
        public virtual bool WasReleased => wasReleased;

        // Sets the state; with keep, flags already raised this frame stay (a tap within one frame).
        internal void UpdateState(bool down, bool keep = false) {
            wasPressed = (keep && wasPressed) || (down && !state);
            wasReleased = (keep && wasReleased) || (!down && state);
            state = down;
        }

        internal void EndFrame() => wasPressed = wasReleased = false;
    }

    public class InputControl : OneAxisInputControl { }

    public class TwoAxisInputControl {
        public OneAxisInputControl Up { get; }
        public OneAxisInputControl Down { get; }
        public OneAxisInputControl Left { get; }
        public OneAxisInputControl Right { get; }
        public float StateThreshold { get; set; } = 0.5f;

        public TwoAxisInputControl()
            : this(new OneAxisInputControl(), new OneAxisInputControl(), new OneAxisInputControl(), new OneAxisInputControl()) { }

        internal TwoAxisInputControl(OneAxisInputControl up, OneAxisInputControl down, OneAxisInputControl left, OneAxisInputControl right)
            => (Up, Down, Left, Right) = (up, down, left, right);

        // Copies the source's directions; one counts as pressed when beyond StateThreshold (a pressed
        // direction of these digital controls has the value 1).
        public void Filter(TwoAxisInputControl source, float deltaTime) {
            Copy(Up, source.Up);
            Copy(Down, source.Down);
            Copy(Left, source.Left);
            Copy(Right, source.Right);
        }

        private void Copy(OneAxisInputControl to, OneAxisInputControl from) => to.UpdateState((from.IsPressed ? 1f : 0f) > StateThreshold);
    }

    public class InputDevice {
        // The inert device returned while none is attached.
        public static readonly InputDevice Null = new InputDevice("None");

        private readonly Dictionary<InputControlType, InputControl> controls = new Dictionary<InputControlType, InputControl>();

        public string Name { get; }
        public TwoAxisInputControl LeftStick { get; }

        public InputDevice(string name) {
            Name = name;
            foreach (InputControlType type in Enum.GetValues(typeof(InputControlType)))
                controls[type] = new InputControl();
            LeftStick = new TwoAxisInputControl(GetControl(InputControlType.LeftStickUp), GetControl(InputControlType.LeftStickDown),
                GetControl(InputControlType.LeftStickLeft), GetControl(InputControlType.LeftStickRight));
        }

        public InputControl GetControl(InputControlType type) => controls[type];

        public InputControl Action1 => controls[InputControlType.Action1];
        public InputControl Action2 => controls[InputControlType.Action2];
        public InputControl DPadUp => controls[InputControlType.DPadUp];
        public InputControl DPadDown => controls[InputControlType.DPadDown];
        public InputControl DPadLeft => controls[InputControlType.DPadLeft];
        public InputControl DPadRight => controls[InputControlType.DPadRight];

        // Host side: the press is seen as WasPressed until the end of the next frame.
        public void Press(InputControlType type) => InputManager.Touch(this, type, true);
        public void Release(InputControlType type) => InputManager.Touch(this, type, false);
    }

    public static class InputManager {
        private static readonly List<InputDevice> devices = new List<InputDevice>();
        private static readonly List<OneAxisInputControl> changed = new List<OneAxisInputControl>();
        private static InputDevice activeDevice;

        public static event Action<InputDevice> OnActiveDeviceChanged;
        public static event Action<InputDevice> OnDeviceAttached;
        public static event Action<InputDevice> OnDeviceDetached;

        static InputManager() {
            Engine.FrameUpdate += EndFrame;
            Engine.Resetting += Reset;
        }

        public static InputDevice ActiveDevice => activeDevice ?? InputDevice.Null;
        public static ReadOnlyCollection<InputDevice> Devices => devices.AsReadOnly();

        public static void AttachDevice(InputDevice device) {
            if (devices.Contains(device))
                return;
            devices.Add(device);
            OnDeviceAttached?.Invoke(device);
            MakeActive(device);
        }

        public static void DetachDevice(InputDevice device) {
            if (!devices.Remove(device))
                return;
            OnDeviceDetached?.Invoke(device);
            if (activeDevice == device) {
                activeDevice = devices.Count > 0 ? devices[devices.Count - 1] : null;
                OnActiveDeviceChanged?.Invoke(ActiveDevice);
            }
        }

        // Pressing a control makes its device the active one.
        internal static void Touch(InputDevice device, InputControlType type, bool down) {
            if (device == InputDevice.Null)
                return;
            device.GetControl(type).UpdateState(down, true);
            changed.Add(device.GetControl(type));
            if (down)
                MakeActive(device);
        }

        private static void MakeActive(InputDevice device) {
            if (activeDevice == device)
                return;
            activeDevice = device;
            OnActiveDeviceChanged?.Invoke(device);
        }

        private static void EndFrame() {
            foreach (var control in changed)
                control.EndFrame();
            changed.Clear();
        }

        private static void Reset() {
            devices.Clear();
            changed.Clear();
            activeDevice = null;
            OnActiveDeviceChanged = OnDeviceAttached = OnDeviceDetached = null;
        }
    }

    public abstract class PlayerActionSet {
        // null listens to the active device.
        public InputDevice Device { get; set; }

        protected PlayerAction CreatePlayerAction(string name) => new PlayerAction(name, this);

        internal InputDevice ListenedDevice => Device ?? InputManager.ActiveDevice;
    }

    public class PlayerAction : OneAxisInputControl {
        private readonly List<InputControlType> bindings = new List<InputControlType>();
        private readonly PlayerActionSet owner;

        public string Name { get; }

        internal PlayerAction(string name, PlayerActionSet owner) => (Name, this.owner) = (name, owner);

        public void AddDefaultBinding(InputControlType control) => bindings.Add(control);

        public override bool IsPressed => Any(c => c.IsPressed);
        public override bool WasPressed => Any(c => c.WasPressed);
        public override bool WasReleased => Any(c => c.WasReleased);

        private bool Any(Func<InputControl, bool> test) => bindings.Exists(b => test(owner.ListenedDevice.GetControl(b)));
    }
}
