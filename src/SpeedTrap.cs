/*
 * Gives a speed boost once, at trigger time, to each living character within 0.8 units of the trap
 * horizontally, then turns off its particle emission until a reset turns it back on. Candidates
 * are all players plus NPC-tagged objects that carry a NetPlayer component.
 */
using UnityEngine;
using System.Collections.Generic;

namespace com.lordelix.TIAD {
    public class SpeedTrap : BaseFloorTrap {
        [SerializeField]
        private ParticleSystem[] particles;

        private float speedDistance = 0.8f;

        protected override void FloorTrapTriggered()
        {
            base.FloorTrapTriggered();

            // Only characters in range at this moment get the boost.
            ApplySpeed();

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

        protected void ApplySpeed()
        {
            List<GameObject> playersToCheck = new List<GameObject>(PlayerHelper.GetPlayers());

            foreach(GameObject npcEnemy in GameObject.FindGameObjectsWithTag(Tags.NPC))
            {
                playersToCheck.Add(npcEnemy);
            }

            foreach (GameObject player in playersToCheck)
            {
                // Objects without a NetPlayer component are skipped, even if tagged NPC.
                NetPlayer playerScript = player.GetComponent<NetPlayer>();

                if(playerScript != null)
                {

                    CharacterMovement charMove = player.GetComponent<CharacterMovement>();

                    if (charMove.Dead)
                        continue;
                    
                    float playerDistance = 0;
                    Vector3 playerPos = player.transform.position;
                    Vector3 trapPos = transform.position;
                    // Zeroing both heights gives a ground-plane distance; an offset of (0.6, 2,
                    // 0.6) measures about 0.85, outside the 0.8 range.
                    playerPos.y = trapPos.y = 0;
                    playerDistance = Vector3.Distance(playerPos, trapPos);
                
                    if (playerDistance < speedDistance)
                    {
                        ApplySpeedBoost(charMove);
                    }
                }
            }
        }

        private void ApplySpeedBoost(CharacterMovement charMove)
        {
            charMove.ApplySpeedBoost(12f);
        }
    }
}
