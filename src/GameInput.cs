namespace com.lordelix.TIAD {
    using System;
    using InControl;
    using UnityEngine;

    /// <summary>
    /// Maps the game's button actions to the configured keys and to each local player's pad
    /// actions, and tracks whether a pad or the keyboard was used last.
    /// </summary>
    public static class GameInput {
        public enum ButtonAction {
            NextTrap,
            Ready,
            ShowCharacterCustomise
        }

        /// <summary>
        /// Off while something else (e.g. a text entry) owns the input.
        /// </summary>
        public static bool ControlsActive { get; set; } = true;

        // The device that was active when the keyboard was last used; it doesn't count as the pad
        // in use until it is pressed again or another device takes over.
        static InputDevice keyboardOver;
        static bool reportedUsingPad;
        static Action<bool> inputDeviceChanged;

        public static bool UsingPad {
            get {
                var active = InputManager.ActiveDevice;
                return active != InputDevice.Null && active != keyboardOver;
            }
        }

        /// <summary>
        /// Raised with true when input switches to a pad (another device becomes active, or the
        /// pad is pressed after a key), false when a key is pressed while a pad is in use.
        /// </summary>
        public static event Action<bool> OnInputDeviceChanged {
            add {
                // InControl is listened to while anyone listens here; hooking again on each
                // subscriber keeps exactly one hook even after InControl drops its listeners.
                InputManager.OnActiveDeviceChanged -= ActiveDeviceChanged;
                InputManager.OnActiveDeviceChanged += ActiveDeviceChanged;
                InputManager.OnUpdate -= InputUpdated;
                InputManager.OnUpdate += InputUpdated;
                reportedUsingPad = UsingPad;
                inputDeviceChanged += value;
            }
            remove { inputDeviceChanged -= value; }
        }

        static void ActiveDeviceChanged(InputDevice device) {
            keyboardOver = null;
            ReportChange();
        }

        static void InputUpdated(ulong tick, float deltaTime) {
            if (keyboardOver != null && keyboardOver.AnyButtonWasPressed) {
                keyboardOver = null;
                ReportChange();
            }
        }

        static void ReportChange() {
            var usingPad = UsingPad;
            if (usingPad != reportedUsingPad) {
                reportedUsingPad = usingPad;
                if (inputDeviceChanged != null) {
                    inputDeviceChanged(usingPad);
                }
            }
        }

        /// <summary>
        /// KeyCode.None where the settings have no key for the action.
        /// </summary>
        public static KeyCode GetKeyCodeForAction(ButtonAction action) {
            switch (action) {
                case ButtonAction.NextTrap:
                    return Config.User.Keys.ForwardKey;
                case ButtonAction.Ready:
                    return Config.User.Keys.ReadyUp;
                case ButtonAction.ShowCharacterCustomise:
                    return Config.User.Keys.ShowCustomise;
                default:
                    return KeyCode.None;
            }
        }

        public static KeyCode GetAltKeyCodeForAction(ButtonAction action) {
            switch (action) {
                case ButtonAction.NextTrap:
                    return Config.User.Keys.ForwardKeyAlt;
                default:
                    return KeyCode.None;
            }
        }

        public static bool GetButtonActionDown(ButtonAction action) {
            var key = GetKeyCodeForAction(action);
            var alt = GetAltKeyCodeForAction(action);
            var down = (key != KeyCode.None && Input.GetKeyDown(key)) || (alt != KeyCode.None && Input.GetKeyDown(alt));
            if (down) {
                keyboardOver = InputManager.ActiveDevice;
                ReportChange();
            }
            return down;
        }

        /// <summary>
        /// The keyboard player's set has no device, so its keys stand in for the pad actions.
        /// </summary>
        public static bool GetInControlActionDown(ButtonAction action, PlayerInputActions actions) {
            if (actions.Device == null) {
                return GetButtonActionDown(action);
            }
            switch (action) {
                case ButtonAction.NextTrap:
                    return actions.NextTrap.WasPressed;
                case ButtonAction.Ready:
                    return actions.ConfirmAction.WasPressed;
                case ButtonAction.ShowCharacterCustomise:
                    return actions.ShowCustomise.WasPressed;
                default:
                    return false;
            }
        }
    }
}
