using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Marks a level tile with its kind, so placement checks can tell lava, water and the rest
    /// apart from what a ray hits. A trap placed on the tile hides it, as it hides an older trap
    /// there, so that the trap's own floor (a pit's, a pad's) stands in the tile's place.
    /// </summary>
    public class TileIdentifier : MonoBehaviour, ITrapEventHandler
    {
        [SerializeField]
        public LevelGeneration.Tile TileType;

        public void HideTrapForRemoval(bool animate)
        {
            gameObject.SetActive(false);
        }

        public void DisableBomb()
        {
        }

        public void OnTrapGameStart()
        {
        }

        public void OnResetTrap()
        {
        }
    }
}
