/*
 * Runs a countdown bomb: the server picks a random fuse of 5 to 15 seconds in Start and streams it
 * after the base trap fields. Starting or triggering the trap resets the timer, and Update then
 * advances it each frame, detonating on the server when the fuse runs out. It also shows the last
 * seconds on a text timer, swaps two flash images every third of a second and plays a tick whose
 * pitch rises as the end nears.
 */
namespace com.lordelix.TIAD {
    using UnityEngine;
    using UnityEngine.UI;

    public class BombTrap : BaseBombTrap {
        [SerializeField]
        Text bombTextTimer;
        [SerializeField]
        Image flashImage1;
        [SerializeField]
        Image flashImage2;
        [SerializeField]
        AudioSource tickSound;
        [SerializeField]
        GameObject canvasObject;
        [SerializeField]
        int startShowingCountdownAt = 5;
        float fuseTime = 1f;
        float timer;

        protected override void SetTrapTempVisible(bool visible) {
            base.SetTrapTempVisible(visible);
            // The countdown canvas is hidden and shown together with the renderers, so its text
            // stays hidden until the trap is revealed.
            canvasObject.SetActive(visible);
        }

        public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
            base.OnPhotonSerializeView(stream, info);
            if (stream.isWriting) {
                stream.SendNext(fuseTime);
            } else {
                fuseTime = (float) stream.ReceiveNext();
            }
        }

        protected override void Start() {
            base.Start();
            if (this.isServer()) {
                fuseTime = UnityEngine.Random.Range(5f, 15f);
            }
        }

        public override void OnTrapGameStart() {
            Trigger();
        }

        public override void Trigger() {
            base.Trigger();
            timer = 0f;
        }

        public override void OnResetTrap() {
            base.OnResetTrap();
            timer = 0f;
            bombTextTimer.text = string.Empty;
        }

        protected override void OnTrapPlaced() {
            base.OnTrapPlaced();
            // A yaw between 70 and 210 degrees flips the bomb model 180 degrees around z.
            var y = TrapRotation.eulerAngles.y;
            if (y > 70f && y < 210f) {
                bombModel.Rotate(0f, 0f, 180f);
            }
        }

        void FlipLights() {
            var a = flashImage1.color;
            flashImage1.color = flashImage2.color;
            flashImage2.color = a;
        }

        protected void Update() {
            if (triggered) {
                var oldTime = timer;
                // Example with fuseTime 7.3 and startShowingCountdownAt 5: at timer 2.8 the
                // ceiling is 5, so the text is blank; at timer 3.4 it is 4 and "04" shows; on
                // reaching 0 it shows "XXX".
                var oldCeil = Mathf.CeilToInt(fuseTime - timer);
                timer += Time.deltaTime;

                // Detonation happens only on the server, outside replay, and in the single frame
                // where the timer first passes the fuse time.
                if (this.isServer() && !GameController.Instance.IsReplayState() && timer > fuseTime && oldTime <= fuseTime &&
                    !detonated && !explosionQueued) {
                    Detonate();
                }

                var ceil = Mathf.CeilToInt(fuseTime - timer);
                if (ceil == 0) {
                    bombTextTimer.text = "XXX";
                } else if (ceil < startShowingCountdownAt) {
                    bombTextTimer.text = ceil.ToString("00");
                } else {
                    bombTextTimer.text = string.Empty;
                }

                // timer*3 changes its whole part every third of a second, so the lights alternate
                // at that rate.
                if ((int) (timer*3f) != (int) (oldTime*3f)) {
                    FlipLights();
                }

                if (tickSound != null && ceil != oldCeil && timer > oldTime) {
                    // Ticks play when the displayed second changes. With fuseTime 7.3 at timer
                    // 4.4, timeTillBomb is 7-4+1=4, so displayTime is 1 and the pitch is 1.05; at
                    // 5 it plays at pitch 1.0, and above 5 no tick plays.
                    var timeTillBomb = ((int) fuseTime) - (int) (timer) + 1;
                    var tickSoundPitch = 1.0f;
                    if (timeTillBomb < startShowingCountdownAt + 1) {
                        var displayTime = startShowingCountdownAt - timeTillBomb;
                        tickSoundPitch += 0.05f*displayTime;
                        tickSound.PlayWithPitch(tickSoundPitch);
                    }
                }
            }
        }
    }
}
