// Stand-in for the spectator banner: nothing is drawn; it writes its hiding to the log.
namespace com.lordelix.TIAD
{
    /// <summary>
    /// The "spectating" banner of a dead player. Nothing shows it yet; the replay blocks it for its
    /// whole length.
    /// </summary>
    public static class SpectatorPanel
    {
        public static bool TempDisabled { get; private set; }

        public static void Hide()
        {
            UnityEngine.Debug.Log("[SpectatorPanel] hidden");
        }

        public static void SetTempDisable(bool disable)
        {
            TempDisabled = disable;
        }
    }
}
