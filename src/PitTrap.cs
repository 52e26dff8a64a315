/*
 * A floor trap that, after its trigger delay, sinks the floor piece slightly, opens by disabling
 * its collider and playing a sound, then shrinks the piece away. The timeline runs in a stored
 * coroutine so TrapReset can stop it midway and put the floor back in its rest pose. Subclasses
 * extend OnFloorTrapOpened to add effects at the moment of opening.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace com.lordelix.TIAD {
    public class PitTrap : BaseFloorTrap {
        
        [SerializeField]
        protected float dropDownAmount = .035f;
        [SerializeField]
        protected float dropTime = .1f;
        [SerializeField]
        protected float moveTime = .3f;
        [SerializeField]
        protected Transform floorTransform;

        [SerializeField]
        protected AudioSource disappearSound;
        
        [SerializeField]
        protected Collider trapCollider;
        
        private Coroutine triggeredCoroutine;

        protected override void FloorTrapTriggered()
        {
            base.FloorTrapTriggered();

            // Stored so a reset during the timeline can stop it.
            triggeredCoroutine = StartCoroutine(TriggerCoroutine());
        }

        /// <summary>
        /// Timeline: wait triggerDelay, sink by dropDownAmount over dropTime, open, then shrink to
        /// zero over moveTime. With defaults that is 0.035 below the rest pose in 0.1s, then a
        /// 0.3s shrink.
        /// </summary>
        IEnumerator TriggerCoroutine()
        {
            yield return new WaitForSeconds(triggerDelay);

            // The target is relative to the current height, so the floor drops by dropDownAmount
            // from wherever it sits.
            floorTransform.DOLocalMoveY(floorTransform.localPosition.y - dropDownAmount, dropTime);

            yield return new WaitForSeconds(dropTime);

            // The subclass hook runs here, after the sink finishes and before the shrink starts.
            OnFloorTrapOpened();
            
            floorTransform.DOScale(Vector3.zero, moveTime);
            yield return new WaitForSeconds(moveTime);
        }

        public virtual void OnFloorTrapOpened()
        {
            // Either reference may be unset, and each step is skipped if it is.
            if (trapCollider != null)
            {
                trapCollider.enabled = false;
            }
            
            if (disappearSound != null)
            {
                disappearSound.Play();    
            }
        }
        
        protected override void TrapReset()
        {
            base.TrapReset();

            if (triggeredCoroutine != null)
            {
                StopCoroutine(triggeredCoroutine);
                triggeredCoroutine = null;
            }
            
            // Tweens are killed before the pose is set so an unfinished sink or shrink cannot
            // overwrite it; the floor returns to y -0.4 at full scale.
            floorTransform.DOKill();
            floorTransform.localPosition = new Vector3(0, -0.4f, 0);
            floorTransform.localScale = new Vector3(1f, 1f, 1f);
            
            if (trapCollider != null)
            {
                trapCollider.enabled = true;
            }
        }
        
    }
}
