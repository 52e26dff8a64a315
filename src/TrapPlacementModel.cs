using System.Collections.Generic;
using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Keeps the traps whose placement has finished, until they are removed.
    /// </summary>
    public static class TrapPlacementModel
    {
        private static readonly List<BaseTrap> placedTraps = new List<BaseTrap>();

        public static void TrapSuccesfullyIntiailised(BaseTrap trap)
        {
            placedTraps.Add(trap);
            Debug.Log("Trap placed: " + trap.name);
        }

        public static void TrapRemoved(BaseTrap trap)
        {
            if (placedTraps.Remove(trap))
            {
                Debug.Log("Trap removed: " + trap.name);
            }
        }
    }
}
