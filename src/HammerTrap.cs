/*
 * Runs a hammer trap that, once triggered, cycles through four quarter-turns and flings the hammer
 * before each turn unless a wall lies ahead. The master client randomizes the first-fire delay,
 * and the server pushes it to every client by buffered RPC so each copy schedules the same cycle.
 * FireCycle loops while firing is true; Trigger starts it, and TrapReset stops it and restores the
 * rotator. AnimateGroundHit and PlayWooshSound are public hooks that spawn the floor impact effect
 * and play sounds.
 */
using System;
using System.Collections;
using UnityEngine;
using DG.Tweening;

namespace com.lordelix.TIAD {
    public class HammerTrap : ClearFloorTrap {
        
        [SerializeField]
        private Transform rotator;
        [SerializeField]
        private Animator animator;
        [SerializeField]
        private AudioSource hitSound;
        [SerializeField]
        private AudioSource wooshSound;
        [SerializeField]
        private float refireTime = 1f;
        [SerializeField]
        private float rotateSpeed;
        [SerializeField]
        private ParticleSystem floorHitTemplate;
        [SerializeField]
        private Transform[] hitLocations;
        [SerializeField]
        private Transform hitTransform;
        [SerializeField]
        private Transform wallCheckTransform;

        [SerializeField]
        private float initialFireDelay = 1f;
        
        /// <summary>
        /// Keeps FireCycle's outer loop running and stops Trigger from starting a second cycle
        /// while one is active.
        /// </summary>
        private bool firing = false;
        
        /// <summary>
        /// Kept so Trigger and TrapReset can stop the running cycle.
        /// </summary>
        private Coroutine fireCycle;

        [SerializeField]
        protected MeshRenderer[] hammerColourSwapMeshRenderers;

        /// <summary>
        /// The Y angle is read once in Start, and each turn targets this angle plus a fixed
        /// multiple of 90, not the rotator's current angle.
        /// </summary>
        private float hammerRotatorStartingRot;

        protected override void Start()
        {
            base.Start();

            if (PhotonNetwork.isMasterClient)
            {
                // Adds a random part of one refire period; with refireTime 1, the default delay of
                // 1 becomes a value between 1 and 2 seconds.
                initialFireDelay += UnityEngine.Random.Range(0f, refireTime);
            }
            
            hammerRotatorStartingRot = rotator.localRotation.eulerAngles.y;
            
            if (this.isServer())
            {
                // AllBuffered keeps the call stored, so clients that join later also receive the
                // delay.
                photonView.RPC("RpcSetInitialFireDelay", PhotonTargets.AllBuffered, initialFireDelay);
            }
        }

        [PunRPC]
        void RpcSetInitialFireDelay(float initialFireDelay)
        {
            this.initialFireDelay = initialFireDelay;
        }

        IEnumerator FireCycle(float initialFireDelay)
        {
            // The cycle does nothing before this wait, so the rotation reset that TrapGameStart
            // makes right after Trigger is not overridden.
            yield return new WaitForSeconds(initialFireDelay);

            while (firing)
            {
                // the loop synced actions are slightly hacky - syncing 'locally' is a bit strange.
                // I'm offsetting the server's delays unnecessarily some of the time to sync it.
                
                int i = 0;
                // Each outer pass makes four steps, and newRotation is rebuilt from the starting
                // angle each time, giving targets of start+90, +180, +270 and +360.
                while (i < 4)
                {
                    int indexOffset = i + 1;

                    if (!CheckForWall())
                    {
                        FlingHammer();
                    }
                    float newRotation = hammerRotatorStartingRot;

                    // Across the four steps, the first wait's offset is 1, 3, 5 and 7 times
                    // refireTime, always with an 8-refire period and the negated initial delay as
                    // the third argument.
                    yield return new WaitForSyncTime(refireTime * (indexOffset + i), refireTime * 8f, -initialFireDelay);

                    newRotation += 90f * indexOffset;

                    Rotate(newRotation);

                    bool endOfLoop = i == 3;
                    // The second wait's offset is 2, 4 and 6 times refireTime, and on the fourth
                    // step it is 6.5 times refireTime with the end-of-loop flag set.
                    yield return new WaitForSyncTime(endOfLoop ? refireTime * 6.5f : refireTime * (indexOffset + 1 + i), refireTime * 8f, -initialFireDelay, endOfLoop);
                    i++;
                }
            }
        }

        private void FlingHammer()
        {
            animator.SetTrigger("Fling");
        }

