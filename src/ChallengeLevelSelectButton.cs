/*
 * One button in the challenge level grid. SetLevelData stores the level and the click callback,
 * shows the level's number and name, and colours its three stars from saved progress. SetLocked
 * dims the info, shows the lock panel and shows the number of stars needed. A click passes the
 * level and this button's GameObject to the callback unless the button is locked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
    public class ChallengeLevelSelectButton : MonoBehaviour
    {
        [SerializeField]
        private Text buttonText;

        [SerializeField]
        private Image trophyStar;

        [SerializeField]
        private Image coinStar;

        [SerializeField]
        private Image timeStar;

        [SerializeField]
        private Color completedColour;

        [SerializeField]
        private Color uncompletedColour;

        [SerializeField]
        private CanvasGroup infoCanvasGroup;

        [SerializeField]
        private GameObject lockPanel;

        [SerializeField]
        private Text starCountRequiredText;

        [SerializeField]
        private Text levelNumberText;

        /// <summary>
        /// Set only by SetLocked. Once it is set, clicks are ignored for the life of this button.
        /// </summary>
        private bool isLocked;

        private ChallengeLevelsXML.Level levelData;

        private Action<ChallengeLevelsXML.Level, GameObject> onClickedCallback;

        void Start()
        {
            var button = GetComponent<Button>();
            button.onClick.AddListener(OnButtonClicked);
        }

        private void OnButtonClicked()
        {
            if (isLocked)
            {
                return;
            }

            if (onClickedCallback != null)
            {
                // Passes the GameObject so the menu can refocus this button when it returns from
                // the details view.
                onClickedCallback(levelData, gameObject);
            }
        }

        public void SetLocked(int starCount)
        {
            isLocked = true;
            // An alpha of 0.15 fades the level info behind the lock panel while keeping it
            // visible.
            infoCanvasGroup.alpha = 0.15f;
            lockPanel.SetActive(true);
            starCountRequiredText.text = starCount.ToString();
        }

        public void SetLevelData(Action<ChallengeLevelsXML.Level, GameObject> onClickedCallback, ChallengeLevelsXML.Level levelData, int levelNumber)
        {
            this.onClickedCallback = onClickedCallback;
            this.levelData = levelData;
            levelNumberText.text = levelNumber.ToString();
            buttonText.text = levelData.Name;

            // Progress is looked up by level name, so levels that share a name share their stars.
            var progressData = Config.User.ChallengeLevels.GetLevelCompletionData(levelData.Name);
            if (progressData != null)
            {
                trophyStar.color = progressData.Completed ? completedColour : uncompletedColour;
                coinStar.color = progressData.CoinsChallenge ? completedColour : uncompletedColour;
                timeStar.color = progressData.TimeChallenge ? completedColour : uncompletedColour;
            }
            else
            {
                trophyStar.color = uncompletedColour;
                coinStar.color = uncompletedColour;
                timeStar.color = uncompletedColour;
            }
        }
    }
}
