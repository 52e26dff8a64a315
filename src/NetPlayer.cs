using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// A player's network presence: its name, lobby ready flag and ready-up requests. It tells
    /// the states when it comes and goes.
    /// </summary>
    public class NetPlayer : Photon.MonoBehaviour
    {
        public bool IsReady { get; private set; }

        public static NetPlayer GetLocalNetPlayer()
        {
            foreach (NetPlayer player in FindObjectsOfType<NetPlayer>())
            {
                if (player.photonView.isMine)
                {
                    return player;
                }
            }
            return null;
        }

        public static GameObject GetLocalPlayerGameObject()
        {
            NetPlayer player = GetLocalNetPlayer();
            return player != null ? player.gameObject : null;
        }

        private void Start()
        {
            // Local multiplayer characters are named after their profile by whoever joins them.
            if (!GameController.IsLocalMultiplayer)
            {
                string nickName = photonView.owner.NickName;
                gameObject.name = string.IsNullOrEmpty(nickName) ? "Player " + photonView.owner.ID : nickName;
                // The player list is sorted by name.
                PlayerHelper.ClearCache();
            }

            if (GameController.Instance != null)
            {
                GameObject controller = GameController.Instance.gameObject;
                ExecuteEvents.Execute<INetworkGameEvents>(controller, null, (x, y) => x.OnNetPlayerCreated(gameObject));
                // Made after the level was built: the match is already under way.
                if (!(GameController.Instance is LobbyGameController) &&
                    GameController.Instance.GetActiveState() != GameController.GameState.LevelGeneration)
                {
                    ExecuteEvents.Execute<INetworkGameEvents>(controller, null, (x, y) => x.OnPlayerLateGameJoin(gameObject));
                }
            }
        }

        private void OnDestroy()
        {
            if (GameController.Instance != null)
            {
                ExecuteEvents.Execute<INetworkGameEvents>(GameController.Instance.gameObject, null, (x, y) => x.OnNetPlayerDestroyed(gameObject));
            }
        }

        private void Update()
        {
            if (GameController.Instance == null || GameController.Instance.GetActiveState() != GameController.GameState.LobbyState)
            {
                return;
            }

            if (ReadyPressed())
            {
                ExecuteEvents.Execute<ILobbyReadyEventHandler>(GameController.Instance.gameObject, null, (x, y) => x.OnPlayerReady(this));
            }
        }

        private bool ReadyPressed()
        {
            // A character whose input is off (e.g. while its customise menu is open) can't ready up.
            CharacterMovement movement = GetComponent<CharacterMovement>();
            if (!photonView.isMine || (movement != null && !movement.InputEnabled))
            {
                return false;
            }

            if (GameController.IsLocalMultiplayer)
            {
                // Each local player readies with its own device.
                LocalPlayerInputs.InputMap map;
                return LocalPlayerInputs.GetPlayerMap().TryGetValue(gameObject, out map) &&
                    GameInput.GetInControlActionDown(GameInput.ButtonAction.Ready, map.InputActions);
            }
            return GameInput.GetButtonActionDown(GameInput.ButtonAction.Ready);
        }

        /// <summary>
        /// Sent to all clients; the lobby picks the new flag up on its next poll.
        /// </summary>
        [PunRPC]
        private void CmdSetLobbyReady(bool ready)
        {
            IsReady = ready;
        }

        /// <summary>
        /// Sent to the master: this player wants the scoreboard and replay to end.
        /// </summary>
        [PunRPC]
        private void CmdSkipReplay()
        {
            ExecuteEvents.Execute<IReplayReadyEventHandler>(GameController.Instance.gameObject, null, (x, y) =>
            {
                x.OnPlayerSkip(this);
                x.Readyup(gameObject);
            });
        }
    }
}
