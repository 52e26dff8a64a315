// Stand-in for the level preview renderer (a small picture of the level's tiles): nothing is
// drawn; it shows a blank texture named after the level's size.
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD.UI
{
    public class LevelPreviewButton : MonoBehaviour
    {
        [SerializeField]
        private RawImage previewImage;

        public void GeneratePreview(LevelManager.LevelMetaData level)
        {
            int rows = level.levelBytes.GetLength(0);
            int columns = level.levelBytes.GetLength(1);
            previewImage.texture = new Texture { name = "Preview " + columns + "x" + rows };
            Debug.Log("[LevelPreview] " + level.levelData.LevelName + ": " + columns + "x" + rows + " tiles");
        }
    }
}
