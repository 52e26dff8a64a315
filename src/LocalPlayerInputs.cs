namespace com.lordelix.TIAD {
    using System;
    using System.Collections.Generic;
    using InControl;
    using UnityEngine;

    /// <summary>
    /// Which input device drives which local player. The players go with the master into the
    /// game scene and back to the lobby, where they are made again with their devices, profiles
    /// and looks.
    /// </summary>
    public static class LocalPlayerInputs {
        public class InputMap {
            public PlayerInputActions InputActions { get; private set; }
            // The player's profile and look; still readable once a scene change has destroyed it.
            public CharacterCustomise Customise { get; private set; }

            // Heard by the button prompts. A player keeps the device it joined with, so it is
            // never raised here.
            public event Action OnDeviceChanged;

            public InputMap(InputDevice device, CharacterCustomise customise) {
                // The keyboard player (no device) answers to its keys only.
                InputActions = new PlayerInputActions(device, device != null);
                Customise = customise;
            }
        }

        static readonly Dictionary<GameObject, InputMap> playerMap = new Dictionary<GameObject, InputMap>();
        static readonly List<InputMap> carried = new List<InputMap>();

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
            var map = new InputMap(device, player.GetComponent<CharacterCustomise>());
            playerMap[player] = map;
            return map;
        }

        public static void UnmapPlayer(GameObject player) {
            playerMap.Remove(player);
        }

        /// <summary>
        /// A local player for the device, named after its profile.
        /// </summary>
        public static InputMap CreatePlayer(string prefabName, InputDevice device, int profileIndex) {
            var player = PhotonNetwork.Instantiate(prefabName, new Vector3(0f, 50f, 0f), Quaternion.identity, 0);
            player.name = Config.User.LocalPlayers.Players[profileIndex].PlayerName;
            player.GetComponent<CharacterCustomise>().LocalPlayerProfileIndex = profileIndex;
            return MapDevice(player, device);
        }

        /// <summary>
        /// Before the scene changes: the players to make again in the next one.
        /// </summary>
        public static void CarryPlayers() {
            carried.AddRange(GetPlayerMap().Values);
        }

        /// <summary>
        /// The carried players, made again; returns their maps.
        /// </summary>
        public static List<InputMap> RecreatePlayers(string prefabName) {
            var made = new List<InputMap>();
            foreach (var map in carried) {
                var look = map.Customise;
                var player = CreatePlayer(prefabName, map.InputActions.Device, look.LocalPlayerProfileIndex);
                var customise = player.Customise;
                customise.CmdRequestBodyValueChange(look.BodyColor);
                customise.CmdRequestHatColourChange(look.HatColor);
                customise.CmdRequestHatDetailColourChange(look.HatDetailColor);
                customise.CmdRequestHatTypeChange(look.HatType);
                customise.CmdRequestLegValueChange(look.LegColor);
                customise.CmdRequestSkinValueChange(look.SkinColor);
                made.Add(player);
            }
            carried.Clear();
            return made;
        }
    }
}
