/*
 * Hooks a menu button's click to OnButtonPressed, which plays the shared button sound and can be
 * overridden to add behaviour. A button marked as back also fires it on any frame where the active
 * InControl device's Action2 is pressed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Utility button for menus.
    /// </summary>
    public class BaseMenuButton : MonoBehaviour
    {
        [SerializeField]
        private bool IsBackButton;

        public virtual void Start()
        {
            var button = GetComponent<Button>();
            button.onClick.AddListener(OnButtonPressed);
        }

        private void Update()
        {
            if (IsBackButton)
            {
                // Polled every frame because the back action comes from the controller, not from a
                // UI click.
                var device = InControl.InputManager.ActiveDevice;
                if (device != null &&
                    device.Action2.WasPressed)
                {
                    OnButtonPressed();
                }
            }
        }

        public BaseMenu GetParentMenu()
        {
            return gameObject.GetComponentInParent<BaseMenu>();
        }

        public virtual void OnButtonPressed()
        {
            MenuManager.Instance.PlayButtonAudio();
        }

    }
}
