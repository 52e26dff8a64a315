using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Clock shared by all clients: the master's state timer, advanced locally between syncs.
    /// Timed traps run their cycles on it.
    /// </summary>
    public static class SyncTime
    {
        public static float CurrentTime { get; private set; }

        /// <summary>
        /// While set, the local clock stops taking the master's time.
        /// </summary>
        public static bool IgnoreSyncing { get; set; }

        public static void UpdateLocalTimer()
        {
            CurrentTime += Time.deltaTime;
        }

        public static void SetServerTime(float time)
        {
            if (!IgnoreSyncing)
            {
                CurrentTime = time;
            }
        }
    }
}
