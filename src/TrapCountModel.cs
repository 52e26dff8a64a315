using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Counts the wall traps standing in the level.
    /// </summary>
    public static class TrapCountModel
    {
        public static int WallTrapCount { get; private set; }

        public static void RegisterWallTrap()
        {
            WallTrapCount++;
            Debug.Log("Wall traps: " + WallTrapCount);
        }

        public static void DeregisterWallTrap()
        {
            WallTrapCount--;
            Debug.Log("Wall traps: " + WallTrapCount);
        }
    }
}
