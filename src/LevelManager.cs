using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Reads level files: the shipped ones from Resources/Levels by name, custom ones from disk
    /// by full path.
    /// </summary>
    public static class LevelManager
    {
        public struct LevelMetaData
        {
            public LevelXML levelData;
            /// <summary>
            /// [row, column], one byte per tile.
            /// </summary>
            public byte[,] levelBytes;
        }

        public static string CustomLevelFolder
        {
            get { return Path.Combine(Application.persistentDataPath, "Levels"); }
        }

        public static LevelMetaData GetLevelMetaData(string file)
        {
            string xml = File.Exists(file) ? File.ReadAllText(file) : Resources.Load<TextAsset>("Levels/" + file).text;
            var level = ConfigLoader.Read<LevelXML>(xml);
            return new LevelMetaData { levelData = level, levelBytes = ParseTileData(level.TileData) };
        }

        /// <summary>
        /// Playable challenge levels in the custom-level folder, keyed by file path, in file name
        /// order. Progress is kept by level name, so of two files with one name the first wins.
        /// </summary>
        public static Dictionary<string, LevelMetaData> GetCustomChallengeLevels()
        {
            var levels = new Dictionary<string, LevelMetaData>();
            if (!Directory.Exists(CustomLevelFolder))
            {
                return levels;
            }

            var names = new HashSet<string>();
            string[] files = Directory.GetFiles(CustomLevelFolder, "*.xml");
            System.Array.Sort(files, System.StringComparer.Ordinal);
            foreach (string file in files)
            {
                LevelMetaData level = GetLevelMetaData(file);
                if (level.levelData.Playable && level.levelData.Type == LevelXML.LevelType.Challenge
                    && names.Add(level.levelData.LevelName))
                {
                    levels.Add(file, level);
                }
            }
            return levels;
        }

        /// <summary>
        /// Blank lines and surrounding spaces are skipped; a short row is padded with empty tiles.
        /// For example "121\n1" gives [2,3] with [1,1] and [1,2] empty.
        /// </summary>
        private static byte[,] ParseTileData(string tileData)
        {
            var rows = new List<string>();
            int width = 0;
            foreach (string line in tileData.Split('\n'))
            {
                string row = line.Trim();
                if (row.Length > 0)
                {
                    rows.Add(row);
                    width = System.Math.Max(width, row.Length);
                }
            }

            var tiles = new byte[rows.Count, width];
            for (int y = 0; y < rows.Count; ++y)
            {
                for (int x = 0; x < rows[y].Length; ++x)
                {
                    tiles[y, x] = (byte)(rows[y][x] - '0');
                }
            }
            return tiles;
        }
    }
}
