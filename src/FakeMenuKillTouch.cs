/*
 * On collision, kills a fake player that is currently on screen by playing its bleed and kill
 * effects, handing it to physics and, if set, dismembering it through an event.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
    public class FakeMenuKillTouch : MonoBehaviour
    {
        [SerializeField] private bool decapitate;

        protected void OnCollisionEnter(Collision collision)
        {
            // Collision messages reach disabled scripts too; disabled means retracted.
            if (enabled)
            {
                OnTouchedObject(collision.gameObject);
            }
        }

        /// <summary>
        /// Subclasses may override this; the enabled check has already been made in
        /// OnCollisionEnter.
        /// </summary>
        protected virtual void OnTouchedObject(GameObject collidedObject)
        {
            var player = collidedObject.GetComponent<FakePlayerMovement>();
            // IsVisible is true when any of the player's renderers is seen by a camera, so
            // off-screen players are left alone.
            if (player != null && player.IsVisible())
            {
                // PlayerFX is present here because FakePlayerMovement requires it.
                var fx = collidedObject.GetComponent<PlayerFX>();
                fx.BleedFX();
                fx.OnKill();

                player.Killed();

                if (decapitate)
                {
                    ExecuteEvents.Execute<ICharacterDismemberHandler>(collidedObject, null, (x, y) => { x.ApplyDismemberment(); });
                }
            }
        }
    }
}
