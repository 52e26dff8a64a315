/*
 * Spike trap that raises and lowers a spike transform on a repeating, clock-synced cycle. Its
 * KillTouch is armed only while the spikes are raised. The server picks a random start delay below
 * refireTime and sends it by buffered RPC. Trigger, called from TrapGameStart, starts FireCycle,
 * which waits that delay and then alternates OpenTrap and CloseTrap between WaitForSyncTime waits.
 * TrapReset stops the cycle, kills the tween, restores startingScale and disarms the spikes.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

namespace com.lordelix.TIAD
{
    public class TimedSpikes : BaseTrap
    {
        [SerializeField]
        private Transform spikeTransform;

        [SerializeField]
        private float refireTime = 1.0f;
        [SerializeField]
        private float retractTime = 1.0f;

        [SerializeField]
        private AudioSource openSound;
        [SerializeField]
        private AudioSource closeSound;

        [SerializeField]
        private Vector3 startingScale;

        [SerializeField]
        private KillTouch killTouch;

        private bool firing = false;
        private Coroutine fireCycle = null;

        private float initialFireDelay;

        protected override void Start()
        {
            base.Start();   

            if (this.isServer())
            {
                // Each client keeps the received value, so all run the same offset.
                photonView.RPC("RpcSetInitialFireDelay", PhotonTargets.AllBuffered, Random.Range(0.0f, refireTime));
            }
        }

        [PunRPC]
        private void RpcSetInitialFireDelay(float initialFireDelay)
        {
            this.initialFireDelay = initialFireDelay;
        }

        private IEnumerator FireCycle(float initialFireDelay)
        {
            yield return new WaitForSeconds(initialFireDelay);

            while (firing)
            {
                OpenTrap();
                // Both waits pass retractTime, retractTime plus refireTime and the negated delay;
                // only the close wait adds the trailing true.
                yield return new WaitForSyncTime(retractTime, retractTime + refireTime, -initialFireDelay);

                CloseTrap();
                yield return new WaitForSyncTime(retractTime, retractTime + refireTime, -initialFireDelay, true);
            }
        }

        private void OpenTrap()
        {
            Vector3 newScale = spikeTransform.localScale;
            // Only Y changes: 0.15 raised against 0.005 lowered, with X and Z kept as they are.
            newScale.y = 0.15f;

            // Armed as the raise tween begins, not once it finishes.
            killTouch.Active = true;

            spikeTransform.DOScale(newScale, 0.25f).SetEase(Ease.OutBounce);

            if(openSound)
            {
                openSound.Play();
            }
        }

        private void CloseTrap()
        {
            Vector3 newScale = spikeTransform.localScale;
            newScale.y = 0.005f;

            // Disarmed as soon as lowering begins.
            killTouch.Active = false;

            spikeTransform.DOScale(newScale, 0.25f).SetEase(Ease.InSine);

            if(closeSound)
            {
                closeSound.Play();
            }
        }

        public override void Trigger()
        {
            base.Trigger();

            // A running cycle is left alone, so repeated triggers keep the current timing.
            if (!firing)
            {
                firing = true;
                if (fireCycle != null)
                    StopCoroutine(fireCycle);

                fireCycle = StartCoroutine(FireCycle(initialFireDelay));
            }
        }

        protected override void TrapReset()
        {
            base.TrapReset();

            firing = false;
            if (fireCycle != null)
                StopCoroutine(fireCycle);

            DOTween.Kill(spikeTransform);
            // Resets to the inspector's startingScale rather than the 0.005 lowered height.
            spikeTransform.localScale = startingScale;
            killTouch.Active = false;
        }

        protected override void TrapGameStart()
        {
            base.TrapGameStart();

            Trigger();
        }
    }
}
