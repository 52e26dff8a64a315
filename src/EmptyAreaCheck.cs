/*
 * Passes unless a downward ray rules the spot out. The ray starts 19 units above this object and
 * runs 20 units down against the Floor and Wall layers, triggers included. A BaseFloor hit passes
 * if CanBuildOn or ignoreCanBuildOnFlag is set; any other hit passes only on the Floor layer. A
 * miss passes.
 */
using UnityEngine;

namespace com.lordelix.TIAD
{
    public class EmptyAreaCheck : BaseAreaCheck
    {
        [SerializeField]
        private bool ignoreCanBuildOnFlag = false;

        public override bool InternalPerformCheck()
        {
            bool returnValue = true;

            float maxDist = 20.0f;
            Vector3 rayStart = transform.position;
            // Example: an object at y 0.5 casts from 19.5 down to -0.5, reaching one unit below
            // itself.
            rayStart.y += maxDist - 1.0f;

            Ray ray = new Ray(rayStart, Vector3.down);
            RaycastHit hit;
            int mask = Layers.GetLayerMask(Layers.Floor) | Layers.GetLayerMask(Layers.Wall);

            if (Physics.Raycast(ray, out hit, maxDist, mask, QueryTriggerInteraction.Collide))
            {
                BaseFloor floor = hit.collider.gameObject.GetComponent<BaseFloor>();
                if (floor != null)
                {
                    returnValue = floor.CanBuildOn || ignoreCanBuildOnFlag;
                }
                else
                {
                    returnValue = hit.collider.gameObject.layer == LayerMask.NameToLayer(Layers.Floor);
                }
            }

            return returnValue;
        }
    }
}
