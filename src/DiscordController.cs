using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Stand-in for the chat client's rich presence: writes the level name shown to the log.
    /// </summary>
    public class DiscordController
    {
        public static DiscordController Instance { get; } = new DiscordController();

        public void SetLevelName(string levelName)
        {
            Debug.Log("Presence: playing " + levelName);
        }
    }
}
