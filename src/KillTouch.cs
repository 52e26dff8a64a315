namespace com.lordelix.TIAD {
    using UnityEngine;

    /// <summary>
    /// Kills a character that touches it while Active, crediting the owner and type of the trap
    /// it belongs to. A character already inside when it becomes active is killed then.
    /// </summary>
    public class KillTouch : TriggerArea {
        [SerializeField]
        bool active;

        public bool Active {
            get { return active; }
            set {
                var rising = value && !active;
                active = value;
                if (rising) {
                    foreach (var character in ContainedCharacters.ToArray()) {
                        KillCharacter(character);
                    }
                }
            }
        }

        protected override void OnTriggerEnter(Collider other) {
            base.OnTriggerEnter(other);
            var character = GetCharacter(other);
            if (active && character != null) {
                KillCharacter(character);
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
