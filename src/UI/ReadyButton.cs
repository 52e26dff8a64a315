using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// The ready-up button: a label for its mode, a bar filled by the fraction of ready players,
    /// and the start countdown.
    /// </summary>
    public class ReadyButton : MonoBehaviour
    {
        public enum Mode
        {
            Lobby
        }

        [SerializeField]
        private Text labelText;

        [SerializeField]
        private Text countdownText;

        // Scaled along x by the fill, from its left edge.
        [SerializeField]
        private Image fillImage;

        private const float FILL_TIME = 0.25f;

        public void Show(Mode mode)
        {
            labelText.text = LocalisationManager.GetLocalisedString("ready_button_" + mode.ToString().ToLowerInvariant());
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void SetCountdownText(string text)
        {
            countdownText.text = text;
        }

        /// <summary>
        /// Fills the bar to this fraction, growing over a quarter second unless instant.
        /// </summary>
        public void SetNewFill(float fill, bool instant)
        {
            // No players gives 0/0; that and anything below 0 show empty.
            fill = fill > 0f ? System.Math.Min(1f, fill) : 0f;
            Transform bar = fillImage.transform;
            bar.DOKill();
            Vector3 scale = new Vector3(fill, 1f, 1f);
            if (instant)
            {
                bar.localScale = scale;
            }
            else
            {
                bar.DOScale(scale, FILL_TIME);
            }
        }
    }
}
