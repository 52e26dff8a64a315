namespace com.lordelix.TIAD {
    using UnityEngine;

    /// <summary>
    /// Stand-in for a character's effects (blood, death burst, severed head). Particles and limbs
    /// aren't rendered here, so it keeps their state for others to read.
    /// </summary>
    public class PlayerFX : MonoBehaviour, ICharacterDismemberHandler {
        public bool Bleeding { get; private set; }
        public bool Killed { get; private set; }
        public bool HeadAttached { get; private set; } = true;

        public void BleedFX() {
            Bleeding = true;
        }

        public void OnKill() {
            Killed = true;
        }

        public void OnRespawn() {
            Bleeding = false;
            Killed = false;
        }

        public void ResetLimbs() {
            HeadAttached = true;
        }

        public void ApplyDismemberment() {
            HeadAttached = false;
        }
    }
}
