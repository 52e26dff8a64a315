/*
 * Gives a foliage piece a quick random tilt when a character touches it, then eases it back to the
 * rotation recorded at start, using DOTween.
 */
using DG.Tweening;
using UnityEngine;

namespace com.lordelix.TIAD
{
    public class FoliageEffect : MonoBehaviour
    {
        private Transform localTransform;
        private Vector3 startingRotation;

        private void Start()
        {
            localTransform = GetComponent<Transform>();
            startingRotation = localTransform.localRotation.eulerAngles;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.attachedRigidbody != null && Tags.IsCharacter(other.attachedRigidbody.gameObject))
            {
                // Killing running tweens on this transform makes repeated hits restart cleanly
                // instead of stacking.
                DG.Tweening.DOTween.Kill(localTransform);

                var offsetAngle = startingRotation;
                // The tilt is up to 25 degrees either way on X and Z, measured from the starting
                // angles, so the foliage never drifts.
                offsetAngle += new Vector3(Random.Range(-25f, 25f), 0, Random.Range(-25f, 25f));

                localTransform.DOLocalRotate(offsetAngle, 0.05f).SetEase(Ease.OutSine).OnComplete(DoReturnTween);
            }
        }

        private void DoReturnTween()
        {
            localTransform.DOLocalRotate(startingRotation, 0.1f).SetEase(Ease.InSine);
        }
    }
}
