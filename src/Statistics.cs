using System;
using UnityEngine;

namespace com.lordelix.TIAD.statistics
{
    /// <summary>
    /// The player's lifetime statistics, kept in Stats.xml under persistentDataPath. Loaded the
    /// first time they are read (again when persistentDataPath changes), written by
    /// SaveStatsData.
    /// </summary>
    public static class Statistics
    {
        public class StatsData
        {
            public AwardStats Awards = new AwardStats();
            public GameTotals TotalGames = new GameTotals();
            public TrapStats Traps = new TrapStats();
        }

        public class AwardStats
        {
            /// <summary>
            /// Indexed by PlayerScore.TrapAwards.
            /// </summary>
            public int[] AwardsReceived = new int[0];
        }

        public class GameTotals
        {
            public int GamesWon;
        }

        /// <summary>
        /// Each indexed by TrapDefines.TrapType.
        /// </summary>
        public class TrapStats
        {
            public int[] TrapDeaths = new int[0];
            public int[] TrapKills = new int[0];
            public int[] TrapsPlaced = new int[0];
        }

        private const string StatsFile = "Stats.xml";

        private static StatsData gameStats;
        private static string loadedPath;

        public static StatsData GameStats
        {
            get
            {
                if (gameStats == null || loadedPath != Application.persistentDataPath)
                {
                    LoadStatsData();
                }
                return gameStats;
            }
        }

        private static void LoadStatsData()
        {
            loadedPath = Application.persistentDataPath;
            gameStats = ConfigLoader.ReadSaved<StatsData>(StatsFile) ?? new StatsData();

            // Saved arrays grow to fit enum values added since they were written.
            int trapTypes = Enum.GetValues(typeof(TrapDefines.TrapType)).Length;
            Array.Resize(ref gameStats.Awards.AwardsReceived, Enum.GetValues(typeof(PlayerScore.TrapAwards)).Length);
            Array.Resize(ref gameStats.Traps.TrapDeaths, trapTypes);
            Array.Resize(ref gameStats.Traps.TrapKills, trapTypes);
            Array.Resize(ref gameStats.Traps.TrapsPlaced, trapTypes);
        }

        public static void SaveStatsData()
        {
            ConfigLoader.Save(StatsFile, GameStats);
        }
    }
}
