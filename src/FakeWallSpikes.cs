/*
 * Cycles decorative wall spikes. Two seconds after being enabled, it repeatedly pops the spikes
 * out and turns the kill touch on, then after retractTime pulls them back and turns it off, and
 * waits refireTime before the next shot.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace com.lordelix.TIAD
{
    public class FakeWallSpikes : MonoBehaviour
    {
        [SerializeField]
        private Transform spikeTransform;

        [SerializeField]
        private float refireTime = 1f;

        [SerializeField]
        private float retractTime = 1f;

        [SerializeField]
        private FakeMenuKillTouch killTouch;

        private void OnEnable()
        {
            // Coroutines stop when the object is disabled, so each enable starts one fresh cycle
            // instead of stacking loops.
            StartCoroutine(FireCycle(2f));
        }

        private IEnumerator FireCycle(float initialFireDelay)
        {
            yield return new WaitForSeconds(initialFireDelay);
            while (true)
            {
                OpenTrap();
                yield return new WaitForSeconds(retractTime);
                CloseTrap();
                yield return new WaitForSeconds(refireTime);
            }
        }

        private void OpenTrap()
        {
            var endScale = spikeTransform.localScale;
            // Only the y scale changes, from 0.005 when retracted to 0.15 when extended; x and z
            // keep the current scale.
            endScale.y = 0.15f;
            killTouch.enabled = true;
            spikeTransform.DOScale(endScale, 0.25f).SetEase(Ease.OutBounce);
        }

        private void CloseTrap()
        {
            var endScale = spikeTransform.localScale;
            endScale.y = 0.005f;
            killTouch.enabled = false;
            spikeTransform.DOScale(endScale, 0.25f).SetEase(Ease.InSine);
        }
    }
}
