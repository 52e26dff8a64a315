namespace com.lordelix.TIAD {
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Base for traps a character steps on. A character in the trigger fires the trap whenever it
    /// can trigger (CanTrigger → Trigger → FloorTrapTriggered); the last one leaving calls
    /// UnTrigger.
    /// </summary>
    public abstract class BaseFloorTrap : BaseTrap {
        [SerializeField]
        protected float triggerDelay;
        [SerializeField]
        protected Transform foliageTransform;

        readonly List<GameObject> standingCharacters = new List<GameObject>();

        protected void OnTriggerEnter(Collider other) {
            var character = TriggerArea.GetCharacter(other);
            if (character != null && !standingCharacters.Contains(character)) {
                standingCharacters.Add(character);
            }
        }

        protected void OnTriggerExit(Collider other) {
            var character = TriggerArea.GetCharacter(other);
            if (character != null && standingCharacters.Remove(character) && standingCharacters.Count == 0) {
                UnTrigger();
            }
        }

        protected virtual void Update() {
            standingCharacters.RemoveAll(c => c == null);
            // Checked every frame, so a character still standing here fires the trap again once
            // it can trigger (e.g. a secret platform that has started to hide).
            if (standingCharacters.Count > 0 && CanTrigger()) {
                Trigger();
            }
        }

        public override void Trigger() {
            base.Trigger();
            FloorTrapTriggered();
        }

        /// <summary>
        /// Subclasses open, boost, shield or slow here.
        /// </summary>
        protected virtual void FloorTrapTriggered() {
        }
    }
}
