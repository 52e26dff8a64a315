namespace com.lordelix.TIAD {
    using InControl;
    using UnityEngine;

    /// <summary>
    /// One player's pad actions. Device is the pad the player joined with; a set with no device
    /// (the keyboard player, or the online player) also answers to the configured keys.
    /// </summary>
    public class PlayerInputActions : PlayerActionSet {
        public readonly PlayerAction Up;
        public readonly PlayerAction Down;
        public readonly PlayerAction Left;
        public readonly PlayerAction Right;
        public readonly PlayerAction ConfirmAction;
        public readonly PlayerAction NextTrap;
        public readonly PlayerAction ShowCustomise;

        public PlayerInputActions(InputDevice device) {
            Device = device;
            Up = CreatePlayerAction("Up");
            Up.AddDefaultBinding(InputControlType.DPadUp);
            Up.AddDefaultBinding(InputControlType.LeftStickUp);
            Down = CreatePlayerAction("Down");
            Down.AddDefaultBinding(InputControlType.DPadDown);
            Down.AddDefaultBinding(InputControlType.LeftStickDown);
            Left = CreatePlayerAction("Left");
            Left.AddDefaultBinding(InputControlType.DPadLeft);
            Left.AddDefaultBinding(InputControlType.LeftStickLeft);
            Right = CreatePlayerAction("Right");
            Right.AddDefaultBinding(InputControlType.DPadRight);
            Right.AddDefaultBinding(InputControlType.LeftStickRight);
            ConfirmAction = CreatePlayerAction("Confirm");
            ConfirmAction.AddDefaultBinding(InputControlType.Action1);
            NextTrap = CreatePlayerAction("NextTrap");
            NextTrap.AddDefaultBinding(InputControlType.Action3);
            ShowCustomise = CreatePlayerAction("ShowCustomise");
            ShowCustomise.AddDefaultBinding(InputControlType.Action4);

            if (device == null) {
                var keys = Config.User.Keys;
                Bind(Up, keys.ForwardKey, keys.ForwardKeyAlt);
                Bind(Down, keys.BackwardKey, keys.BackwardKeyAlt);
                Bind(Left, keys.LeftKey, keys.LeftKeyAlt);
                Bind(Right, keys.RightKey, keys.RightKeyAlt);
            }
        }

        static void Bind(PlayerAction action, KeyCode key, KeyCode alt) {
            action.AddDefaultBinding(key);
            action.AddDefaultBinding(alt);
        }
    }
}
