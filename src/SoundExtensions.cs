using UnityEngine;

namespace com.lordelix.TIAD.sound
{
    /// <summary>
    /// Stand-in for 2D sound playback: nothing is heard, the clip played is written to the log.
    /// </summary>
    public static class SoundExtensions
    {
        public static void PlayOneShotClip2D(this AudioClip clip, float volume)
        {
            Debug.Log("Sound: " + clip.name + " at volume " + volume);
        }
    }
}
