using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace com.lordelix.TIAD
{
    [RequireComponent(typeof(PlayerFX))]
    public class FakePlayerMovement : MonoBehaviour
    {
        /// <summary>
        /// Hat renderers get one or two materials, depending on whether the chosen hat has a detail
        /// texture.
        /// </summary>
        [SerializeField]
        private Renderer[] hatRenderers;
        [SerializeField] private Renderer[] bodyRenders;
        [SerializeField] private Renderer[] legRenderers;
        [SerializeField] private Renderer[] skinRenderers;
        [SerializeField] private MeshFilter hatMesh;

        [SerializeField] private Transform trackedCameraRig;

        [SerializeField] private float respawnDelay = 15f;

        private Rigidbody localRigidbody;
        private Transform localTransform;
        private Vector3 startingPosition;
        private Quaternion startingRotation;

        /// <summary>
        /// Set by FlippedToPosition and Killed and cleared only by Respawn; MoveLoop starts no hops
        /// while it is set.
        /// </summary>
        private bool killed;

        /// <summary>
        /// Every hop lands at this world height, whatever height it started from.
        /// </summary>
        private float standingHeight = 0.875f;
        private float moveTime = 0.25f;
        private float jumpHeight = 0.5f;
        /// <summary>
        /// The y scale that Killed and Respawn restore; hops squash to half of it.
        /// </summary>
        private float startingHeightScale = 0.2f;

        /// <summary>
        /// Holds only the most recent sequence, so KillTweens also kills tweens by target.
        /// </summary>
        private Sequence moveSequence;

        private void Start()
        {
            localTransform = GetComponent<Transform>();
            localRigidbody = GetComponent<Rigidbody>();

            startingPosition = localTransform.position;
            startingRotation = localTransform.rotation;
            RandomiseCustomisation();
            StartCoroutine(MoveLoop());
            // Worked example: at x = -15 dist is 0, InverseLerp gives 1 and the first respawn
            // comes after the full 15 s; at x = 0 it gives 0.5, so 7.5 s; at a distance of 30 or
            // more it gives 0, so the respawn is immediate.
            var dist = Mathf.Abs(transform.position.x - -15f);
            StartCoroutine(RespawnAfterDelay(Mathf.InverseLerp(30f, 0f, dist)));
        }

        private void ResetDismemberement()
        {
            var fx = GetComponent<PlayerFX>();
            fx.OnRespawn();
            fx.ResetLimbs();
        }

        private IEnumerator MoveLoop()
        {
            while (true)
            {
                // Each cycle is 0.4 s plus moveTime, so a hop starts every 0.65 s.
                yield return new WaitForSeconds(0.4f);
                if (!killed) { MoveTo(1f, 0f, jumpHeight, new Vector3(0, 90 ,0)); }
                yield return new WaitForSeconds(moveTime);
            }
        }

        private void MoveTo(float offsetX, float offsetZ, float height, Vector3 direction)
        {
            // Example: MoveTo(1, 0, 0.5) from (x, y, z) gives mid (x+0.5, y+0.5, z) and final
            // (x+1, 0.875, z).
            var dir = new Vector3(offsetX * 0.5f, height, offsetZ * 0.5f);
            var mid = localRigidbody.position + dir;

            var final = localRigidbody.position;
            final.x += offsetX;
            final.y = standingHeight;
            final.z += offsetZ;

            TweenMovementToPosition(final, mid, direction, moveTime);
        }

        public void FlippedToPosition(Vector3 targetPos)
        {
            KillTweens();
            // Killed is set at once, so MoveLoop starts no hop during the flight.
            killed = true;
            var dir = targetPos - transform.position;
            // The arc peaks 0.3 above the halfway point, and Killed runs when the 0.4 s flight
            // completes.
            var mid = transform.position + dir * 0.5f;
            mid.y += 0.3f;
            TweenMovementToPosition(targetPos, mid, dir.normalized, 0.4f, Killed);
        }

        public void TweenMovementToPosition(Vector3 finalPosition, Vector3 midPosition, Vector3 direction, float time, TweenCallback OnComplete = null)
        {
            // Each call replaces the stored reference without stopping the previous sequence.
            moveSequence = DOTween.Sequence();

            moveSequence.Append(localRigidbody.DOMove(midPosition, time * 0.5f).SetEase(Ease.InSine));
            moveSequence.Append(localRigidbody.DOMove(finalPosition, time * 0.5f).SetEase(Ease.OutSine));

            // Scale squashes over the first 20% of time and is restored from 50% to 130% of time.
            // For time 0.25, the movement ends at 0.25 s and the scale at 0.325 s, which is before
            // MoveLoop's next hop at 0.65 s.
            moveSequence.Insert(0, localTransform.DOScaleY(startingHeightScale * 0.5f, time * 0.2f).SetEase(Ease.InSine));
            moveSequence.Insert(time * 0.5f, localTransform.DOScaleY(startingHeightScale, time * 0.8f).SetEase(Ease.OutSine));
            if (OnComplete != null) { moveSequence.OnComplete(OnComplete); }
        }

        private void KillTweens()
        {
            if (moveSequence != null)
            {
                moveSequence.Kill();
                moveSequence = null;
            }

            // Killing by target also stops tweens started outside moveSequence.
            localRigidbody.DOKill();
            localTransform.DOKill();
        }

        private void Respawn()
        {
            // Tweens are killed first so a pending flight cannot complete and call Killed after
            // the reset.
            KillTweens();

            var scale = transform.localScale;
            scale.y = startingHeightScale;
            transform.localScale = scale;

            killed = false;
            // The body goes back to kinematic so that tweens drive it again after Killed made it
            // dynamic.
            localRigidbody.isKinematic = true;
            localRigidbody.useGravity = false;
            localRigidbody.velocity = Vector3.zero;
            var position = startingPosition;
            position.x = trackedCameraRig.position.x;
            // The int overload of Random.Range excludes its maximum, so this always adds -16.
            // Example: rig at x 3.2 gives -12.8, and Ceil gives -12.
            position.x += UnityEngine.Random.Range(-16, -15);
            position.x = Mathf.Ceil(position.x);
            localTransform.position = position;
            localTransform.rotation = startingRotation;
            RandomiseCustomisation();
            // A scalar of 1 means each later respawn waits the full respawnDelay, and each one
            // schedules the next.
            StartCoroutine(RespawnAfterDelay(1f));
        }

        private IEnumerator RespawnAfterDelay(float scalar)
        {
            yield return new WaitForSeconds(respawnDelay * scalar);
            Respawn();
        }

        private void RandomiseCustomisation()
        {
            // The int overload picks from 0 to count - 1.
            var hatColor = UnityEngine.Random.Range(0, CustomisationOptions.Values.GetAccessoryColourCount());
            var hatDetailColor = UnityEngine.Random.Range(0, CustomisationOptions.Values.GetAccessoryColourCount());
            var hatMeshIndex = UnityEngine.Random.Range(0, HatDefines.GetDefines().GetHatCount());
            var bodyIndex = UnityEngine.Random.Range(0, CustomisationOptions.Values.GetAccessoryColourCount());
            var legIndex = UnityEngine.Random.Range(0, CustomisationOptions.Values.GetAccessoryColourCount());
            var skinTone = UnityEngine.Random.Range(0, CustomisationOptions.Values.GetSkinColourCount());
            var hat = HatDefines.GetDefines().GetHat(hatMeshIndex);

            if (hatMesh != null && hat != null)
            {
                hatMesh.mesh = hat.hatMesh;
            }

            foreach (var r in hatRenderers)
            {
                if (hat.hasDetailTexture)
                {
                    // ensure we have a second material to edit
                    if (r.materials.Length < 2)
                    {
                        // The second material starts as a copy of the first so the detail colour
                        // can differ from the base colour.
                        r.materials = new Material[] { r.materials[0], new Material(r.materials[0]) };
                    }

                    r.materials[1].color = CustomisationOptions.Values.GetAccessoryColour(hatDetailColor);
                }
                else
                {
                    // if there are extra materials destroy them
                    if (r.materials.Length > 1)
                    {
                        // The extra detail material is destroyed before the array is cut back to
                        // one entry.
                        var mat = r.materials[1];
                        Destroy(mat);
                        r.materials = new Material[] { r.materials[0] };
                    }
                }
                // Sets the base colour on the first material.
                r.material.color = CustomisationOptions.Values.GetAccessoryColour(hatColor);
            }
            foreach (var r in bodyRenders)
            {
                r.material.color = CustomisationOptions.Values.GetAccessoryColour(bodyIndex);
            }
            foreach (var r in legRenderers)
            {
                r.material.color = CustomisationOptions.Values.GetAccessoryColour(legIndex);
            }
            foreach (var r in skinRenderers)
            {
                r.material.color = CustomisationOptions.Values.GetSkinColour(skinTone);
            }

            // Start and Respawn both come through here, so both restore the limbs and the respawn
            // effects.
            ResetDismemberement();
        }

        public void Killed()
        {
            // The y scale is reset so a player killed mid-squash keeps its normal height.
            KillTweens();
            killed = true;
            var scale = transform.localScale;
            scale.y = startingHeightScale;
            transform.localScale = scale;

            var rb = GetComponent<Rigidbody>();
            rb.isKinematic = false;
            rb.useGravity = true;
            // The body becomes dynamic with zero velocity, so it falls straight down.
            rb.velocity = Vector3.zero;
        }

        public bool IsVisible()
        {
            // Includes renderers on this object and its children; Unity also counts the editor's
            // scene view as a camera.
            var renders = GetComponentsInChildren<Renderer>();
            foreach (var rend in renders)
            {
                if (rend.isVisible) { return true; }
            }
            return false;
        }
    }
}
