/*
 * Shows a message in the fading dialog, with an icon picked by message type, and hides the dialog
 * when the close button is clicked.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Simple text dialog. 
    /// </summary>
    public class BasicTextDialog : BaseDialog
    {
        public enum Type
        {
            Info,
            Error
        }

        [SerializeField]
        private Text dialogText;

        [SerializeField]
        private Button closeButton;

        [SerializeField]
        private Image iconImage;

        [SerializeField]
        private Sprite[] typeSprites;

        protected override void Start()
        {
            base.Start();
            closeButton.onClick.AddListener(Close);
        }

        public void SetMessage(Type type, string message)
        {
            dialogText.text = message;
            // The enum value indexes the sprite array, so typeSprites needs the Info sprite at 0
            // and the Error sprite at 1.
            iconImage.sprite = typeSprites[(int)type];
        }

        void Close()
        {
            Hide();
        }
    }
}
