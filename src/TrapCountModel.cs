using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Counts the wall traps standing in the level.
    /// </summary>
    public static class TrapCountModel
    {
        private static int wallTrapCount;

        public static void RegisterWallTrap()
        {
            wallTrapCount++;
            Debug.Log("Wall traps: " + wallTrapCount);
        }

        public static void DeregisterWallTrap()
        {
            wallTrapCount--;
            Debug.Log("Wall traps: " + wallTrapCount);
        }
    }
}
