using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// One tutorial tooltip, cloned from a template by TutorialSystem, which times it out and
    /// counts the view. With an anchor (the marker's transform) it follows the marker.
    /// </summary>
    public class TutorialPanel : MonoBehaviour
    {
        [SerializeField]
        private Text titleText;

        [SerializeField]
        private Text bodyText;

        [SerializeField]
        private Image image;

        private Transform anchor;

        public UI.TutorialSystem.TutorialEnum ShowingTutorialType { get; private set; }

        public void Show(UI.TutorialSystem.TutorialConfig config, Transform anchor)
        {
            ShowingTutorialType = config.Type;
            this.anchor = anchor;

            titleText.text = config.Title;
            // Challenge mode has its own text where one is given.
            bool challenge = GameController.Instance != null && GameController.Instance.IsChallengeMode;
            bodyText.text = challenge && !string.IsNullOrEmpty(config.ChallengeModeTextString) ? config.ChallengeModeTextString : config.TextString;
            image.sprite = config.ImageSprite;
            image.gameObject.SetActive(config.ImageSprite != null);

            FollowAnchor();
            gameObject.SetActive(true);
            Debug.Log("[Tutorial] " + config.Type + ": " + bodyText.text);
        }

        // Each panel is a clone made for one showing, so hiding removes it.
        public void Hide()
        {
            Destroy(gameObject);
        }

        private void Update()
        {
            FollowAnchor();
        }

        private void FollowAnchor()
        {
            if (anchor != null)
            {
                transform.position = anchor.position;
            }
        }
    }
}
