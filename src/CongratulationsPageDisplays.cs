/*
 * On start, shows at most one unseen award modal: the crown if the finish-all-challenge-levels
 * achievement is unlocked, otherwise the trophy if the all-stars achievement is. Each modal marks
 * its flag as seen and saves at once. Its close callback checks again, so when both awards are due
 * they appear one after the other.
 */
using UnityEngine;
using UnityEngine.UI;
using com.lordelix.TIAD.statistics;

namespace com.lordelix.TIAD
{
    public class CongratulationsPageDisplays : MonoBehaviour
    {
        [SerializeField]
        private InfoModalWindow infoModalWindow;

        [SerializeField]
        private Sprite trophyImage;

        [SerializeField]
        private Sprite crownImage;

        void Start()
        {
            CheckForDisplay();
        }

        private void CheckForDisplay()
        {
            if (SteamStats.Instance.HasUnlockedAchievement(SteamStats.AchievementType.FINISH_ALL_CHALLENGE_LEVELS) &&
                !Config.User.SpecialFlags.hasSeenCrownAward)
            {
                ShowCompletedAllLevels();
            }
            else if (SteamStats.Instance.HasUnlockedAchievement(SteamStats.AchievementType.GET_ALL_STARS) &&
                     !Config.User.SpecialFlags.hasSeenTrophyAward)
            {
                ShowGotAllStars();
            }
        }

        private void ShowCompletedAllLevels()
        {
            infoModalWindow.Show("unlock_info_congratulations", "unlock_info_all_challenges_detail", "unlock_info_button_nice", crownImage, () => 
            {
                CheckForDisplay();
            });

            // Saved as soon as the modal opens, so the award counts as seen even if the game quits
            // before it is dismissed.
            Config.User.SpecialFlags.hasSeenCrownAward = true;
            ConfigLoader.SaveUserSettings();
        }

        private void ShowGotAllStars()
        {
            infoModalWindow.Show("unlock_info_all_stars", "unlock_info_details_all_challenge_stars", "unlock_info_details_button_worth", trophyImage, () => 
            {
                CheckForDisplay();
            });

            Config.User.SpecialFlags.hasSeenTrophyAward = true;
            ConfigLoader.SaveUserSettings();
        }
    }
}
