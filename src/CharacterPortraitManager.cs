using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Pool of the character portraits placed under this object.
    /// </summary>
    public class CharacterPortraitManager : MonoBehaviour
    {
        private CharacterPortrait[] portraits;

        public static CharacterPortraitManager Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
            portraits = GetComponentsInChildren<CharacterPortrait>();
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        // The first portrait not rendering, or null when all are taken.
        public CharacterPortrait GetAvailablePortrait()
        {
            foreach (CharacterPortrait portrait in portraits)
            {
                if (!portrait.IsRendering)
                {
                    return portrait;
                }
            }
            return null;
        }
    }
}
