/*
 * Trapdoor trap that opens and closes its floor on a repeating, clock-synced cycle. Trigger, also
 * called from TrapGameStart, starts FireCycle. After initialFireDelay, FireCycle alternates
 * OpenTrap and CloseTrap around WaitForSyncTime waits, and those two only set shouldBeOpen. Update
 * then plays the door tween and sound and toggles floorCollider to match, and the collider's
 * enabled state is the record of whether the doors are open. A close is held back up to 0.8 s
 * while characters stand in blockedTriggerArea. TrapReset stops the cycle and restores closed
 * doors.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

namespace com.lordelix.TIAD
{
    public class TimedPitTrap : ClearFloorTrap
    {
        [SerializeField]
        private Collider floorCollider;

        [SerializeField]
        private Transform leftDoorTransform;
        [SerializeField]
        private Transform rightDoorTransform;

        [SerializeField]
        private TriggerArea blockedTriggerArea = null;

        [SerializeField]
        private float refireTime = 1.0f;

        [SerializeField]
        private AudioSource openSound;
        [SerializeField]
        private AudioSource closeSound;

        private bool firing = false;
        private Coroutine fireCycle = null;

        /// <summary>
        /// Closed and open door poses; each animation first snaps to its starting pose, then adds
        /// 80 degrees about local Y, so the tween always starts from a known rotation.
        /// </summary>
        private Quaternion leftStartingRotation = Quaternion.Euler(270.0f, 0.0f, 0.0f);
        private Quaternion rightStartingRotation = Quaternion.Euler(270.0f, 180.0f, 0.0f);
        private Quaternion leftOpenRotation = Quaternion.Euler(350.0f, 270.0f, 90.0f);
        private Quaternion rightOpenRotation = Quaternion.Euler(350.0f, 90.0f, 90.0f);

        /// <summary>
        /// Chosen on the master and copied to every client by buffered RPC so all clients offset
        /// the cycle alike.
        /// </summary>
        private float initialFireDelay;

        /// <summary>
        /// Written by the coroutine and read each frame by Update, which does the visible work.
        /// </summary>
        private bool shouldBeOpen = false;

        // To swap the trap colours of the door texture
        [SerializeField]
        protected MeshRenderer[] doorColourSwapMeshRenderers;

        protected override void Start()
        {
            base.Start();

            // randomize start time
            if (PhotonNetwork.isMasterClient)
            {
                // The range is 0 up to refireTime; refireTime 1 might give 0.37.
                initialFireDelay = Random.Range(0.0f, refireTime);
            }

            if (this.isServer())
            {
                // AllBuffered also delivers the value to clients that join later.
                photonView.RPC("RpcSetInitialFireDelay", PhotonTargets.AllBuffered, initialFireDelay);
            }
        }

        [PunRPC]
        private void RpcSetInitialFireDelay(float initialFireDelay)
        {
            this.initialFireDelay = initialFireDelay;
        }

        private IEnumerator FireCycle(float initialFireDelay)
        {
            // This wait is local and happens only once; after it the loop uses WaitForSyncTime.
            yield return new WaitForSeconds(initialFireDelay);

            while (firing)
            {
                OpenTrap();
                // Both waits pass the same arguments, refireTime, twice refireTime and the negated
                // delay; the close wait adds only the trailing true.
                yield return new WaitForSyncTime(refireTime, refireTime + refireTime, -initialFireDelay);

                CloseTrap();
                yield return new WaitForSyncTime(refireTime, refireTime + refireTime, -initialFireDelay, true);
            }
        }

        private void OpenTrap()
        {
            shouldBeOpen = true;
            // Each open gives the coming close a fresh 0.8 s allowance for blocking characters.
            blockedWaitTime = 0.0f;
        }

        private void CloseTrap()
        {
            shouldBeOpen = false;
        }

        private bool DoorsOpen
        {
            // A disabled floor collider means open; Update relies on this so each animation plays
            // only once per change.
            get { return !floorCollider.enabled; }
        }

        private void OpenTrapDoorsAnimation()
        {
            leftDoorTransform.localRotation = leftStartingRotation;
            rightDoorTransform.localRotation = rightStartingRotation;

            leftDoorTransform.DOLocalRotate(new Vector3(0.0f, -80.0f, 0.0f), 0.25f, RotateMode.LocalAxisAdd).SetEase(Ease.OutBounce);
            rightDoorTransform.DOLocalRotate(new Vector3(0.0f, -80.0f, 0.0f), 0.25f, RotateMode.LocalAxisAdd).SetEase(Ease.OutBounce);

            // Turning the floor collider off is what lets characters drop through.
            floorCollider.enabled = false;

            if(openSound)
            {
                openSound.Play();
            }
        }

        /// <summary>
        /// Seconds the current close has been delayed by characters standing on the doors.
        /// </summary>
        private float blockedWaitTime = 0.0f;

        private void CloseTrapDoorsAnimation()
        {
            leftDoorTransform.localRotation = leftOpenRotation;
            rightDoorTransform.localRotation = rightOpenRotation;

            rightDoorTransform.DOLocalRotate(new Vector3(0.0f, 80.0f, 0.0f), 0.25f, RotateMode.LocalAxisAdd).SetEase(Ease.InOutSine);
            leftDoorTransform.DOLocalRotate(new Vector3(0.0f, 80.0f, 0.0f), 0.25f, RotateMode.LocalAxisAdd).SetEase(Ease.InOutSine);
            
            floorCollider.enabled = true;

            if (closeSound)
            {
                closeSound.Play();
            }
        }

        private void Update()
        {
            if(firing)
            {
                // locally handle opening/closing animation - doesn't need network sync
                if(shouldBeOpen && !DoorsOpen)
                {
                    OpenTrapDoorsAnimation();
                }
                else if(!shouldBeOpen && DoorsOpen)
                {
                    // try not to close on blocking player objects
                    if(blockedTriggerArea.ContainedCharacters.Count > 0 && blockedWaitTime < 0.8f)
                    {
                        // Example: at 60 fps someone standing on the doors holds them open for
                        // about 48 frames before they close anyway.
                        blockedWaitTime += Time.deltaTime;
                    }
                    else
                    {
                        CloseTrapDoorsAnimation();
                    }
                }
            }
        }

        public override void Trigger()
        {
            base.Trigger();

            // A running cycle is left alone, so repeated triggers do not reset its timing.
            if (!firing)
            {
                firing = true;
                // Stops any leftover coroutine so only one cycle runs at a time.
                if (fireCycle != null)
                    StopCoroutine(fireCycle);

                fireCycle = StartCoroutine(FireCycle(initialFireDelay));
            }
        }

         protected override void TrapReset()
        {
            base.TrapReset();

            // Clearing firing also stops Update's door handling.
            firing = false;
            if (fireCycle != null)
                StopCoroutine(fireCycle);

            shouldBeOpen = false;
            // With the collider on, DoorsOpen reads false and the doors count as closed.
            floorCollider.enabled = true;

            // Kills running door tweens before snapping back, so they don't keep rotating from the
            // reset pose.
            DOTween.Kill(leftDoorTransform);
            DOTween.Kill(rightDoorTransform);

            leftDoorTransform.localRotation = leftStartingRotation;
            rightDoorTransform.localRotation = rightStartingRotation;
        }

        protected override void TrapGameStart()
        {
            base.TrapGameStart();

            Trigger();
        }

        // To swap the trap colours of the door texture
        protected override void SetOwnerTrapColours(Color mainColour)
        {
            base.SetOwnerTrapColours(mainColour);
            
            // One copy of the first renderer's second material slot is tinted and shared by all
            // door renderers.
            Material newMaterial = null;
            foreach(MeshRenderer meshRenderer in doorColourSwapMeshRenderers)
            {
                if(newMaterial == null)
                {
                    newMaterial = new Material(meshRenderer.materials[1]);
                    newMaterial.color = mainColour;
                }
                // Renderer.materials returns a copy of the array, so it is edited and then
                // assigned back.
                Material[] newMaterials = meshRenderer.materials;
                newMaterials[1] = newMaterial;
                meshRenderer.materials = newMaterials;
            }
        }
    }
}
