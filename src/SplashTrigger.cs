/*
 * Plays a splash where a character or limb enters this trigger, and tells a hat that it hit
 * liquid. One particle instance made at start is reused and moved to each hit; handlers are
 * reached through ExecuteEvents.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
    public class SplashTrigger : MonoBehaviour
    {
        [SerializeField] private ParticleSystem splashParticlePrefab;

        private ParticleSystem splashParticleInstance;

        private void Start()
        {
            splashParticleInstance = Instantiate(splashParticlePrefab);
            splashParticleInstance.transform.SetParent(transform);
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.attachedRigidbody != null)
            {
                // Tags are checked on the rigidbody's object, so colliders on its child parts
                // still count.
                if (Tags.IsCharacter(other.attachedRigidbody.gameObject) || Tags.IsLimb(other.attachedRigidbody.gameObject))
                {
                    splashParticleInstance.transform.position = other.attachedRigidbody.gameObject.transform.position;
                    splashParticleInstance.Play();
                    // Any IEffectEventHandler on the particle object is also told to play, with
                    // null event data.
                    ExecuteEvents.Execute<IEffectEventHandler>(splashParticleInstance.gameObject, null, (x, y) => x.PlayEffect());
                }
                else if (Tags.IsHat(other.attachedRigidbody.gameObject))
                {
                    // The hat receives this trigger's own object as the liquid it hit.
                    ExecuteEvents.Execute<IHatEventsHandler>(other.attachedRigidbody.gameObject, null, (x, y) => x.OnHitLiquid(gameObject));
                }
            }
        }
    }
}
