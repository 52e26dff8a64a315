using System;
using System.IO;
using System.Xml.Serialization;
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

        private static StatsData gameStats;
        private static string loadedPath;

        private static string StatsPath
        {
            get { return Path.Combine(Application.persistentDataPath, "Stats.xml"); }
        }

        public static StatsData GameStats
        {
            get
            {
                if (gameStats == null || loadedPath != StatsPath)
                {
                    LoadStatsData();
                }
                return gameStats;
            }
        }

        private static void LoadStatsData()
        {
            loadedPath = StatsPath;
            gameStats = new StatsData();
            if (File.Exists(StatsPath))
            {
                using (var reader = new StreamReader(StatsPath))
                {
                    gameStats = (StatsData)new XmlSerializer(typeof(StatsData)).Deserialize(reader);
                }
            }

            // Saved arrays grow to fit enum values added since they were written.
            int trapTypes = Enum.GetValues(typeof(TrapDefines.TrapType)).Length;
            Array.Resize(ref gameStats.Awards.AwardsReceived, Enum.GetValues(typeof(PlayerScore.TrapAwards)).Length);
            Array.Resize(ref gameStats.Traps.TrapDeaths, trapTypes);
            Array.Resize(ref gameStats.Traps.TrapKills, trapTypes);
            Array.Resize(ref gameStats.Traps.TrapsPlaced, trapTypes);
        }

        public static void SaveStatsData()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            using (var writer = new StreamWriter(StatsPath))
            {
                new XmlSerializer(typeof(StatsData)).Serialize(writer, GameStats);
            }
        }
    }
}