        private void Rotate(float targetRotation)
        {
            // Kills any running tween so two rotations never compete for the rotator; X and Z
            // angles are kept, and only Y moves, over rotateSpeed seconds.
            rotator.DOKill();
            
            Vector3 currentRotation = rotator.localRotation.eulerAngles;

            currentRotation.y = targetRotation;
            
            rotator.DOLocalRotate(currentRotation, rotateSpeed);
        }

        public override void Trigger()
        {
            base.Trigger();
            // A repeat Trigger while firing only runs the base trigger.
            if (!firing)
            {
                firing = true;
                if (fireCycle != null)
                {
                    // Stops any leftover cycle so only one coroutine drives the hammer.
                    StopCoroutine(fireCycle);
                }
                fireCycle = StartCoroutine(FireCycle(initialFireDelay));
            }
        }

        protected override void TrapReset()
        {
            base.TrapReset();
            
            // Clearing firing ends the outer loop, and the coroutine is also stopped outright so
            // pending waits don't resume.
            firing = false;
            
            if (fireCycle != null)
                   StopCoroutine(fireCycle);

            // Killing the tween first prevents an unfinished rotation from overwriting the rest
            // pose set next.
            rotator.DOKill();
            rotator.localRotation = Quaternion.Euler(-90, 0, 0);
        }

        protected override void TrapGameStart()
        {
            base.TrapGameStart();
            
            // The hammer starts running at game start, and the rotator is then put back to its
            // rest pose.
            Trigger();

            rotator.localRotation = Quaternion.Euler(-90, 0, 0);
        }

        public void PlayWooshSound()
        {
            wooshSound.Play();
        }

        public void AnimateGroundHit()
        {
            // find the closest one  
            float dist = float.MaxValue;
            // Picks the hit location nearest to hitTransform as the spot for the impact effect.
            Transform closest = null;    
            for(int i = 0;i < hitLocations.Length;i++)
            {
                var currDist = Vector3.Distance(hitTransform.position, hitLocations[i].position);
                if(currDist < dist)
                {
                    closest = hitLocations[i];
                    dist = currDist;
                }
            }
            
            RaycastHit floorCheck = new RaycastHit();
            int floorMask = 1 << LayerMask.NameToLayer(Layers.Floor);

            // Casts 0.25 units down from that spot against the floor layer only; the effect and
            // sound play only if the hit object has a BaseFloor that is visible.
            if (Physics.Raycast(new Ray(closest.position, Vector3.down),
                out floorCheck, 0.25f, floorMask))
            {
                
                BaseFloor floorChecked = floorCheck.collider.gameObject.GetComponent<BaseFloor>();

                if (floorChecked != null)
                {
                    if (floorChecked.IsVisible)
                    {
                        ParticleSystem floorHit = Instantiate(floorHitTemplate);

                        floorHit.gameObject.SetActive(true);
                        floorHit.transform.position = closest.position;
                        floorHit.Play();
                        // Passes a random pitch between 0.8 and 1.2 so repeated hits sound
                        // different.
                        hitSound.PlayWithPitch(UnityEngine.Random.Range(0.8f, 1.2f));
                    }
                }
            }
        }

        private bool CheckForWall()
        {
            RaycastHit wallCheck = new RaycastHit();
            int wallMask = 1 << LayerMask.NameToLayer(Layers.Wall);
            // The ray runs from the trap toward wallCheckTransform, is 1 unit long and tests only
            // the wall layer; a hit makes FireCycle skip that fling while still turning.
            var direction = wallCheckTransform.position - transform.position;
            if (Physics.Raycast(new Ray(transform.position, direction),
                out wallCheck, 1f, wallMask))
            {
                return true;
            }

            return false;
        }

        protected override void SetOwnerTrapColours(Color mainColour)
        {
            base.SetOwnerTrapColours(mainColour);
           
            // One Material is copied from the first renderer's second slot and tinted, then shared
            // in slot 1 of every renderer; an empty array leaves everything unchanged.
            Material mat = null;

           foreach(var renderer in hammerColourSwapMeshRenderers)
           {
               if (mat == null)
               {
                   mat = new Material(renderer.materials[1]);

                   mat.color = mainColour;
               }

               // Renderer.materials returns a copy, so the array is edited and then assigned back.
               var materialArray = renderer.materials;
               materialArray[1] = mat;

               renderer.materials = materialArray;
           }
        }
    }
}
