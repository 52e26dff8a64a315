/*
 * A mine trap that pops up a bomb model when triggered and, on the server, detonates once its fuse
 * runs out. The server picks a fuse between 0.5 and 0.7 seconds and streams it through Photon view
 * serialization. A trigger on one client is replayed on the others by RPC, so every copy runs the
 * same timer and animation.
 */
using DG.Tweening;
using UnityEngine;

namespace com.lordelix.TIAD {
    public class MineTrap : BaseBombTrap {

        [SerializeField]
        private AudioSource triggerSound;
        
        private float timer;
        private float fuseTime = 1f;

        public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
            // Base fields are written and read first, so fuseTime must stay in the same position
            // on both sides of the stream.
            base.OnPhotonSerializeView(stream, info);
            if (stream.isWriting) {
                stream.SendNext(fuseTime);
            } else {
                fuseTime = (float) stream.ReceiveNext();
            }
        }

        protected override void Start()
        {
            base.Start();

            if (this.isServer())
            {
                fuseTime = Random.Range(0.5f, .7f);
            }
        }
        
        public override void Trigger()
        {
            ApplyTrigger();
            
            // Applies the trigger locally, then targets Others only, so each client runs
            // ApplyTrigger exactly once.
            photonView.RPC("RPCTriggerMine", PhotonTargets.Others);
        }

        [PunRPC]
        void RPCTriggerMine()
        {
            ApplyTrigger();
        }

        void ApplyTrigger()
        {
            base.Trigger();
            
            // Resetting to zero makes the fuse count from this trigger.
            timer = 0f;

            triggerSound.Play();
            
            TriggerAnimation();
        }
        
        void TriggerAnimation()
        {
            bombModel.gameObject.SetActive(true);
            bombModel.localScale = Vector3.zero;
            // The bomb grows from zero to 0.05 over 0.25 seconds with a bounce.
            bombModel.DOScale(0.05f, 0.25f).SetEase(Ease.OutBounce);
        }

        public override void OnResetTrap()
        {
            base.OnResetTrap();
            
            bombModel.gameObject.SetActive(false);

            timer = 0f;
        }

        protected void Update()
        {
            if (triggered)
            {
                // Kept to find the frame on which timer first passes fuseTime.
                float lastTimerVal = timer;

                var time = Mathf.CeilToInt(fuseTime - timer);

                timer += Time.deltaTime;
                    
                // only explode this on the server
                if (this.isServer() && !GameController.Instance.IsReplayState() && timer > fuseTime && lastTimerVal <= fuseTime && !detonated && !explosionQueued)
                {
                    // Fires only on the frame where the timer crosses the fuse; with a 0.6 fuse, a
                    // step from 0.59 to 0.61 detonates and later frames do not. Non-server copies,
                    // replays and mines already detonated or queued are skipped.
                    Detonate();
                }
            }
        }
    }
}
