namespace com.lordelix.TIAD {
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Keeps the characters standing inside this trigger.
    /// </summary>
    public class TriggerArea : MonoBehaviour {
        readonly List<GameObject> containedCharacters = new List<GameObject>();

        public List<GameObject> ContainedCharacters {
            get {
                // Destroyed characters never send an exit, so they are dropped here.
                containedCharacters.RemoveAll(c => c == null);
                return containedCharacters;
            }
        }

        /// <summary>
        /// The character a collider belongs to (its rigidbody's object, like the other trigger
        /// scripts), or null when it isn't a character.
        /// </summary>
        public static GameObject GetCharacter(Collider other) {
            var go = other.attachedRigidbody != null ? other.attachedRigidbody.gameObject : other.gameObject;
            return Tags.IsCharacter(go) ? go : null;
        }

        protected virtual void OnTriggerEnter(Collider other) {
            var character = GetCharacter(other);
            if (character != null && !containedCharacters.Contains(character)) {
                containedCharacters.Add(character);
            }
        }

        void OnTriggerExit(Collider other) {
            var character = GetCharacter(other);
            if (character != null) {
                containedCharacters.Remove(character);
            }
        }
    }
}
