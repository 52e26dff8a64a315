/*
 * Loads the credits text asset into the text field each time the menu opens and scrolls to the
 * top, since a normalized position of 1 is the top of a vertical ScrollRect.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
    public class CreditsMenu : BaseMenu
    {
        [SerializeField]
        private Text text;

        [SerializeField]
        private TextAsset creditsFile;

        [SerializeField]
        private ScrollRect scrollRect;

        protected override void OnOpened()
        {
            base.OnOpened();

            text.text = creditsFile.text;
            scrollRect.verticalNormalizedPosition = 1;
        }
    }
}
