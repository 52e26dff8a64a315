/*
 * A hidden platform that grows in when triggered and shrinks away one second after UnTrigger. The
 * open flag blocks re-triggering while the platform is out. Each show or hide first stops the
 * pending hide coroutine and kills running tweens, so the latest call wins. Hiding goes through an
 * RPC to all clients, and on placement the owner of a hidden trap who has authority sees it
 * briefly before it vanishes.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

namespace com.lordelix.TIAD {
    
    public class SecretPlatformTrap : BaseFloorTrap {
        
        /// <summary>
        /// Only X and Z differ between the two scales; the height stays 0.2 throughout.
        /// </summary>
        private Vector3 fullScale = new Vector3(1f, 0.2f, 1f);
        private Vector3 hiddenScale = new Vector3(0f, 0.2f, 0f);
        
        [SerializeField]
        protected float moveTime = .3f;
        [SerializeField]
        protected Transform floorTransform;
        [SerializeField]
        protected Collider trapCollider;

        [SerializeField]
        private AudioSource appearSound;
        
        [SerializeField]
        private AudioSource disappearSound;
        
        private Coroutine triggeredCoroutine;

        private bool open = false;

        protected override void FloorTrapTriggered()
        {
            base.FloorTrapTriggered();

            OnFloorTrapOpened();
        }

        protected override bool InternalCanTrigger()
        {
            // Returns false while the platform is shown, so it can't be triggered again until it
            // hides.
            return !open;
        }

        public override void UnTrigger()
        {
            // Sent to every client including this one, so all copies start the delayed hide.
            photonView.RPC("RpcHideFloor", PhotonTargets.All);
        }

        public void OnFloorTrapOpened()
        {
            ShowFloor();
        }
        
        protected override void TrapReset()
        {
            base.TrapReset();

            open = false;

            floorTransform.DOKill();
            
            floorTransform.localScale = hiddenScale;
        }
        
        [PunRPC]
        void RpcHideFloor()
        {
            if (triggeredCoroutine != null)
            {
                StopCoroutine(triggeredCoroutine);
                triggeredCoroutine = null;
            }

            // Replaces any hide already waiting, so the one-second delay restarts from this call.
            triggeredCoroutine = StartCoroutine(HideFloor());
        }

        void ShowFloor()
        {
            // Stops a pending hide so it can't shrink the platform just after it appears.
            if (triggeredCoroutine != null)
            {
                StopCoroutine(triggeredCoroutine);
                triggeredCoroutine = null;
            }
            
            open = true;
            floorTransform.DOKill();
            floorTransform.DOScale(fullScale, moveTime);

            if (appearSound)
            {
                appearSound.Play();
            }
        }

        IEnumerator HideFloor()
        {
            // During this wait, open stays true and the platform stays shown.
            yield return new WaitForSeconds(1f);

            open = false;

            floorTransform.DOKill();
            floorTransform.DOScale(hiddenScale, moveTime);
            
            if (disappearSound)
            {
                disappearSound.Play();
            }
        }

        protected override void OnTrapPlaced() 
        {
            base.OnTrapPlaced();

            if (trapData.Hidden)
            {
                // The owner with game authority, outside local multiplayer, sees the platform for
                // one second before it hides; everyone else gets it hidden at once.
                if (Owner != null && Owner.HasGameAuthority() && !GameController.IsLocalMultiplayer)
                {
                    triggeredCoroutine = StartCoroutine(HideFloor());
                }
                else
                {
                    floorTransform.localScale = hiddenScale;
                }
            }
        }

        public override void RemoveTrap(bool replaceFloor = false, bool animate = true)
        {
            // Always passes false for replaceFloor, whatever the caller asked for.
            base.RemoveTrap(false, animate);
        }
    }
}
