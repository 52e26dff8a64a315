/*
 * Tracks whether a placed build object sits in a valid spot by running every registered area check
 * each frame, and can switch itself into a hidden temporary mode. Area checks are added from
 * outside through RegisterAreaCheck, and IsValidPosition reports the result of the latest
 * CheckValidity pass.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace com.lordelix.TIAD {
    public class BuildPlacementObject : MonoBehaviour {
        [SerializeField]
        private TrapData trapData;

        /// <summary>
        /// Recomputed every frame by CheckValidity; it reads false until the first pass has run.
        /// </summary>
        bool validPosition = false;

        public Color PlayerColour;
        
        List<BaseAreaCheck> registeredAreaChecks = new List<BaseAreaCheck>();

        /// <summary>
        /// Once SetTemporary sets this, RegisterAreaCheck also hides the renderers of checks added
        /// afterwards.
        /// </summary>
        bool temporary = false;

        public bool IsHidden()
        {
            // Reports false when no trap data is assigned.
            return trapData != null && trapData.Hidden;
        }

        public void SetTemporary()
        {
            temporary = true;
            foreach (var trap in GetComponentsInChildren<MeshRenderer>())
            {
                trap.enabled = false;
            }

            foreach (var marker in GetComponentsInChildren<BuildPlacementParticle>())
            {
                marker.enabled = false;
            }

            foreach(var marker in GetComponentsInChildren<UI.TutorialMarker>())
            {
                marker.enabled = false;
            }
        }

        public bool IsValidPosition()
        {
            return validPosition;
        }

        void Awake()
        {
            var boxCollider = GetComponent<BoxCollider>();

            if (boxCollider != null)
            {
                // Enlarges the collider on every axis, 3x on mobile and 1.5x elsewhere; for
                // example, a 1x1x1 box becomes 3x3x3 on a phone.
                boxCollider.size *= Application.isMobilePlatform ? 3 : 1.5f;
            }
        }

        void Start()
        {
        }

        void Update()
        {
            CheckValidity();
        }

        public void CheckValidity()
        {
            // Starts valid and is cleared by any failing check, so with no checks registered the
            // position counts as valid. The loop never stops early, so every check's PerformCheck
            // runs on each pass.
            validPosition = true;
            
            foreach (var area in registeredAreaChecks)
            {
                if (!area.PerformCheck())
                {
                    validPosition = false;
                }
            }
        }

        public void RegisterAreaCheck(BaseAreaCheck area)
        {
            registeredAreaChecks.Add(area);

            // Checks registered before SetTemporary are only hidden if they are children of this
            // object.
            if (temporary)
            {
                var renderers = area.GetComponentsInChildren<MeshRenderer>();

                foreach (var render in renderers)
                {
                    render.enabled = false;
                }
            }
        }
    }
}
