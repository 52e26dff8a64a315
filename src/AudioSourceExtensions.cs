using UnityEngine;

namespace com.lordelix.TIAD
{
    public static class AudioSourceExtensions
    {
        public static void PlayWithPitch(this AudioSource source, float pitch)
        {
            source.pitch = pitch;
            source.Play();
        }
    }
}
