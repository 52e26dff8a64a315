/*
 * Runs the challenge menu: a selector of level groups, a grid of level buttons for the chosen
 * entry and a details view for the clicked level. When any playable workshop challenge levels
 * exist, the selector gets one extra entry for them. Each enable reloads the workshop levels,
 * recounts collected and total stars per group and rebuilds the selector. It then jumps to a
 * requested level's group or shows the first group. Picking a level swaps the grid for the details
 * view; the back button and reopening the menu swap back and refocus the last clicked button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
    public class ChallengeMenu : BaseMenu
    {
        [SerializeField]
        private GameObject levelSelectMenu;
        [SerializeField]
        private GameObject levelDetailsMenu;

        [SerializeField]
        private ChallengeLevelDetails levelDetails;

        [SerializeField]
        private Button backButton;

        [SerializeField]
        private ChallengeLevelSelectButton levelButtonTemplate;

        [SerializeField]
        private UI.OptionSelector typeSelector;

        [SerializeField]
        private Text totalStarText;

        [SerializeField]
        private Text currentGroupStarText;

        [SerializeField]
        private GameObject normalStarGroup;

        [SerializeField]
        private GameObject workshopStarGroup;

        [SerializeField]
        private Text totalWorkshopStarCount;

        /// <summary>
        /// Indexed like Config.ChallengeLevels.Groups and rebuilt on every enable;
        /// GenerateLevelButtonsForType reads it for the group star text.
        /// </summary>
        private List<int> groupStarCounts = new List<int>();

        private List<int> groupCollectedStarCounts = new List<int>();

        /// <summary>
        /// Workshop stars are counted separately and are never added to the group totals.
        /// </summary>
        private int totalCollectedWorkshopStars;

        private List<ChallengeLevelsXML.Level> workshopLevels = new List<ChallengeLevelsXML.Level>();

        private GameObject lastButtonClicked;

        protected void Start()
        {
            backButton.onClick.AddListener(ReturnToLevelSelect);
            typeSelector.onValueChanged.AddListener(OnTypeSelectionChanged);
        }

        /// <summary>
        /// Builds level entries from the custom challenge levels. It skips unplayable and
        /// non-challenge levels and any level whose name was already seen, so only the first level
        /// met with a given name is listed.
        /// </summary>
        void LoadWorkshopChallengeLevelData()
        {
            var levels = LevelManager.GetCustomChallengeLevels();
            workshopLevels.Clear();
            totalCollectedWorkshopStars = 0;

            var encounteredLevelNames = new List<string>();
            foreach (var level in levels)
            {
                var levelXML = level.Value.levelData;
                if (levelXML.Playable && levelXML.Type == LevelXML.LevelType.Challenge)
                {
                    if (!encounteredLevelNames.Contains(levelXML.LevelName))
                    {
                        encounteredLevelNames.Add(levelXML.LevelName);
                        var challengeLevel = new ChallengeLevelsXML.Level();
                        challengeLevel.Name = levelXML.LevelName;
                        challengeLevel.File = level.Key;
                        // Workshop levels are never checked against a star requirement when the
                        // grid is built.
                        challengeLevel.StarRequirement = -1;
                        challengeLevel.WorkshopLevel = true;
                        workshopLevels.Add(challengeLevel);

                        var levelProgress = Config.User.ChallengeLevels.GetLevelCompletionData(challengeLevel.Name);
                        if (levelProgress != null)
                        {
                            if (levelProgress.Completed)
                            {
                                totalCollectedWorkshopStars++;
                            }
                            if (levelProgress.CoinsChallenge)
                            {
                                totalCollectedWorkshopStars++;
                            }
                            if (levelProgress.TimeChallenge)
                            {
                                totalCollectedWorkshopStars++;
                            }
                        }
                    }
                }
            }
        }

        private void OnEnable()
        {
            LoadWorkshopChallengeLevelData();

            typeSelector.ClearOptions();
            var names = new List<string>();
            var totalCollectedStarCount = 0;
            var totalStarCount = 0;
            groupStarCounts.Clear();
            groupCollectedStarCounts.Clear();
            foreach (var group in Config.ChallengeLevels.Groups)
            {
                names.Add(LocalisationManager.GetLocalisedString(group.Label));

                var groupStarCount = 0;
                var groupCollectedStarCount = 0;
                foreach (var level in group.Levels)
                {
                    var levelProgress = Config.User.ChallengeLevels.GetLevelCompletionData(level.Name);
                    if (levelProgress != null)
                    {
                        if (levelProgress.Completed)
                        {
                            totalCollectedStarCount++;
                            groupCollectedStarCount++;
                        }
                        if (levelProgress.CoinsChallenge)
                        {
                            totalCollectedStarCount++;
                            groupCollectedStarCount++;
                        }
                        if (levelProgress.TimeChallenge)
                        {
                            totalCollectedStarCount++;
                            groupCollectedStarCount++;
                        }
                    }

                    // Every level is worth three stars (finish, coins, time) whether or not
                    // progress exists, so a group of 10 levels totals 30.
                    groupStarCount += 3;
                    totalStarCount += 3;
                }

                groupCollectedStarCounts.Add(groupCollectedStarCount);
                groupStarCounts.Add(groupStarCount);
            }

            // The workshop entry is appended last, so its selector index equals the group count,
            // which GenerateLevelButtonsForType treats as workshop.
            if (workshopLevels.Count > 0)
            {
                names.Add(LocalisationManager.GetLocalisedString("challenge_levels_custom_workshop"));
            }
            typeSelector.AddOptions(names);

            totalStarText.text = totalCollectedStarCount + " / " + totalStarCount;

            if (MenuManager.JumpToChallengeLevel != null)
            {
                // Defaults to the last entry, which is the workshop entry when one exists. A level
                // found in a group overrides this with that group's index.
                int levelIndex = names.Count - 1;
                int index = 0;
                foreach (var group in Config.ChallengeLevels.Groups)
                {
                    if (group.Levels.Contains(MenuManager.JumpToChallengeLevel))
                    {
                        levelIndex = index;
                        break;
                    }
                    ++index;
                }

                typeSelector.value = levelIndex;
                // Cleared so the jump happens only once, on the first enable after it is
                // requested.
                MenuManager.JumpToChallengeLevel = null;
                GenerateLevelButtonsForType(levelIndex);
            }
            else
            {
                GenerateLevelButtonsForType(0);
            }
        }

        private void OnTypeSelectionChanged(int newValue)
        {
            GenerateLevelButtonsForType(newValue);
        }

        void GenerateLevelButtonsForType(int typeIndex)
        {
            // Removes the buttons of the previous selection. Only active children go, so the
            // inactive template survives.
            foreach (Transform child in levelButtonTemplate.transform.parent)
            {
                if (child.gameObject.activeSelf)
                {
                    Destroy(child.gameObject);
                }
            }

            // Any index past the last group selects the workshop levels.
            if (typeIndex >= Config.ChallengeLevels.Groups.Count)
            {
                workshopStarGroup.SetActive(true);
                normalStarGroup.SetActive(false);
                // For example, 4 workshop levels give a maximum of 12 stars.
                totalWorkshopStarCount.text = totalCollectedWorkshopStars + " / " + (workshopLevels.Count * 3);
                int index = 1;

                foreach (var level in workshopLevels)
                {
                    ChallengeLevelSelectButton levelButton = ObjectExtensions.InstantiateTemplate(this, levelButtonTemplate);
                    levelButton.SetLevelData(OnLevelButtonClicked, level, index);
                    index++;
                }
            }
            else
            {
                workshopStarGroup.SetActive(false);
                normalStarGroup.SetActive(true);
                // Locking uses the saved overall star total, not the count shown for this group.
                var totalCollectedStarCount = Config.User.ChallengeLevels.GetTotalCollectedStarCount();
                currentGroupStarText.text = groupCollectedStarCounts[typeIndex] + " / " + groupStarCounts[typeIndex];
                // Level numbers start at typeIndex * 10 + 1, so group index 2 numbers its levels
                // 21, 22 and so on.
                int index = typeIndex * 10;

                foreach (var level in Config.ChallengeLevels.Groups[typeIndex].Levels)
                {
                    index++;
                    ChallengeLevelSelectButton levelButton = ObjectExtensions.InstantiateTemplate(this, levelButtonTemplate);
                    levelButton.SetLevelData(OnLevelButtonClicked, level, index);
                    // A level stays locked while the collected total is below its requirement,
                    // unless the unlock-all cheat is on; 14 stars against a requirement of 15
                    // locks it.
                    if (totalCollectedStarCount < level.StarRequirement && !Cheats.IsCheatEnabled(Cheats.Type.UnlockAllLevels))
                    {
                        levelButton.SetLocked(level.StarRequirement);
                    }
                }
            }
        }

        private void OnLevelButtonClicked(ChallengeLevelsXML.Level level, GameObject buttonObject)
        {
            lastButtonClicked = buttonObject;
            levelDetails.SetSelectedLevel(level);
            levelSelectMenu.SetActive(false);
            levelDetailsMenu.SetActive(true);
        }
        /// <summary>
        /// Opening the menu always starts on the grid, even if it was closed from the details view.
        /// </summary>
        protected override void OnOpened()
        {
            base.OnOpened();
            ReturnToLevelSelect();
        }

        private void ReturnToLevelSelect()
        {
            levelSelectMenu.SetActive(true);
            levelDetailsMenu.SetActive(false);
            // Refocuses the button that opened the details view so pad navigation resumes there,
            // then clears it so it is used only once.
            if (lastButtonClicked != null)
            {
                EventSystem.current.SetSelectedGameObject(lastButtonClicked);
                lastButtonClicked = null;
            }
        }
    }
}
