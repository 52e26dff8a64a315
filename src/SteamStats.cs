namespace com.lordelix.TIAD.statistics
{
    /// <summary>
    /// Stand-in for the platform's achievements. Nothing is stored: an achievement counts as
    /// unlocked when the saved challenge progress earns it, over every configured challenge level.
    /// </summary>
    public class SteamStats
    {
        public enum AchievementType
        {
            FINISH_ALL_CHALLENGE_LEVELS,
            GET_ALL_STARS
        }

        public static SteamStats Instance { get; } = new SteamStats();

        public bool HasUnlockedAchievement(AchievementType achievement)
        {
            foreach (var group in Config.ChallengeLevels.Groups)
            {
                foreach (var level in group.Levels)
                {
                    var progress = Config.User.ChallengeLevels.GetLevelCompletionData(level.Name);
                    bool earned = progress != null && progress.Completed;
                    if (achievement == AchievementType.GET_ALL_STARS)
                    {
                        earned = earned && progress.CoinsChallenge && progress.TimeChallenge;
                    }
                    if (!earned)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
