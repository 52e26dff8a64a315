using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Stand-in for the menu sounds: keeps the last sound asked for and writes it to the log.
    /// </summary>
    public class UISoundsManager
    {
        public enum SoundType
        {
            Confirm,
            UnReady
        }

        public static UISoundsManager Instance { get; } = new UISoundsManager();

        public SoundType LastSound { get; private set; }

        public void PlaySound(SoundType sound)
        {
            LastSound = sound;
            Debug.Log("UI sound: " + sound);
        }
    }
}
