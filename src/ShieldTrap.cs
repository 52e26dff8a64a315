/*
 * When triggered, gives a shield once to each living character within 0.8 units of the trap on the
 * ground plane, then stops its particle emission until a reset turns it back on. Candidates are
 * all players plus objects tagged as NPCs.
 */
using UnityEngine;
using System.Collections.Generic;

namespace com.lordelix.TIAD {
    public class ShieldTrap : BaseFloorTrap {
        [SerializeField]
        private ParticleSystem[] particles;

        private float applyDistance = 0.8f;

        protected override void FloorTrapTriggered()
        {
            base.FloorTrapTriggered();

            // Only characters in range at this moment are checked.
            ApplyShield();

            foreach (var particle in particles)
            {
                var emission = particle.emission;
                // Turning emission off stops new particles, while those already emitted play out.
                emission.enabled = false;
            }
        }

        protected override void TrapReset()
        {
            base.TrapReset();

            foreach (var particle in particles)
            {
                var emission = particle.emission;
                emission.enabled = true;
            }
        }

        protected void ApplyShield()
        {
            List<GameObject> playersToCheck = new List<GameObject>(PlayerHelper.GetPlayers());

            foreach(GameObject npcEnemy in GameObject.FindGameObjectsWithTag(Tags.NPC))
            {
                playersToCheck.Add(npcEnemy);
            }

            foreach (GameObject player in playersToCheck)
            {
                NetPlayer playerScript = player.GetComponent<NetPlayer>();

                // Objects without a NetPlayer component are skipped, even if tagged NPC.
                if(playerScript != null)
                {

                    CharacterMovement charMove = player.GetComponent<CharacterMovement>();

                    if (charMove.Dead)
                        continue;
                    
                    float playerDistance = 0;
                    Vector3 playerPos = player.transform.position;
                    Vector3 trapPos = transform.position;
                    // Zeroing both heights measures only horizontal distance; a character offset
                    // by (0.5, 3, 0.5) is about 0.71 away and gets shielded.
                    playerPos.y = trapPos.y = 0;
                    playerDistance = Vector3.Distance(playerPos, trapPos);
                
                    if (playerDistance < applyDistance)
                    {
                        ShieldCharacter(charMove);
                    }
                }
            }
        }

        private void ShieldCharacter(CharacterMovement charMove)
        {
            charMove.ApplyShield();
        }
    }
}
