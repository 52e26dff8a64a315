/*
 * Keeps one static set of enabled development switches for the whole program. SetCheatEnabled adds
 * or removes a switch, and IsCheatEnabled tests whether it is in the set.
 */
using System.Collections.Generic;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Development switches, all off until something turns them on.
    /// </summary>
    public static class Cheats
    {
        public enum Type
        {
            DisableTimers,
            UnlockAllLevels
        }

        private static readonly HashSet<Type> enabledCheats = new HashSet<Type>();

        public static bool IsCheatEnabled(Type cheat)
        {
            return enabledCheats.Contains(cheat);
        }

        /// <summary>
        /// Enabling a switch twice or disabling one that is off leaves the set unchanged.
        /// </summary>
        public static void SetCheatEnabled(Type cheat, bool enabled)
        {
            if (enabled)
            {
                enabledCheats.Add(cheat);
            }
            else
            {
                enabledCheats.Remove(cheat);
            }
        }
    }
}
