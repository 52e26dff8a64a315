namespace com.lordelix.TIAD {
    using System;
    using System.Collections.Generic;
    using InControl;
    using UnityEngine;

    /// <summary>
    /// Which input device drives which local player.
    /// </summary>
    public static class LocalPlayerInputs {
        public class InputMap {
            public PlayerInputActions InputActions { get; private set; }

            // Heard by the button prompts. A player keeps the device it joined with, so it is
            // never raised here.
            public event Action OnDeviceChanged;

            public InputMap(InputDevice device) {
                InputActions = new PlayerInputActions(device);
            }
        }

        static readonly Dictionary<GameObject, InputMap> playerMap = new Dictionary<GameObject, InputMap>();

        public static Dictionary<GameObject, InputMap> GetPlayerMap() {
            // Players destroyed without being removed (e.g. by a scene change) drop out here.
            var gone = new List<GameObject>();
            foreach (var player in playerMap.Keys) {
                if (player == null) {
                    gone.Add(player);
                }
            }
            foreach (var player in gone) {
                playerMap.Remove(player);
            }
            return playerMap;
        }

        /// <summary>
        /// Gives the new player the device (null = keyboard).
        /// </summary>
        public static InputMap MapDevice(GameObject player, InputDevice device) {
            var map = new InputMap(device);
            playerMap[player] = map;
            return map;
        }

        public static void UnmapPlayer(GameObject player) {
            playerMap.Remove(player);
        }
    }
}
