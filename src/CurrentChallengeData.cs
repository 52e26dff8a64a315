using System.Collections.Generic;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// The challenge being played. Whether one runs, and which level, comes with the room that
    /// was created for it; the level file sets its traps and time limit when it loads.
    /// </summary>
    public static class CurrentChallengeData
    {
        public static bool IsChallengeMode
        {
            get
            {
                var game = TIADPhotonManager.Instance.CurrentGame;
                return game != null && game.ChallengeMode;
            }
        }

        public static ChallengeLevelsXML.Level CurrentLevel
        {
            get
            {
                var game = TIADPhotonManager.Instance.CurrentGame;
                return game != null ? game.ChallengeLevel : null;
            }
        }

        /// <summary>
        /// Traps the player may place in this challenge.
        /// </summary>
        public static List<TrapDefines.TrapType> Traps { get; private set; }

        /// <summary>
        /// Seconds to finish the level.
        /// </summary>
        public static float TimeLimit { get; private set; }

        public static void SetTraps(List<TrapDefines.TrapType> traps)
        {
            Traps = traps;
        }

        public static void SetTimelimit(float timeLimit)
        {
            TimeLimit = timeLimit;
        }
    }
}
