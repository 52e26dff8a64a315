namespace com.lordelix.TIAD {
    using System.Collections.Generic;
    using com.lordelix.TIAD.UI;
    using InControl;
    using UnityEngine;

    /// <summary>
    /// Local multiplayer lobby: a pad pressing Action1, or the keyboard pressing its ready key,
    /// that isn't playing yet opens a profile panel. The chosen profile becomes a new player
    /// driven by that device, with its customise menu.
    /// </summary>
    public class PlayerJoiner : MonoBehaviour {
        const int MaxPlayers = 4;

        [SerializeField]
        private PlayerJoinUI playerJoinUI;
        [SerializeField]
        private GameObject playerPrefab;

        // Devices with a profile panel open; null is the keyboard.
        private readonly List<InputDevice> choosing = new List<InputDevice>();

        private void Start() {
            InputManager.OnDeviceAttached += DevicesChanged;
            InputManager.OnDeviceDetached += DevicesChanged;
            // Players back from a match are made again before the lobby begins, each with its
            // customise menu as when it joined.
            foreach (var map in LocalPlayerInputs.RecreatePlayers(playerPrefab.name)) {
                playerJoinUI.ShowPlayerCustomiseUI(map, map.Customise);
            }
        }

        private void OnDestroy() {
            InputManager.OnDeviceAttached -= DevicesChanged;
            InputManager.OnDeviceDetached -= DevicesChanged;
        }

        // Open panels close themselves on any attach or detach without answering.
        private void DevicesChanged(InputDevice device) {
            choosing.Clear();
        }

        public int GetActivePlayerCount() {
            return LocalPlayerInputs.GetPlayerMap().Count;
        }

        private void Update() {
            if (GetActivePlayerCount() >= MaxPlayers) {
                return;
            }
            for (var i = 0; i < InputManager.Devices.Count; i++) {
                var device = InputManager.Devices[i];
                if (device.Action1.WasPressed && CanJoin(device)) {
                    ShowJoin(device);
                }
            }
            if (GameInput.GetButtonActionDown(GameInput.ButtonAction.Ready) && CanJoin(null)) {
                ShowJoin(null);
            }
        }

        private bool CanJoin(InputDevice device) {
            return !choosing.Contains(device) && GetPlayerForDevice(device) == null;
        }

        private void ShowJoin(InputDevice device) {
            choosing.Add(device);
            playerJoinUI.ShowPlayerJoinUI(device, ProfileChosen);
        }

        /// <summary>
        /// Panel answer: -1 backs out. Returns false (the panel stays open) when the profile was
        /// taken meanwhile or the game is full.
        /// </summary>
        private bool ProfileChosen(InputDevice device, int profileIndex) {
            if (profileIndex < 0) {
                choosing.Remove(device);
                return true;
            }
            if (GetActivePlayerCount() >= MaxPlayers || IsProfileInUse(profileIndex)) {
                return false;
            }
            choosing.Remove(device);
            CreatePlayer(device, profileIndex);
            return true;
        }

        private static bool IsProfileInUse(int profileIndex) {
            foreach (var player in PlayerHelper.GetPlayers()) {
                var customise = player.GetComponent<CharacterCustomise>();
                if (customise != null && customise.LocalPlayerProfileIndex == profileIndex) {
                    return true;
                }
            }
            return false;
        }

        private void CreatePlayer(InputDevice device, int profileIndex) {
            var map = LocalPlayerInputs.CreatePlayer(playerPrefab.name, device, profileIndex);
            playerJoinUI.ShowPlayerCustomiseUI(map, map.Customise);
        }

        private static GameObject GetPlayerForDevice(InputDevice device) {
            foreach (var entry in LocalPlayerInputs.GetPlayerMap()) {
                if (entry.Value.InputActions.Device == device) {
                    return entry.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// Releases the device and removes its player.
        /// </summary>
        public void RemovePlayer(InputDevice device) {
            var player = GetPlayerForDevice(device);
            if (player == null) {
                return;
            }
            LocalPlayerInputs.UnmapPlayer(player);
            PhotonNetwork.Destroy(player.GetComponent<PhotonView>());
        }
    }
}
