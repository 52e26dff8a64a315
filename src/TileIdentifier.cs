using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Marks a level tile with its kind, so placement checks can tell lava, water and the rest
    /// apart from what a ray hits.
    /// </summary>
    public class TileIdentifier : MonoBehaviour
    {
        [SerializeField]
        public LevelGeneration.Tile TileType;
    }
}
