using System;
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// A modal message with a title, a detail text, an image and one close button.
    /// </summary>
    public class InfoModalWindow : MonoBehaviour
    {
        [SerializeField]
        private Text titleText;

        [SerializeField]
        private Text detailText;

        [SerializeField]
        private Text buttonText;

        [SerializeField]
        private Image image;

        [SerializeField]
        private Button closeButton;

        private Action onClosed;

        private void Awake()
        {
            closeButton.onClick.AddListener(Close);
        }

        /// <summary>
        /// The keys are localised. onClosed runs once, when the window is closed; it may show
        /// the window again.
        /// </summary>
        public void Show(string titleKey, string detailKey, string buttonKey, Sprite sprite, Action onClosed)
        {
            titleText.text = LocalisationManager.GetLocalisedString(titleKey);
            detailText.text = LocalisationManager.GetLocalisedString(detailKey);
            buttonText.text = LocalisationManager.GetLocalisedString(buttonKey);
            image.sprite = sprite;
            this.onClosed = onClosed;
            gameObject.SetActive(true);
        }

        private void Close()
        {
            gameObject.SetActive(false);

            // Cleared before the call, as the callback may open the window with a new one.
            Action closed = onClosed;
            onClosed = null;
            if (closed != null)
            {
                closed();
            }
        }
    }
}
