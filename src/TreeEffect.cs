/*
 * Sways a tree forever: a random yaw at start, then a relative tilt of up to 3 degrees on X and Z.
 */
using DG.Tweening;
using UnityEngine;

namespace com.lordelix.TIAD
{
    public class TreeEffect : MonoBehaviour
    {
        private Transform localTransform;
        private void Start()
        {
            localTransform = GetComponent<Transform>();
            localTransform.Rotate(0, Random.Range(0f, 360f), 0);
            // The tilt yoyoes endlessly over a random 5 to 7 seconds.
            localTransform.DORotate(new Vector3(Random.Range(-3.0f, 3.0f), 0, Random.Range(-3.0f, 3.0f)), Random.Range(5.0f, 7.0f)).SetRelative(true).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
        }
    }
}
