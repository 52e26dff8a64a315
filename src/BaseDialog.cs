/*
 * Fades a dialog's CanvasGroup in and out with DOTween. Start caches the group and deactivates the
 * object, Show reactivates it and fades alpha to 1 before turning input on, and Hide turns input
 * off first, fades to 0 and deactivates the object when the fade completes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Base dialog that fades in and out. 
    /// </summary>
    public class BaseDialog : MonoBehaviour
    {        
        private CanvasGroup canvas;

        protected virtual void Start()
        {
            canvas = GetComponent<CanvasGroup>();
            gameObject.SetActive(false);
        }

        public virtual void Show()
        {
            gameObject.SetActive(true);
            const float duration = 0.5f;
            // Killing tweens on the group first stops a half-finished opposite fade from
            // completing and undoing this one.
            DOTween.Kill(canvas);
            canvas.DOFade(1f, duration).OnComplete(() => { SetInteractable(true); });        
        }

        public virtual void Hide()
        {
            SetInteractable(false);
            const float duration = 0.5f;
            DOTween.Kill(canvas);
            canvas.DOFade(0f, duration).OnComplete(() => { gameObject.SetActive(false); });
        }

        void SetInteractable(bool enable)
        {
            canvas.interactable = enable;
            canvas.blocksRaycasts = enable;
        }
    }
}
