namespace com.lordelix.TIAD {
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Kills a character that touches it while Active, crediting the owner and type of the trap
    /// it belongs to. A character already inside when it becomes active is killed then.
    /// </summary>
    public class KillTouch : MonoBehaviour {
        bool active;
        readonly List<GameObject> touching = new List<GameObject>();

        public bool Active {
            get { return active; }
            set {
                var rising = value && !active;
                active = value;
                if (rising) {
                    touching.RemoveAll(c => c == null);
                    foreach (var character in touching.ToArray()) {
                        KillCharacter(character);
                    }
                }
            }
        }

        void OnTriggerEnter(Collider other) {
            var character = TriggerArea.GetCharacter(other);
            if (character == null) {
                return;
            }
            if (!touching.Contains(character)) {
                touching.Add(character);
            }
            if (active) {
                KillCharacter(character);
            }
        }

        void OnTriggerExit(Collider other) {
            var character = TriggerArea.GetCharacter(other);
            if (character != null) {
                touching.Remove(character);
            }
        }

        void KillCharacter(GameObject character) {
            var movement = character.GetComponent<CharacterMovement>();
            if (movement == null || movement.Dead) {
                return;
            }
            var trap = GetComponentInParent<BaseTrap>();
            movement.Kill(trap.Owner ? trap.Owner.gameObject : null, trap.TrapType);
        }
    }
}
