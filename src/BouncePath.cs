/*
 * Moves this trap back and forth between startPosition and endPosition with an endless yoyo
 * DOTween tween. The tween is kept in step with a shared clock. TrapGameStart starts the tween and
 * sets active. TrapReset kills it and parks the object at startPosition. While active, Update
 * wraps the tween position into one round trip and, unless SyncTime.IgnoreSyncing is set, snaps it
 * to SyncTime.CurrentTime. Over Photon, the writer sends both endpoints and the active flag;
 * readers restart or stop the tween only when that flag changes.
 */
using UnityEngine;
using DG.Tweening;

namespace com.lordelix.TIAD
{
	public class BouncePath : BaseTrap
	{
        public Vector3 startPosition = Vector3.zero;
        public Vector3 endPosition = Vector3.zero;

        [SerializeField]
        private float time;

        [SerializeField]
        private Ease easeType = Ease.InOutSine;

        [SerializeField]
        private float netSnapThreshold = 0.01f;
        private float resyncTimer = 0.5f;

        private bool active = false;

        private Tween tween;

        public override bool DontDestroy { get { return true; } }
        
        private void Update()
        {
            if(tween != null && active)
            {
                // tween time is twice the duration - reset after hitting flip point
                if (tween.fullPosition > time * 2.0f)
                {
                    // Example: time 2 gives a 4 s round trip, so a fullPosition of 4.3 becomes
                    // 0.3.
                    tween.fullPosition -= time * 2.0f;
                }

                if (!SyncTime.IgnoreSyncing)
                {
                    ReSync(SyncTime.CurrentTime);
                }
            }
        }

        private void ReSync(float serverValue)
        {
            if (tween == null)
                return;

            float currentValue = tween.fullPosition;
            // Example with threshold 0.01: server 1.50 against local 1.495 differs by 0.005, so
            // nothing changes; local 1.48 differs by 0.02 and jumps to 1.50.
            if (Mathf.Abs(serverValue - currentValue) >= netSnapThreshold)
            {
                tween.fullPosition = serverValue;
            }
        }

        protected override void TrapReset()
        {
            base.TrapReset();

            DG.Tweening.DOTween.Kill(transform);
            transform.position = startPosition;

            active = false;
        }

        protected override void TrapGameStart()
        {
            base.TrapGameStart();

            StartTween();

            active = true;
        }

        private void StartTween()
        {
            // A zero vector at either end counts as unset, so no tween starts and the object stays
            // where it is.
            if(startPosition == Vector3.zero || endPosition == Vector3.zero)
            {
                return;
            }
            
            transform.position = startPosition;
            // Loops -1 means forever; each leg, start to end or back, lasts time seconds.
            tween = transform.DOMove(endPosition, time).SetLoops(-1, LoopType.Yoyo).SetEase(easeType);
        }

        // always reset regardless of stage.
        public override void OnDisableTrap()
        {
            // Only kills the tween; active and position are left as they are.
            DG.Tweening.DOTween.Kill(transform);
        }

        public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            base.OnPhotonSerializeView(stream, info);
            
            if(stream.isWriting)
            {
                // Receivers read in this same order: start, end, active.
                stream.SendNext(startPosition); 
                stream.SendNext(endPosition); 
                stream.SendNext(active);                
            }
            else
            {
                startPosition = (Vector3)stream.ReceiveNext();
                endPosition = (Vector3)stream.ReceiveNext();
                bool newActive = (bool)stream.ReceiveNext();
                // Receiving the same flag again leaves a running tween untouched, so it is not
                // restarted on every serialize.
                if(newActive != active)
                {
                    active = newActive;
                    DOTween.Kill(transform);
                    if (active)
                    {
                        StartTween();
                    }
                }
                if(!active)
                {
                    // While inactive, each received update pins the object to the latest
                    // startPosition.
                    transform.position = startPosition;   
                }
            }
        }
    }
}
