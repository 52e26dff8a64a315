// Stand-in for the level preview renderer (a small picture of the level's tiles): nothing is
// drawn; it keeps the tiles it was given and shows a blank texture named after the level's size.
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD.UI
{
    public class LevelPreviewButton : MonoBehaviour
    {
        [SerializeField]
        private RawImage previewImage;

        // The previewed level's tiles, [row, column].
        public byte[,] Tiles { get; private set; }

        public void GeneratePreview(LevelManager.LevelMetaData level)
        {
            Tiles = level.levelBytes;
            int rows = Tiles.GetLength(0);
            int columns = Tiles.GetLength(1);
            previewImage.texture = new Texture { name = "Preview " + columns + "x" + rows };
            Debug.Log("[LevelPreview] " + level.levelData.LevelName + ": " + columns + "x" + rows + " tiles");
        }
    }
}
