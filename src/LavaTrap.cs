/*
 * Extends the pit trap so that a lava pit object and its particles appear when the floor opens,
 * and a reset hides them again; either reference may be left unset.
 */
using UnityEngine;

namespace com.lordelix.TIAD {
    public class LavaTrap : PitTrap {
        
        [SerializeField]
        private ParticleSystem particles;
        [SerializeField]
        private GameObject lavaPitObject;

        public override void OnFloorTrapOpened()
        {
            // The base call disables the collider and plays the disappear sound before the lava
            // shows.
            base.OnFloorTrapOpened();
            
            if (lavaPitObject != null)
            {
                lavaPitObject.gameObject.SetActive(true);
            }
            
            if (particles != null)
            {
                particles.gameObject.SetActive(true);
                var emission = particles.emission;
                emission.enabled = true;
            }
        }

        protected override void TrapReset()
        {
            base.TrapReset();
            
            if (particles != null)
            {
                // Emission is turned off before the object is deactivated, the reverse of the
                // order used on opening.
                var emission = particles.emission;
                emission.enabled = false;
                particles.gameObject.SetActive(false);
            }
            
            if (lavaPitObject != null)
            {
                lavaPitObject.gameObject.SetActive(false);
            }
        }
        
    }
}
