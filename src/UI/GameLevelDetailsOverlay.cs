// Stand-in for the level details overlay: nothing is drawn; it keeps the details shown and writes
// them to the log.
using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Shows the loaded level's name and author at the start of a round. Clients that join late
    /// get the details with every network update (late), so only a change is shown again.
    /// </summary>
    public static class GameLevelDetailsOverlay
    {
        public static string LevelName { get; private set; }

        public static string LevelAuthor { get; private set; }

        public static void ShowLevelDetails(string levelName, string levelAuthor, bool late = false)
        {
            if (late && levelName == LevelName && levelAuthor == LevelAuthor)
            {
                return;
            }

            LevelName = levelName;
            LevelAuthor = levelAuthor;
            string author = string.IsNullOrEmpty(levelAuthor) ? string.Empty : " - " + levelAuthor;
            Debug.Log("[Level] " + levelName + author);
        }
    }
}
