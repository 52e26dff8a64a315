namespace com.lordelix.TIAD {
    /// <summary>
    /// Base for traps that sit on a clear floor tile and run their own cycle from game start
    /// (hammer, timed pit), instead of waiting to be stepped on like a BaseFloorTrap.
    /// </summary>
    public abstract class ClearFloorTrap : BaseTrap {
    }
}
