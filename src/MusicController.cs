using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Stand-in for the music player: keeps the theme playing and its pitch, and writes each
    /// change to the log.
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

        public MusicThemes CurrentTheme { get; private set; }

        /// <summary>
        /// Position in the theme, in seconds; -1 carries on from where the theme was.
        /// </summary>
        public float ThemeTime { get; private set; }

        public float Pitch { get; private set; } = 1f;

        /// <summary>
        /// A new theme plays at normal pitch.
        /// </summary>
        public static void PlayTheme(MusicThemes theme, float time = -1f)
        {
            Instance.CurrentTheme = theme;
            Instance.ThemeTime = time;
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
