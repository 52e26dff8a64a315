/*
 * Fills the details panel for one challenge level and starts a single-player challenge game from
 * it. SetSelectedLevel loads the level's metadata and counts its coin traps. It then shows the
 * author, objectives, preview, saved stars and best time, and rebuilds one trap-info row per
 * distinct challenge trap type. The start button hides the parent menu, wipes the screen and asks
 * the Photon manager to create a one-player room carrying the selected level.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
    public class ChallengeLevelDetails : MonoBehaviour
    {
        [SerializeField]
        private Text levelNameText;

        [SerializeField]
        private Text personalBestText;

        [SerializeField]
        private Image finishedStar;

        [SerializeField]
        private Image coinsStar;

        [SerializeField]
        private Image timeStar;

        [SerializeField]
        private Text coinsObjectiveText;

        [SerializeField]
        private Text timeText;

        [SerializeField]
        private Button startButton;

        [SerializeField]
        private UI.LevelPreviewButton levelPreview;

        [SerializeField]
        private ChallengeTrapInfo trapInfoTemplate;

        [SerializeField]
        private Color completedStarColour;

        [SerializeField]
        private Color uncompletedStarColour;

        [SerializeField]
        private Text authorText;

        /// <summary>
        /// Set by SetSelectedLevel and read when the room is created, so a level must be selected
        /// before Start is pressed.
        /// </summary>
        private ChallengeLevelsXML.Level activeLevel;

        /// <summary>
        /// Never reset in this class, so each instance starts at most one game.
        /// </summary>
        private bool created;

        private void OnEnable()
        {
            EventSystem.current.SetSelectedGameObject(startButton.gameObject);
        }

        protected void Start()
        {
            startButton.onClick.AddListener(OnStartButtonClicked);
        }

        void OnStartButtonClicked()
        {
            if (created)
            {
                return;
            }

            created = true;
            StartCoroutine(CreateGame());
        }
        
        private IEnumerator CreateGame()
        {
            // Turns UI input off for the whole transition so no further menu actions run while the
            // game is being created.
            EventSystem.current.enabled = false;
            // Hide(false) slides the menu out but keeps it active; deactivating it would also
            // deactivate this child and stop this coroutine.
            yield return gameObject.GetComponentInParent<BaseMenu>().Hide(false);
            yield return ScreenWipe.Instance.HideScreen(ScreenWipe.WipeMessageType.LoadingChallengeMode);
            Config.User.Server.LocalPlay = false;
            var createGamePacket = new TIADPhotonManager.CreateGamePacket()
            {
                GameName = "Singleplayer",
                MaxPlayers = 1,
                Password = string.Empty,
                LocalPlayGame = false,
                ChallengeMode = true,
                ChallengeLevel = activeLevel
            };

            yield return TIADPhotonManager.Instance.CreateRoom(createGamePacket);
        }

        private LevelManager.LevelMetaData GetLevelDataXML(ChallengeLevelsXML.Level levelData)
        {
            return LevelManager.GetLevelMetaData(levelData.File);
        }

        public void SetSelectedLevel(ChallengeLevelsXML.Level levelData)
        {
            activeLevel = levelData;
            levelNameText.text = levelData.Name;

            // The coin objective counts the level's coin traps, so three coin traps show "(3)"
            // after the label.
            var numCoins = 0;
            var levelMetaData = GetLevelDataXML(levelData);
            var xmlData = levelMetaData.levelData;
            foreach (var trap in xmlData.Traps)
            {
                if (trap.TrapType == TrapDefines.TrapType.Coin)
                {
                    ++numCoins;
                }
            }

            if (string.IsNullOrEmpty(xmlData.LevelAuthor))
            {
                authorText.gameObject.SetActive(false);
            }
            else
            {
                authorText.gameObject.SetActive(true);
                var authorString = LocalisationManager.GetLocalisedString("game_details_level_author_long");
                // The localised template holds an <author> placeholder, which is replaced with the
                // author name.
                authorString = authorString.Replace("<author>", xmlData.LevelAuthor);
                authorText.text = authorString;
            }

            coinsObjectiveText.text = LocalisationManager.GetLocalisedString("challenge_level_details_coins") + " (" + numCoins + ")";
            // The time limit is shown with two decimals, so 45.5 becomes "45.50".
            timeText.text = LocalisationManager.GetLocalisedString("challenge_level_details_time") + " (" + xmlData.ChallengeTimelimit.ToString("0.00") + ")";
            levelPreview.GeneratePreview(levelMetaData);

            var progressData = Config.User.ChallengeLevels.GetLevelCompletionData(levelData.Name);
            if (progressData != null)
            {
                finishedStar.color = progressData.Completed ? completedStarColour : uncompletedStarColour;
                coinsStar.color = progressData.CoinsChallenge ? completedStarColour : uncompletedStarColour;
                timeStar.color = progressData.TimeChallenge ? completedStarColour : uncompletedStarColour;
                personalBestText.text = progressData.BestTime.ToString("0.00");
            }
            else
            {
                // Used when no progress is saved under this level name.
                finishedStar.color = uncompletedStarColour;
                coinsStar.color = uncompletedStarColour;
                timeStar.color = uncompletedStarColour;
                personalBestText.text = "--.--";
            }


            // Counts repeats per trap type so each type gets one row; a list of A, A, B gives A →
            // 2 and B → 1.
            var trapCounts = new System.Collections.Generic.Dictionary<TrapDefines.TrapType, int>();
            foreach (var trap in xmlData.ChallengeTraps)
            {
                if (trapCounts.ContainsKey(trap))
                {
                    trapCounts[trap]++;
                }
                else
                {
                    trapCounts.Add(trap, 1);
                }
            }

            // Destroys only active siblings, which are rows from an earlier selection, so the
            // template must stay inactive to survive for cloning.
            foreach (Transform child in trapInfoTemplate.transform.parent)
            {
                if (child.gameObject.activeSelf)
                {
                    Destroy(child.gameObject);
                }
            }
            foreach (var trapCount in trapCounts)
            {
                ChallengeTrapInfo trapInfo = ObjectExtensions.InstantiateTemplate(this, trapInfoTemplate);
                trapInfo.SetTrapData(trapCount.Key, trapCount.Value);
            }
        }
    }
}
