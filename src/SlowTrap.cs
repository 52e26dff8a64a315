/*
 * When triggered, grows a goo layer over a quarter second and hides any foliage, and a reset
 * removes the goo and restores the foliage. Update also runs every frame and slows each living
 * character whose horizontal distance to the trap is under 0.8.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

namespace com.lordelix.TIAD {
    public class SlowTrap : BaseFloorTrap {

        [SerializeField]
        private Transform gooLayer;
        
        [SerializeField]
        private float slowDuration = 1.5f;

        private float slowDistance = 0.8f;

        protected override void FloorTrapTriggered()
        {
            base.FloorTrapTriggered();

            gooLayer.gameObject.SetActive(true);

            // Starts at zero width and depth while keeping the current height, then springs out to
            // 1 with an OutBack ease; a goo of height 0.1 goes from (0, 0.1, 0) to (1, 0.1, 1).
            gooLayer.localScale = new Vector3(0f, gooLayer.localScale.y, 0f);
            
            gooLayer.DOScale(new Vector3(1f, gooLayer.localScale.y, 1f), 0.25f).SetEase(Ease.OutBack);

            if (foliageTransform != null)
            {
                foliageTransform.gameObject.SetActive(false);
            }
        }

        protected override void TrapReset()
        {
            base.TrapReset();

            gooLayer.gameObject.SetActive(false);

            if (foliageTransform != null)
            {
                foliageTransform.gameObject.SetActive(true);
            }
        }

        protected override void Update()
        {
            base.Update();

            // The candidate list is rebuilt every frame from all players plus NPC-tagged objects,
            // and only those with a NetPlayer component are checked.
            List<GameObject> playersToCheck = new List<GameObject>(PlayerHelper.GetPlayers());

            foreach(GameObject npcEnemy in GameObject.FindGameObjectsWithTag(Tags.NPC))
            {
                playersToCheck.Add(npcEnemy);
            }

            foreach(GameObject player in playersToCheck)
            {
                NetPlayer playerScript = player.GetComponent<NetPlayer>();

                if(playerScript != null)
                {

                    CharacterMovement charMove = player.GetComponent<CharacterMovement>();

                    if (charMove.Dead)
                        continue;
                    
                    float playerDistance = 0;
                    Vector3 playerPos = player.transform.position;
                    Vector3 trapPos = transform.position;
                    // Height is ignored, so a character above or below the trap still counts if it
                    // is within 0.8 units horizontally.
                    playerPos.y = trapPos.y = 0;
                    playerDistance = Vector3.Distance(playerPos, trapPos);
                
                    if (playerDistance < slowDistance)
                    {

                        // Called again on every frame the character stays in range.
                        SlowCharacter(charMove);
                    }
                }
            }
        }

        private void SlowCharacter(CharacterMovement charMove)
        {
            charMove.ApplySlow(5);
        }
    }
}
