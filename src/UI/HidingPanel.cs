using DG.Tweening;
using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// A panel that fades in and out, such as the players' info bar. Its CanvasGroup is added if
    /// missing.
    /// </summary>
    public class HidingPanel : MonoBehaviour
    {
        private const float FADE_TIME = 0.25f;

        private CanvasGroup Group
        {
            get
            {
                CanvasGroup group = GetComponent<CanvasGroup>();
                return group != null ? group : gameObject.AddComponent<CanvasGroup>();
            }
        }

        public void Show()
        {
            CanvasGroup group = Group;
            group.DOKill();
            gameObject.SetActive(true);
            group.interactable = true;
            group.blocksRaycasts = true;
            group.DOFade(1f, FADE_TIME);
        }

        /// <summary>
        /// Fades out. With disableCheck the panel is also deactivated once faded, so nothing on
        /// it keeps checking or updating; without it, it stays active (its entries can still be
        /// found) but invisible.
        /// </summary>
        public void Hide(bool disableCheck)
        {
            CanvasGroup group = Group;
            group.DOKill();
            group.interactable = false;
            group.blocksRaycasts = false;
            group.DOFade(0f, FADE_TIME).OnComplete(() =>
            {
                if (disableCheck)
                {
                    gameObject.SetActive(false);
                }
            });
        }
    }
}
