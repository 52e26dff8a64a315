using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Stand-in for the analytics service: each event is written to the log.
    /// </summary>
    public static class GameAnalytics
    {
        public static void ReportTrapPlacement(string trapType)
        {
            Debug.Log("Analytics: trap placed " + trapType);
        }

        public static void RoundPlayed(string levelFilePath, int survivedCount)
        {
            Debug.Log("Analytics: round played on " + levelFilePath + ", " + survivedCount + " survived");
        }
    }
}
