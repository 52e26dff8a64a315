/*
 * Passes only when the 20-unit downward ray, starting 19 units up, hits Floor, Wall or WallTrap
 * and the first collider it hits has a BaseFloor with CanBuildOn set. A miss fails.
 */
using UnityEngine;

namespace com.lordelix.TIAD
{
	public class FloorAreaCheck : BaseAreaCheck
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
                // A Wall or WallTrap hit without a BaseFloor fails.
                if (floor != null)
                {
                    returnValue = floor.CanBuildOn;
                }
            }

            return returnValue;
        }
    }
}
