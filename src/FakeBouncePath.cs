/*
 * Places the object on a start marker, then tweens its local position back and forth to an end
 * marker forever, with a configurable ease.
 */
using DG.Tweening;
using UnityEngine;

namespace com.lordelix.TIAD
{
    public class FakeBouncePath : MonoBehaviour
    {
        [SerializeField] private Transform startTransform;
        [SerializeField] private Transform endTransform;
        [SerializeField] private float time;
        [SerializeField] private Ease easeType = Ease.InOutSine;

        private void Start()
        {
            transform.localPosition = startTransform.localPosition;
            // A loop count of -1 makes the yoyo run until the tween is killed.
            transform.DOLocalMove(endTransform.localPosition, time).SetLoops(-1, LoopType.Yoyo).SetEase(easeType);
        }
    }
}
