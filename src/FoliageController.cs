/*
 * Swaps a foliage cluster between one cheap combined mesh and its full child objects. On start it
 * merges the child MeshFilters into a single mesh under a new "Optimised" child, deactivates the
 * child colliders and adds one trigger box. Characters entering that trigger switch to the full
 * foliage, and after each exit a delayed check switches back once none remain. playerCount is the
 * state shared between the trigger callbacks and the coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace com.lordelix.TIAD
{
    public class FoliageController : MonoBehaviour
    {
        private List<BoxCollider> colliders = new List<BoxCollider>();
        private BoxCollider primaryCollider;
        private GameObject optimised;
        private Mesh optimisedMesh;
        private int playerCount;

        private void Start()
        {
            var thisPosition = transform.position;
            // Moving the root to the origin makes each child's localToWorldMatrix relative to this
            // object, so the combined mesh lines up once parented here; the original position is
            // restored at the end.
            transform.position = Vector3.zero;

            gameObject.layer = LayerMask.NameToLayer("Grass");

            // Get materials for each child object, and combine into one mesh
            MeshFilter[] meshes = GetComponentsInChildren<MeshFilter>();
            // Child collider objects start deactivated and come back only while a character is
            // inside.
            foreach (var collider in transform.GetComponentsInChildren<BoxCollider>())
            {
                colliders.Add(collider);
                collider.enabled = false;
                collider.gameObject.SetActive(false);
            }

            // This added trigger, with its default size raised one unit, does the detection while
            // the child colliders are off.
            primaryCollider = gameObject.AddComponent<BoxCollider>();
            primaryCollider.isTrigger = true;
            primaryCollider.center = new Vector3(0, 1.0f, 0);

            optimised = new GameObject("Optimised");
            optimised.AddComponent<MeshFilter>();
            MeshRenderer optimisedRenderer = optimised.AddComponent<MeshRenderer>();
            // Passing false keeps the local transform at identity, which matches the matrices
            // gathered while the root sits at the origin.
            optimised.transform.SetParent(transform, false);
            CombineInstance[] combine = new CombineInstance[meshes.Length];

            for (int i = 0; i < meshes.Length; ++i)
            {
                // The combined mesh takes only the first child's material, so every merged part
                // renders with it.
                if (i == 0)
                {
                    optimisedRenderer.sharedMaterial = meshes[i].GetComponent<MeshRenderer>().sharedMaterial;
                }
                combine[i].mesh = meshes[i].sharedMesh;
                combine[i].transform = meshes[i].transform.localToWorldMatrix;
            }

            optimisedMesh = new Mesh();
            optimisedMesh.CombineMeshes(combine);
            optimised.GetComponent<MeshFilter>().mesh = optimisedMesh;

            // Foliage starts in the optimised state.
            SetFullFoliage(false);

            transform.position = thisPosition;
        }

        private void OnDestroy()
        {
            // Destroy generated mesh when destroyed
            if (optimisedMesh != null)
            {
                DestroyImmediate(optimisedMesh, true);
                optimisedMesh = null;
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.attachedRigidbody != null && Tags.IsCharacter(other.attachedRigidbody.gameObject))
            {
                // Counting characters keeps the full foliage shown while any one of them remains
                // inside.
                playerCount++;
                SetFullFoliage(true);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.attachedRigidbody != null && Tags.IsCharacter(other.attachedRigidbody.gameObject))
            {
                playerCount--;
                StartCoroutine(CheckForDisable());
            }
        }

        private IEnumerator CheckForDisable()
        {
            // The count is read after the wait, so a character that leaves and quickly re-enters
            // causes no swap.
            yield return new WaitForSeconds(0.5f);
            if (playerCount == 0)
            {
                SetFullFoliage(false);
            }
        }

        private void SetFullFoliage(bool enabled)
        {
            foreach (var collider in colliders)
            {
                collider.enabled = enabled;
                collider.gameObject.SetActive(enabled);
            }
            // The combined mesh and the full children are never shown together.
            optimised.SetActive(!enabled);
        }
    }

}
