/*
 * Keeps a background tile within half of maxOffset of the tracked transform on the x axis by
 * jumping it a full maxOffset forward or back. It re-rolls whether its controlled object shows, on
 * start and after each jump.
 */
using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Used in the background of the main menu to reset a background tile
    /// to be ahead of the character.
    /// </summary>
    public class TileResetLoop : MonoBehaviour
    {
        [SerializeField]
        private Transform trackedTransform;

        [SerializeField]
        private float maxOffset = 20f;

        [SerializeField]
        private GameObject controlledObject;

        [SerializeField]
        private float chanceToAppear = 1f;

        private void Start()
        {
            // With chanceToAppear at 1 or more, the object is left as set up and the random roll
            // is skipped.
            if (controlledObject != null &&
                chanceToAppear < 1f)
            {
                CheckForActive();
            }
        }

        private void Update()
        {
            var offset = trackedTransform.position.x - transform.position.x;
            // With maxOffset 20, a tile at x = 0 jumps to 20 once the tracked x reaches 10, and to
            // -20 once it reaches -10.
            if (offset >= maxOffset * 0.5f)
            {
                ResetPosition(Vector3.right * maxOffset);
            }
            else if (offset <= maxOffset * -0.5f)
            {
                ResetPosition(Vector3.left * maxOffset);
            }
        }

        private void CheckForActive()
        {
            var val = Random.Range(0f, 1f);
            controlledObject.SetActive(val <= chanceToAppear);
        }

        private void ResetPosition(Vector3 offset)
        {
            transform.Translate(offset, Space.World);
            if (controlledObject != null &&
                chanceToAppear < 1f)
            {
                CheckForActive();
            }
        }
    }
}
