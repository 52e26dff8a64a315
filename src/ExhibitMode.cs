namespace com.lordelix.TIAD
{
    /// <summary>
    /// Kiosk builds for shows: pads only, so no keyboard prompts. Off unless the host turns it on.
    /// </summary>
    public static class ExhibitMode
    {
        public static bool Enabled { get; set; }
    }
}
