using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Stand-in for the music player: keeps the pitch, and writes each theme and pitch change to
    /// the log.
    /// </summary>
    public class MusicController
    {
        public enum MusicThemes
        {
            None,
            Game,
            Replay,
            EndGame
        }

        public static MusicController Instance { get; } = new MusicController();

        public float Pitch { get; private set; } = 1f;

        /// <summary>
        /// A new theme plays at normal pitch, from time seconds in; -1 carries on from where the
        /// theme was.
        /// </summary>
        public static void PlayTheme(MusicThemes theme, float time = -1f)
        {
            Instance.Pitch = 1f;
            Debug.Log("Music: " + theme + (time >= 0f ? " from " + time + " s" : string.Empty));
        }

        public void IncreasePitch(float amount)
        {
            Pitch += amount;
            Debug.Log("Music pitch: " + Pitch);
        }
    }
}
