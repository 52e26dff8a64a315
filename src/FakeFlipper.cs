/*
 * Plays a launch animation when triggered, at most once per refire delay, and sends any fake
 * player it was triggered by flying to the flip target.
 */
using UnityEngine;

namespace com.lordelix.TIAD
{
    public class FakeFlipper : MonoBehaviour
    {
        [SerializeField] private Animator animator;
        [SerializeField] private Transform flipTarget;

        [SerializeField] private float refireDelay = 0.75f;
        private float lastFireTime;

        public void Trigger(GameObject triggeredObject)
        {
            // The test is strictly greater, and lastFireTime starts at zero, so triggers in the
            // first refireDelay seconds of play are ignored.
            if (Time.time - lastFireTime > refireDelay)
            {
                animator.SetTrigger("Launch");
                lastFireTime = Time.time;

                var player = triggeredObject.GetComponent<FakePlayerMovement>();
                if (player != null) { player.FlippedToPosition(flipTarget.transform.position); }
            }
        }
    }
}
