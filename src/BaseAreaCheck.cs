/*
 * Base for placement checks that tint a piece green or red, in effect, by swapping materials.
 * Subclasses supply InternalPerformCheck, and PerformCheck runs it and passes the result to
 * SetValidPosition. Start caches the MeshRenderer on this object and, if present, on its first
 * child (the box). It then takes the player colour from a parent BuildPlacementObject, registers
 * with it, and runs one check.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
	public abstract class BaseAreaCheck : MonoBehaviour, IAreaCheckEventHandler
	{
        protected BaseAreaCheck() {}

        [SerializeField]
        private Material okMaterial;
        [SerializeField]
        private Material failMaterial;
        [SerializeField]
        private Material okBoxMaterial;
        [SerializeField]
        private Material failBoxMaterial;

        private Color playerColour;

        private MeshRenderer mainRenderer;
        private MeshRenderer boxRenderer;
        
        public abstract bool InternalPerformCheck();

        protected virtual void Start()
        {
            mainRenderer = GetComponent<MeshRenderer>();
            // Only the first child counts as the box; with no children boxRenderer stays null and
            // SetValidPosition leaves the box alone.
            if(transform.childCount > 0)
            {
                boxRenderer = transform.GetChild(0).GetComponent<MeshRenderer>();
            }

            // Without a BuildPlacementObject parent, playerColour keeps its default value and
            // nothing is registered.
            BuildPlacementObject placementObject = GetComponentInParent<BuildPlacementObject>();

            if (placementObject != null)
            {
                playerColour = placementObject.PlayerColour;
                placementObject.RegisterAreaCheck(this);
            }

            PerformCheck();
        }

        protected void SetValidPosition(bool valid)
        {
            // Needs a MeshRenderer on this object, since mainRenderer is set only from
            // GetComponent in Start.
            mainRenderer.material = valid ? okMaterial : failMaterial;
            if (boxRenderer != null)
            {
                // In local multiplayer the box ignores validity and shows the player's colour at
                // 0.4 alpha, in both base and emission colour; online it swaps between the ok and
                // fail box materials.
                if (GameController.IsLocalMultiplayer)
                {
                    Color localColour = playerColour;
                    localColour.a = 0.4f;

                    boxRenderer.material.color = localColour;
                    boxRenderer.material.SetColor("_EmissionColor", localColour);
                }
                else
                {
                    boxRenderer.material = valid ? okBoxMaterial : failBoxMaterial;
                }
            }
        }

        public bool PerformCheck()
        {
            bool valid = InternalPerformCheck();
            SetValidPosition(valid);
            return valid;
        }
    }
}
