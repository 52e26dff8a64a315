using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Networking;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Builds the level's tiles from a LevelData, one object per tile at (column, 0, row), and
    /// takes them down again when the next level comes.
    /// </summary>
    public class LevelGeneration : MonoBehaviour
    {
        /// <summary>
        /// The byte values of a level's tiles, as written in a level file's TileData.
        /// </summary>
        public enum Tile
        {
            Empty,
            Floor,
            Wall,
            Lava,
            Water,
            Goal,
            Start
        }

        public enum TileSet
        {
            Grass,
            Desert,
            Snow
        }

        /// <summary>
        /// Size of the play area; the centre is at (maxX / 2, maxY / 2) with maxY along world z.
        /// The default is the lobby's area.
        /// </summary>
        public struct LevelBoundaries
        {
            public float maxX;
            public float maxY;

            public LevelBoundaries()
            {
                maxX = 10f;
                maxY = 10f;
            }
        }

        // Tiles sink this far when the level is taken down.
        private const float HiddenDepth = -10f;

        public static LevelGeneration Instance { get; private set; }

        /// <summary>
        /// Tiles of the built level as [row, column]; null while no level stands.
        /// </summary>
        public static byte[,] LoadedLevelBytes { get; private set; }

        public static string CurrentLevelFilePath { get; private set; }

        public TileSet CurrentTileset { get; private set; }

        private GameObject levelRoot;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
                // The scene is going, and the level with it.
                LoadedLevelBytes = null;
            }
        }

        public bool LevelExists()
        {
            return levelRoot != null;
        }

        /// <summary>
        /// The editor's unsaved-changes mark; no editor here reads it.
        /// </summary>
        public void SetLevelDirty(bool dirty)
        {
        }

        /// <summary>
        /// The tiles are placed at once, so that the level's traps find the tiles they stand on.
        /// </summary>
        public void GenerateNextLevel(LevelData data, bool isEditor)
        {
            DestroyLevelInstant();

            byte[,] tiles = data.LevelBytes;
            levelRoot = new GameObject("Level " + data.LevelFilePath);
            levelRoot.transform.SetParent(transform);

            for (int row = 0; row < tiles.GetLength(0); ++row)
            {
                for (int col = 0; col < tiles.GetLength(1); ++col)
                {
                    CreateTile((Tile)tiles[row, col], col, row);
                }
            }

            LoadedLevelBytes = tiles;
            CurrentLevelFilePath = data.LevelFilePath;
            CurrentTileset = data.TileSet;
        }

        private void CreateTile(Tile type, int x, int y)
        {
            if (type == Tile.Empty)
            {
                return;
            }

            // Tagged as the traps are: a trap placed on a tile takes its place.
            var tile = new GameObject(type + " " + x + "," + y) { tag = Tags.Trap };
            tile.transform.SetParent(levelRoot.transform);
            tile.transform.position = new Vector3(x, 0f, y);
            tile.AddComponent<BoxCollider>();
            tile.AddComponent<TileIdentifier>().TileType = type;

            switch (type)
            {
                case Tile.Floor:
                case Tile.Start:
                    tile.layer = LayerMask.NameToLayer(Layers.Floor);
                    // Nobody may build on a start tile, so players never spawn onto a trap.
                    tile.AddComponent<BaseFloor>().CanBuildOn = type == Tile.Floor;
                    if (type == Tile.Start)
                    {
                        // Players are placed on the tile's top.
                        var start = new GameObject("Start");
                        start.transform.SetParent(tile.transform, false);
                        start.transform.localPosition = new Vector3(0f, 0.5f, 0f);
                        start.AddComponent<NetworkStartPosition>();
                    }
                    break;
                case Tile.Wall:
                    tile.layer = LayerMask.NameToLayer(Layers.Wall);
                    break;
                case Tile.Lava:
                case Tile.Water:
                    // On the floor layer without a BaseFloor: the floor checks see them, and
                    // only the checks that allow liquids let a trap be built on them. They hold
                    // nobody up: a character sinks through them unless a trap's floor covers them.
                    tile.layer = LayerMask.NameToLayer(Layers.Floor);
                    tile.GetComponent<BoxCollider>().isTrigger = true;
                    break;
                case Tile.Goal:
                    // Stood on like the floor, with a trigger for the finish.
                    tile.layer = LayerMask.NameToLayer(Layers.OtherTiles);
                    tile.AddComponent<BoxCollider>().isTrigger = true;
                    tile.AddComponent<GoalTrigger>();
                    break;
                default:
                    tile.layer = LayerMask.NameToLayer(Layers.OtherTiles);
                    break;
            }
        }

        /// <summary>
        /// The tiles sink away and are removed after 3.5 seconds, within the 4 seconds the level
        /// generation state waits before building the next level.
        /// </summary>
        public void DestroyExistingLevel()
        {
            if (levelRoot == null)
            {
                return;
            }

            GameObject oldLevel = levelRoot;
            ClearLevel();
            foreach (Transform tile in oldLevel.transform)
            {
                tile.DOMoveY(HiddenDepth, 1f).SetEase(Ease.InSine).SetDelay(0.05f * tile.position.z);
            }
            StartCoroutine(DestroyAfter(oldLevel, 3.5f));
        }

        private IEnumerator DestroyAfter(GameObject level, float delay)
        {
            yield return new WaitForSeconds(delay);
            Destroy(level);
        }

        public void DestroyLevelInstant()
        {
            if (levelRoot != null)
            {
                DestroyImmediate(levelRoot, false);
                ClearLevel();
            }
        }

        private void ClearLevel()
        {
            levelRoot = null;
            LoadedLevelBytes = null;
        }
    }
}
