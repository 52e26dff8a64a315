// Stand-in for the waiting overlay: nothing is drawn; it keeps whether it shows and writes each
// change to the log.
using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// The "waiting for the next round" overlay of a player who joined mid-round. While it shows,
    /// the states skip their screen wipes.
    /// </summary>
    public static class WaitingNextRoundOverlay
    {
        public static bool IsShowing { get; private set; }

        public static void SetShowing(bool showing)
        {
            if (showing != IsShowing)
            {
                Debug.Log("[WaitingNextRoundOverlay] " + (showing ? "shown" : "hidden"));
            }
            IsShowing = showing;
        }
    }
}
