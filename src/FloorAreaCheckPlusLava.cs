/*
 * Uses the same downward ray and floor rule as the plain floor check, with one addition. A hit
 * collider whose TileIdentifier is Lava or Water passes even with no BaseFloor or with CanBuildOn
 * false. A miss still fails.
 */
using UnityEngine;
using static com.lordelix.TIAD.LevelGeneration;

namespace com.lordelix.TIAD
{
	public class FloorAreaCheckPlusLava : BaseAreaCheck
	{
        public override bool InternalPerformCheck()
        {
            bool returnValue = false;

            float maxDist = 20.0f;
            Vector3 rayStart = transform.position;
            rayStart.y += maxDist - 1.0f;

            Ray ray = new Ray(rayStart, Vector3.down);
            RaycastHit hit;
            int mask = Layers.GetLayerMask(Layers.Floor) | Layers.GetLayerMask(Layers.Wall) | Layers.GetLayerMask(Layers.WallTrap);

            if (Physics.Raycast(ray, out hit, maxDist, mask, QueryTriggerInteraction.Collide))
            {
                BaseFloor floor = hit.collider.gameObject.GetComponent<BaseFloor>();
                if (floor != null)
                {
                    returnValue = floor.CanBuildOn;
                }

                // lava and water tiles can also be built on
                TileIdentifier tileIdentifier = hit.collider.GetComponent<TileIdentifier>();
                // Runs after the floor test and can only turn the result to true, never back to
                // false.
                if (tileIdentifier != null)
                {
                    if (tileIdentifier.TileType == Tile.Lava || tileIdentifier.TileType == Tile.Water)
                    {
                        returnValue = true;
                    }
                }
            }

            return returnValue;
        }
    }
}
