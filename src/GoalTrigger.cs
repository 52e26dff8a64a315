/*
 * Passes a character that enters the goal's trigger to its CharacterMovement.Finish along with
 * this goal, and plays the optional goal particles and sound on request.
 */
using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// The goal tile: a character entering it finishes the level.
    /// </summary>
    public class GoalTrigger : MonoBehaviour
    {
        [SerializeField]
        private ParticleSystem goalEffect;
        [SerializeField]
        private AudioSource goalSound;

        private void OnTriggerEnter(Collider other)
        {
            var character = TriggerArea.GetCharacter(other);
            // A collider with no character, or a character without CharacterMovement, is ignored.
            var movement = character != null ? character.GetComponent<CharacterMovement>() : null;
            if (movement != null)
            {
                movement.Finish(this);
            }
        }

        public void PlayGoalEffect()
        {
            // Either field may be left unassigned in the inspector; each plays only when it is
            // set.
            if (goalEffect != null)
            {
                goalEffect.Play();
            }
            if (goalSound != null)
            {
                goalSound.Play();
            }
        }
    }
}
