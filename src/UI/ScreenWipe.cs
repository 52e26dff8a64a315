using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Covers the screen between scenes and states, with a message, and uncovers it again. The
    /// screen starts uncovered.
    /// </summary>
    public class ScreenWipe : MonoBehaviour
    {
        public enum WipeMessageType
        {
            None,
            Game,
            StartingGame,
            LocalMultiplayer,
            RoundEnded,
            LoadingChallengeMode
        }

        [SerializeField]
        private CanvasGroup cover;

        [SerializeField]
        private Text messageText;

        [SerializeField]
        private float wipeTime = 0.5f;

        public static ScreenWipe Instance { get; private set; }

        public bool ScreenIsVisible { get; private set; } = true;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Fades the cover in with the message; the screen counts as hidden once it is fully
        /// covered.
        /// </summary>
        public IEnumerator HideScreen(WipeMessageType message)
        {
            messageText.text = message == WipeMessageType.None
                ? string.Empty
                : LocalisationManager.GetLocalisedString("screen_wipe_" + message.ToString().ToLowerInvariant());
            Debug.Log("[ScreenWipe] hide " + message);

            cover.gameObject.SetActive(true);
            cover.blocksRaycasts = true;
            cover.DOKill();
            cover.DOFade(1f, wipeTime);
            yield return new WaitForSeconds(wipeTime);
            ScreenIsVisible = false;
        }

        /// <summary>
        /// Fades the cover out; the screen counts as visible as soon as the fade ends.
        /// </summary>
        public IEnumerator ShowScreen()
        {
            Debug.Log("[ScreenWipe] show");
            cover.DOKill();
            cover.DOFade(0f, wipeTime);
            yield return new WaitForSeconds(wipeTime);
            cover.blocksRaycasts = false;
            messageText.text = string.Empty;
            ScreenIsVisible = true;
        }
    }
}
