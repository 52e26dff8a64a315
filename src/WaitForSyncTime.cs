using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Waits on the synced clock, which repeats in cycles of period seconds (shifted by offset),
    /// until the cycle reaches time. With endOfCycle it instead waits, from at or past time, for
    /// the cycle to start over. Example: period 2, time 1: a trap opens at 0, waits to 1, closes,
    /// then waits with endOfCycle for 2 (the next 0) before opening again.
    /// </summary>
    public class WaitForSyncTime : CustomYieldInstruction
    {
        private readonly float time;
        private readonly float period;
        private readonly float offset;
        private readonly bool endOfCycle;

        public WaitForSyncTime(float time, float period, float offset, bool endOfCycle = false)
        {
            this.time = time;
            this.period = period;
            this.offset = offset;
            this.endOfCycle = endOfCycle;
        }

        public override bool keepWaiting
        {
            get
            {
                // Floored, so a clock still behind the offset counts from the end of a cycle.
                float cycleTime = (SyncTime.CurrentTime + offset) % period;
                if (cycleTime < 0f)
                {
                    cycleTime += period;
                }
                return endOfCycle ? cycleTime >= time : cycleTime < time;
            }
        }
    }
}
