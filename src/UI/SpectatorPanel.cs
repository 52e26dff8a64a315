namespace com.lordelix.TIAD
{
    /// <summary>
    /// The "spectating" banner of a dead player. The replay blocks it for its whole length.
    /// </summary>
    public static class SpectatorPanel
    {
        public static bool IsShowing { get; private set; }

        public static bool TempDisabled { get; private set; }

        public static void Hide()
        {
            IsShowing = false;
        }

        public static void SetTempDisable(bool disable)
        {
            TempDisabled = disable;
            if (disable)
            {
                IsShowing = false;
            }
        }
    }
}
