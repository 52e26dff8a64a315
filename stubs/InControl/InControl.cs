// Stand-in for InControl: devices pressed by the host, digital controls, action sets.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

namespace InControl {
    public enum InputControlType {
        LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight,
        DPadUp, DPadDown, DPadLeft, DPadRight, Action1, Action2, Action3, Action4
    }

    public class InputControl {
        private bool state, wasPressed;

        public bool IsPressed => state;
        public bool WasPressed => wasPressed;

        // Sets the state; with keep, a press already seen this frame stays (a tap within one frame).
        internal void UpdateState(bool down, bool keep = false) {
            wasPressed = (keep && wasPressed) || (down && !state);
            state = down;
        }

        internal void EndFrame() => wasPressed = false;
    }

    public class TwoAxisInputControl {
        public InputControl Up { get; }
        public InputControl Down { get; }
        public InputControl Left { get; }
        public InputControl Right { get; }
        public float StateThreshold { get; set; } = 0.5f;

        public TwoAxisInputControl()
            : this(new InputControl(), new InputControl(), new InputControl(), new InputControl()) { }

        internal TwoAxisInputControl(InputControl up, InputControl down, InputControl left, InputControl right)
            => (Up, Down, Left, Right) = (up, down, left, right);

        // Copies the source's directions; one counts as pressed when beyond StateThreshold (a pressed
        // direction of these digital controls has the value 1).
        public void Filter(TwoAxisInputControl source, float deltaTime) {
            Copy(Up, source.Up);
            Copy(Down, source.Down);
            Copy(Left, source.Left);
            Copy(Right, source.Right);
        }

        private void Copy(InputControl to, InputControl from) => to.UpdateState((from.IsPressed ? 1f : 0f) > StateThreshold);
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

        /// <summary>
        /// Stick directions count here as well as buttons, unlike InControl, whose
        /// AnyButtonWasPressed looks only at controls that are buttons.
        /// </summary>
        public bool AnyButtonWasPressed => controls.Values.Any(c => c.WasPressed);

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
        private static readonly List<InputControl> changed = new List<InputControl>();
        private static InputDevice activeDevice;

        // Raised at the end of each frame's input, with the frame number and its time.
        public static event Action<ulong, float> OnUpdate;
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
            OnUpdate?.Invoke((ulong)Engine.frame, Time.deltaTime);
            foreach (var control in changed)
                control.EndFrame();
            changed.Clear();
        }

        private static void Reset() {
            devices.Clear();
            changed.Clear();
            activeDevice = null;
            OnActiveDeviceChanged = OnDeviceAttached = OnDeviceDetached = null;
            OnUpdate = null;
        }
    }

    public abstract class PlayerActionSet {
        // null listens to the active device.
        public InputDevice Device { get; set; }

        /// <summary>
        /// The name argument is ignored in this stub, while InControl keeps it as the action's
        /// Name.
        /// </summary>
        protected PlayerAction CreatePlayerAction(string name) => new PlayerAction(this);

        internal InputDevice ListenedDevice => Device ?? InputManager.ActiveDevice;
    }

    // Bound to controls of the set's device and to keyboard keys.
    public class PlayerAction {
        private readonly List<InputControlType> bindings = new List<InputControlType>();
        private readonly List<KeyCode> keys = new List<KeyCode>();
        private readonly PlayerActionSet owner;

        internal PlayerAction(PlayerActionSet owner) => this.owner = owner;

        public void AddDefaultBinding(InputControlType control) => bindings.Add(control);
        public void AddDefaultBinding(KeyCode key) => keys.Add(key);

        public bool IsPressed => bindings.Exists(b => owner.ListenedDevice.GetControl(b).IsPressed) || keys.Exists(Input.GetKey);
        public bool WasPressed => bindings.Exists(b => owner.ListenedDevice.GetControl(b).WasPressed) || keys.Exists(Input.GetKeyDown);
    }
}
