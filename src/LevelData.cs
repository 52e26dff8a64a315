/*
 * Bundles a level's name, its two-dimensional byte grid and its tile set for level generation.
 */
namespace com.lordelix.TIAD
{
    public struct LevelData
    {
        public LevelData(string levelName, byte[,] levelBytes, LevelGeneration.TileSet tileset)
        {
            this.levelName = levelName;
            this.levelBytes = levelBytes;
            this.TileSet = tileset;
        }
        private string levelName;
        private byte[,] levelBytes;

        /// <summary>
        /// Returns the name given to the constructor unchanged.
        /// </summary>
        public string LevelFilePath { get { return levelName; } }
        public byte[,] LevelBytes { get { return levelBytes; } }
        /// <summary>
        /// Unlike the other two values, the tile set can be reassigned after construction.
        /// </summary>
        public LevelGeneration.TileSet TileSet { get; set; }
    }
}
