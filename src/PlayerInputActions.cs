namespace com.lordelix.TIAD {
    using InControl;

    /// <summary>
    /// One local player's pad actions. Device is the pad the player joined with (null for the
    /// keyboard player).
    /// </summary>
    public class PlayerInputActions : PlayerActionSet {
        public readonly PlayerAction Up;
        public readonly PlayerAction Down;
        public readonly PlayerAction Left;
        public readonly PlayerAction Right;
        public readonly PlayerAction ConfirmAction;
        public readonly PlayerAction NextTrap;
        public readonly PlayerAction ShowCustomise;

        public PlayerInputActions() {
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
        }
    }
}
