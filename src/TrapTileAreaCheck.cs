/*
 * Decides placement from two inspector-hidden bool lists indexed by enum value: traps by
 * TrapDefines.TrapType and tiles by LevelGeneration.Tile. A downward ray against Floor, Wall,
 * WallTrap and Trap takes the first collider hit, and a miss returns canBePlacedOnVoid. A hit
 * starts as valid. A BaseTrap on the hit collider rules the spot out unless its type is allowed in
 * traps. If the spot is still valid, a TileIdentifier then decides through tiles.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.lordelix.TIAD
{
	public class TrapTileAreaCheck : BaseAreaCheck
	{
        [SerializeField, HideInInspector]
        public List<bool> traps;
        [SerializeField, HideInInspector]
        public List<bool> tiles;

        [SerializeField]
        private bool canBePlacedOnVoid = false;
        
        public override bool InternalPerformCheck()
        {
            // if void tiles can be placed on, initialize valid result to true, else initialize to false
            bool hasValidTile = canBePlacedOnVoid;

            float maxDist = 20.0f;
            Vector3 rayStart = transform.position;
            rayStart.y += maxDist - 1.0f;

            Ray ray = new Ray(rayStart, Vector3.down);
            RaycastHit hit;


            
            int mask =
                Layers.GetLayerMask(Layers.Floor) |
                Layers.GetLayerMask(Layers.Wall) |
                Layers.GetLayerMask(Layers.WallTrap) |
                Layers.GetLayerMask(Layers.Trap);

            if (Physics.Raycast(ray, out hit, maxDist, mask, QueryTriggerInteraction.Collide))
            {
                // A hit with neither a BaseTrap nor a TileIdentifier passes.
                hasValidTile = true;
                
                BaseTrap baseTrap = hit.collider.GetComponent<BaseTrap>();
                if (baseTrap != null)
                {
                    hasValidTile = CanBuildOnTrap(baseTrap.TrapType);

                }

                if (hasValidTile)
                {
                    // Check the tile itself (if there is no tile hit, just leave it as true - void tiles are okay to place on!)

                    TileIdentifier tileIdentifier = hit.collider.GetComponent<TileIdentifier>();
                    if (tileIdentifier != null)
                    {
                        hasValidTile = CanBuildOnTile(tileIdentifier.TileType);
                    }
                }
            }

            return hasValidTile;
        }

        private bool CanBuildOnTile(LevelGeneration.Tile tileType)
        {
            int tileIntType = (int)tileType;
            // Example: with four entries, Tile value 5 is out of range and returns false; types
            // past the end are never buildable.
            if (tiles.Count > tileIntType)
            {
                return tiles[tileIntType];
            }

            return false;
        }

        private bool CanBuildOnTrap(TrapDefines.TrapType trapType)
        {
            int trapIntType = (int)trapType;
            // The same bounds rule as tiles: trap types past the end of the list are rejected.
            if (traps.Count > trapIntType)
            {
                return traps[trapIntType];
            }

            return false;
        }
    }
}
