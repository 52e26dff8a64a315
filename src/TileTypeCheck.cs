/*
 * Passes only when the downward ray hits a collider carrying a TileIdentifier whose type is in the
 * inspector list validTiles. The ray tests Floor, Wall, WallTrap and OtherTiles, triggers
 * included. Misses and hits without a TileIdentifier fail. Only the first collider hit counts.
 */
using UnityEngine;
using static com.lordelix.TIAD.LevelGeneration;

namespace com.lordelix.TIAD
{
	public class TileTypeCheck : BaseAreaCheck
	{
        [SerializeField]
        private Tile[] validTiles;

        public override bool InternalPerformCheck()
        {
            bool returnValue = false;

            float maxDist = 20.0f;
            Vector3 rayStart = transform.position;
            rayStart.y += maxDist - 1.0f;

            Ray ray = new Ray(rayStart, Vector3.down);
            RaycastHit hit;
            int mask = 
                Layers.GetLayerMask(Layers.Floor) | 
                Layers.GetLayerMask(Layers.Wall) | 
                Layers.GetLayerMask(Layers.WallTrap) |
                Layers.GetLayerMask(Layers.OtherTiles);

            if (Physics.Raycast(ray, out hit, maxDist, mask, QueryTriggerInteraction.Collide))
            {
                TileIdentifier tileIdentifier = hit.collider.GetComponent<TileIdentifier>();
                if(tileIdentifier != null)
                {
                    if(IsValidTileType(tileIdentifier.TileType))
                    {
                        returnValue = true;
                    }
                }
            }

            return returnValue;
        }

        private bool IsValidTileType(Tile type)
        {
            // Linear scan: an empty list rejects every tile, and listing a tile twice changes
            // nothing.
            foreach(Tile tile in validTiles)
            {
                if(type == tile)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
