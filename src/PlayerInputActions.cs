/*
 * Builds one local player's InControl action set: seven named actions, then default bindings
 * chosen by the two constructor arguments. Pad bindings (d-pad and left stick for movement, face
 * buttons for confirm, next trap and customise) are added when pads is true. Keyboard bindings
 * from Config.User.Keys are added when no device is given.
 */
namespace com.lordelix.TIAD {
    using InControl;
    using UnityEngine;

    /// <summary>
    /// One player's actions. Device is the pad the player joined with; with no device the set
    /// answers to the configured keys, and, with pads, to the active pad too (the online player).
    /// </summary>
    public class PlayerInputActions : PlayerActionSet {
        public readonly PlayerAction Up;
        public readonly PlayerAction Down;
        public readonly PlayerAction Left;
        public readonly PlayerAction Right;
        public readonly PlayerAction ConfirmAction;
        public readonly PlayerAction NextTrap;
        public readonly PlayerAction ShowCustomise;

        /// <summary>
        /// LocalPlayerInputs passes pads as device != null. A pad player therefore gets pad
        /// bindings only, and the keyboard player, with a null device, gets keys only.
        /// </summary>
        public PlayerInputActions(InputDevice device, bool pads) {
            // This is set before any binding. InControl then reads this set from that device
            // alone, while null leaves it on the active device.
            Device = device;
            Up = CreatePlayerAction("Up");
            Down = CreatePlayerAction("Down");
            Left = CreatePlayerAction("Left");
            Right = CreatePlayerAction("Right");
            ConfirmAction = CreatePlayerAction("Confirm");
            NextTrap = CreatePlayerAction("NextTrap");
            ShowCustomise = CreatePlayerAction("ShowCustomise");

            if (pads) {
                Bind(Up, InputControlType.DPadUp, InputControlType.LeftStickUp);
                Bind(Down, InputControlType.DPadDown, InputControlType.LeftStickDown);
                Bind(Left, InputControlType.DPadLeft, InputControlType.LeftStickLeft);
                Bind(Right, InputControlType.DPadRight, InputControlType.LeftStickRight);
                ConfirmAction.AddDefaultBinding(InputControlType.Action1);
                NextTrap.AddDefaultBinding(InputControlType.Action3);
                ShowCustomise.AddDefaultBinding(InputControlType.Action4);
            }
            if (device == null) {
                var keys = Config.User.Keys;
                Bind(Up, keys.ForwardKey, keys.ForwardKeyAlt);
                Bind(Down, keys.BackwardKey, keys.BackwardKeyAlt);
                Bind(Left, keys.LeftKey, keys.LeftKeyAlt);
                Bind(Right, keys.RightKey, keys.RightKeyAlt);
                // Ready and confirm share a button on the pad, and a key here.
                ConfirmAction.AddDefaultBinding(keys.ReadyUp);
            }
        }

        /// <summary>
        /// Both controls become default bindings, so either one triggers the action. The KeyCode
        /// overload below does the same for a key and its alternate.
        /// </summary>
        static void Bind(PlayerAction action, InputControlType control, InputControlType alt) {
            action.AddDefaultBinding(control);
            action.AddDefaultBinding(alt);
        }

        static void Bind(PlayerAction action, KeyCode key, KeyCode alt) {
            action.AddDefaultBinding(key);
            action.AddDefaultBinding(alt);
        }
    }
}
