/*
 * Checks whether the spot is over a wall, or with inverted set, whether it is not. The first ray
 * tests only the Wall layer and ignores triggers; a hit returns !inverted. With no wall hit and
 * inverted set, a second ray against Floor, triggers included, returns that floor's CanBuildOn.
 * Otherwise the default holds.
 */
using UnityEngine;

namespace com.lordelix.TIAD
{
	public class WallAreaCheck : BaseAreaCheck
	{
        [SerializeField]
        private bool inverted;

        public override bool InternalPerformCheck()
        {
            // Default is true when inverted and false otherwise.
            bool returnValue = inverted ? true : false;

            float maxDist = 20.0f; Vector3 rayStart = transform.position;
            rayStart.y += maxDist - 1.0f;

            Ray ray = new Ray(rayStart, Vector3.down);
            RaycastHit hit;
            int mask = Layers.GetLayerMask(Layers.Wall);

            if (Physics.Raycast(ray, out hit, maxDist, mask, QueryTriggerInteraction.Ignore))
            {
                if (hit.collider.gameObject.layer == LayerMask.NameToLayer(Layers.Wall))
                {
                    returnValue = inverted ? false : true;
                }
            }
            else if(inverted)
            {
                // if inverted, also check if this is above a floor that can be built on - allows to build above traps in the middle of the floor
                mask = Layers.GetLayerMask(Layers.Floor);

                if (Physics.Raycast(ray, out hit, maxDist, mask, QueryTriggerInteraction.Collide))
                {
                    // A floor hit without a BaseFloor keeps the inverted default of true. Example:
                    // no wall under the spot and a floor with CanBuildOn false gives false.
                    BaseFloor floor = hit.collider.gameObject.GetComponent<BaseFloor>();
                    if (floor != null)
                    {
                        returnValue = floor.CanBuildOn;
                    }
                }
            }

            return returnValue;
        }
    }
}
