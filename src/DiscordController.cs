using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Stand-in for the chat client's rich presence: keeps the level name shown and writes it to
    /// the log.
    /// </summary>
    public class DiscordController
    {
        public static DiscordController Instance { get; } = new DiscordController();

        public string LevelName { get; private set; }

        public void SetLevelName(string levelName)
        {
            LevelName = levelName;
            Debug.Log("Presence: playing " + levelName);
        }
    }
}
