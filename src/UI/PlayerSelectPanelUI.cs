/*
 * Lets a joining player pick one of the saved local player profiles. Show stores the device and
 * callback, slides the panel in and selects the first profile no current player uses. Update moves
 * through the list with the gamepad's d-pad or stick, or with keyboard keys when the device is
 * null, skipping taken profiles. Confirm passes the chosen index to the callback and closes the
 * panel only if the callback returns true; cancel passes -1 and slides the panel out. Any device
 * being attached or detached destroys the panel without calling the callback.
 */
using System;
using DG.Tweening;
using InControl;
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD.UI
{
    public class PlayerSelectPanelUI : MonoBehaviour
    {
        [SerializeField] private Text[] nameFields;
        [SerializeField] private RectTransform container;
        [SerializeField] private Color validColour = Color.white;
        [SerializeField] private Color invalidColour = Color.grey;

        private InputDevice attachedDevice;
        private int currentIndex;
        /// <summary>
        /// Receives the device (null for keyboard) and a profile index, or -1 on cancel.
        /// </summary>
        private Func<InputDevice, int, bool> FinishedCallback;

        private TwoAxisInputControl filteredDirection;

        /// <summary>
        /// Set by Hide so no input is read during the slide-out, and the callback cannot fire
        /// twice.
        /// </summary>
        private bool exiting;

        private void Awake()
        {
            filteredDirection = new TwoAxisInputControl();
            filteredDirection.StateThreshold = 0.8f;
        }

        private void Start()
        {
            InputManager.OnDeviceAttached += DeviceChanged;
            InputManager.OnDeviceDetached += DeviceChanged;
        }

        private void OnDestroy()
        {
            InputManager.OnDeviceAttached -= DeviceChanged;
            InputManager.OnDeviceDetached -= DeviceChanged;
        }

        void DeviceChanged(InputDevice device)
        {
            Destroy(gameObject);
        }

        public void Show(InputDevice device, Func<InputDevice, int, bool> callback)
        {
            attachedDevice = device;
            FinishedCallback = callback;
            container.anchoredPosition = new Vector2(0, -container.rect.height);
            container.DOAnchorPos(Vector2.zero, 0.35f);

            // Starting at -1 lets MoveDown land on the first free profile; if none is free, the
            // index stays -1 until Update clamps it.
            currentIndex = -1;
            MoveDown();
            UpdateTexts();
        }

        private void UpdateTexts()
        {
            for (int i = 0; i < nameFields.Length; ++i)
            {
                // Uses the same window as the customise menu: field i shows profile currentIndex +
                // i - 1, and field 1 is the selection.
                var idx = currentIndex + (i - 1);
                if (idx < 0 || idx >= Config.User.LocalPlayers.Players.Count) { nameFields[i].text = string.Empty; }
                else
                {
                    nameFields[i].text = Config.User.LocalPlayers.Players[idx].PlayerName;
                    var valid = !IsIndexInUse(idx);
                    nameFields[i].color = valid ? validColour : invalidColour;
                    // A free profile on the selected row is always white, whatever validColour is
                    // set to.
                    if (i == 1 && valid) { nameFields[i].color = Color.white; }
                }
            }
        }

        private bool IsIndexInUse(int index)
        {
            // A profile counts as taken when any current player's customisation holds its index.
            foreach (var player in PlayerHelper.GetPlayers())
            {
                var c = player.GetComponent<CharacterCustomise>();
                if (c != null && c.LocalPlayerProfileIndex == index) { return true; }
            }
            return false;
        }

        private void MoveUp()
        {
            var next = currentIndex - 1;
            // Example: with four profiles, 1 and 2 taken and current 3, the scan goes 2, then 1,
            // then 0, which is free and becomes current. If 0 were also taken, the scan would stop
            // at 0 and the selection would not move.
            while (IsIndexInUse(next) && next > 0) { next--; }
            if (!IsIndexInUse(next) && next >= 0) { currentIndex = next; }
        }

        private void MoveDown()
        {
            var next = currentIndex + 1;
            // The scan is bounded by the profile count, so the selection stays put when every
            // profile below is taken.
            while (IsIndexInUse(next) && next < Config.User.LocalPlayers.Players.Count) { next++; }
            if (!IsIndexInUse(next) && next < Config.User.LocalPlayers.Players.Count) { currentIndex = next; }
        }

        private void Update()
        {
            if (exiting) { return; }
            if (attachedDevice != null)
            {
                filteredDirection.Filter(attachedDevice.LeftStick, Time.deltaTime);
                if (attachedDevice.DPadUp.WasPressed || filteredDirection.Up.WasPressed)
                {
                    MoveUp();
                }
                else if (attachedDevice.DPadDown.WasPressed || filteredDirection.Down.WasPressed)
                {
                    MoveDown();
                }

                currentIndex = Mathf.Clamp(currentIndex, 0, Config.User.LocalPlayers.Players.Count - 1);
                UpdateTexts();

                // Cancel is checked before confirm, so it wins when both are pressed in one frame.
                if (attachedDevice.Action2.WasPressed)
                {
                    FinishedCallback.Invoke(attachedDevice, -1);
                    Hide();
                }
                else if (attachedDevice.Action1.WasPressed)
                {
                    var good = FinishedCallback.Invoke(attachedDevice, currentIndex);
                    // If the callback rejects the index, the panel stays open so another profile
                    // can be chosen.
                    if (good) { Destroy(gameObject); }
                }
            }
            else
            {
                // Without a device, the keyboard is used: forward keys move up and backward keys
                // move down.
                if (Input.GetKeyDown(Config.User.Keys.ForwardKey) || Input.GetKeyDown(Config.User.Keys.ForwardKeyAlt))
                {
                    MoveUp();
                }
                else if (Input.GetKeyDown(Config.User.Keys.BackwardKey) || Input.GetKeyDown(Config.User.Keys.BackwardKeyAlt))
                {
                    MoveDown();
                }

                currentIndex = Mathf.Clamp(currentIndex, 0, Config.User.LocalPlayers.Players.Count - 1);
                UpdateTexts();

                if (Input.GetKeyDown(KeyCode.Backspace) || Input.GetKeyDown(Config.User.Keys.CancelTrap) || Input.GetKeyDown(Config.User.Keys.CancelTrapAlt) || Input.GetKeyDown(KeyCode.Escape))
                {
                    FinishedCallback.Invoke(null, -1);
                    Hide();
                }
                else if (Input.GetKeyDown(Config.User.Keys.ReadyUp) || Input.GetKeyDown(Config.User.Keys.PlaceTrap) || Input.GetKeyDown(Config.User.Keys.PlaceTrapAlt) || Input.GetKeyDown(KeyCode.Return))
                {
                    var good = FinishedCallback.Invoke(null, currentIndex);
                    if (good) { Destroy(gameObject); }
                }
            }
        }

        private void Hide()
        {
            exiting = true;
            // The panel is destroyed once the 0.15 s slide-out completes.
            container.DOAnchorPos(new Vector2(0, -container.rect.height), 0.15f).OnComplete(() => { Destroy(gameObject); });
        }
    }
}
