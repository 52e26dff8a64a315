/*
 * Slides a menu screen in from the left and back out with DOTween; callers run Show and Hide as
 * coroutines. Show activates the object, runs OnOpened, snaps the panel one width to the left and
 * tweens it to x = -4, and only after the slide ends does it subscribe to input-device changes.
 * Hide disables interaction and slides the panel one width left. Only if that slide completes does
 * it run OnClosed, optionally deactivate the object and unsubscribe. When a gamepad becomes active
 * and nothing is selected, the default selectable gets focus.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Base class for all menu screens in-game.
    /// This class generically handles layout animations and visibility
    /// state changes.
    /// </summary>
    public class BaseMenu : MonoBehaviour
    {
        [SerializeField]
        public bool ShowFullTitle;

        [SerializeField]
        private Selectable defaultSelectable;

        // If this menu has a button linked to it.
        [HideInInspector]
        public OpenMenuButton attachedButton;

        private CanvasGroup canvasGroup;

        private bool destroying = false;

        /// <summary>
        /// Fetched lazily, and a CanvasGroup is added on first use if the object has none.
        /// </summary>
        private CanvasGroup MenuCanvasGroup
        {
            get
            {
                if (canvasGroup == null)
                {
                    canvasGroup = GetComponent<CanvasGroup>();
                    if (canvasGroup == null)
                    {
                        canvasGroup = gameObject.AddComponent<CanvasGroup>();
                    }
                }
                return canvasGroup;
            }
        }

        public void AttachButton(OpenMenuButton button)
        {
            attachedButton = button;
        }

        public IEnumerator Hide(bool disable = true)
        {
            if (attachedButton != null)
            {
                attachedButton.SetActive(false);
            }
            MenuCanvasGroup.interactable = false;
            var localRectTransform = (RectTransform)transform;
            const float OFF_SCREEN_TIME = 0.3f;
            const float offScreenXOffset = 0f;
            const float offScreenYOffset = 0f;
            var slidOff = false;
            // The target x is minus the rect width, so a 400-wide panel ends at (-400, 0).
            // OnComplete sets slidOff only if the tween runs to its end.
            var tween = localRectTransform.DOAnchorPos(new Vector2(offScreenXOffset - localRectTransform.rect.width, offScreenYOffset), OFF_SCREEN_TIME).SetEase(Ease.InOutSine).OnComplete(() => slidOff = true);
            yield return tween.WaitForCompletion();
            // A Show that killed the slide has the menu open again, so it stays open.
            if (!slidOff)
            {
                yield break;
            }
            OnClosed();
            if (disable)
            {
                gameObject.SetActive(false);
            }
            GameInput.OnInputDeviceChanged -= OnDeviceChanged;
        }

        public IEnumerator Show()
        {
            MenuCanvasGroup.interactable = true;
            if (attachedButton != null)
            {
                attachedButton.SetActive(true);
            }
            gameObject.SetActive(true);
            OnOpened();
            var localRectTransform = (RectTransform)transform;
            const float ON_SCREEN_TIME = 0.3f;
            const float onScreenXOffset = -4f;
            const float onScreenYOffset = 0f;
            DOTween.Kill(localRectTransform);
            // Starts fully off-screen to the left each time, so the slide always covers the full
            // width wherever an earlier tween left the panel.
            localRectTransform.anchoredPosition = new Vector2(-localRectTransform.rect.width, onScreenYOffset);
            var tween = localRectTransform.DOAnchorPos(new Vector2(onScreenXOffset, onScreenYOffset), ON_SCREEN_TIME).SetEase(Ease.InOutSine);
            yield return tween.WaitForCompletion();

            // If the object was destroyed during the slide, subscribing now would add a handler
            // that OnDestroy has already removed, so the subscription is skipped.
            if (!destroying)
            {
                GameInput.OnInputDeviceChanged += OnDeviceChanged;
            }
        }

        private void OnDestroy()
        {
            destroying = true;
            // Removes the static event handler so the event stops calling into a destroyed menu.
            GameInput.OnInputDeviceChanged -= OnDeviceChanged;
        }

        private void OnDeviceChanged(bool pad)
        {
            // Acts only when switching to a pad and only while nothing is focused, so an existing
            // selection is kept.
            if (pad && EventSystem.current != null &&
                EventSystem.current.currentSelectedGameObject == null &&
                defaultSelectable != null && defaultSelectable.gameObject != null)
            {
                EventSystem.current.SetSelectedGameObject(defaultSelectable.gameObject);
            }
        }

        protected virtual void OnOpened()
        {
        }

        protected virtual void OnClosed()
        {
        }
    }
}
