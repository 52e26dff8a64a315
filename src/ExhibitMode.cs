namespace com.lordelix.TIAD
{
    /// <summary>
    /// Kiosk builds for shows: pads only, so no keyboard prompts. This is not one.
    /// </summary>
    public static class ExhibitMode
    {
        public static bool Enabled { get; }
    }
}
