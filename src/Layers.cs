using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Layer names of the level's tiles and traps, for raycast masks.
    /// </summary>
    public static class Layers
    {
        public const string Floor = "Floor";
        public const string Wall = "Wall";
        public const string WallTrap = "WallTrap";
        public const string Trap = "Trap";
        public const string OtherTiles = "OtherTiles";

        // Mask with only the named layer set.
        public static int GetLayerMask(string layerName)
        {
            return 1 << LayerMask.NameToLayer(layerName);
        }
    }
}
