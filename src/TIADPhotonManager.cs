using System.Collections;
using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Creates the room and moves everyone between the lobby and game scenes. It outlives the
    /// scenes, and keeps the settings of the room it created for the scenes to read.
    /// </summary>
    public class TIADPhotonManager
    {
        public const string LobbyScene = "Lobby";
        public const string GameScene = "Game";

        public class CreateGamePacket
        {
            public string GameName { get; set; }
            public int MaxPlayers { get; set; }
            public string Password { get; set; }
            public bool LocalPlayGame { get; set; }
            public bool ChallengeMode { get; set; }
            public ChallengeLevelsXML.Level ChallengeLevel { get; set; }
        }

        private static TIADPhotonManager instance;

        public static TIADPhotonManager Instance
        {
            get { return instance ?? (instance = new TIADPhotonManager()); }
        }

        private CreateGamePacket createdGame;

        /// <summary>
        /// The settings of the room we are in, or null outside a room we created.
        /// </summary>
        public CreateGamePacket CurrentGame
        {
            get { return PhotonNetwork.inRoom ? createdGame : null; }
        }

        public bool IsLocalMultiplayer
        {
            get { return CurrentGame != null ? CurrentGame.LocalPlayGame : Config.User.Server.LocalPlay; }
        }

        /// <summary>
        /// A challenge goes straight to the game scene; other games meet in the lobby first.
        /// </summary>
        public IEnumerator CreateRoom(CreateGamePacket packet)
        {
            createdGame = packet;
            // Clients follow the master's scene changes.
            PhotonNetwork.automaticallySyncScene = true;
            if (!PhotonNetwork.CreateRoom(packet.GameName, new RoomOptions { MaxPlayers = (byte)packet.MaxPlayers }, null))
            {
                Debug.LogError("Could not create room " + packet.GameName);
                createdGame = null;
                yield break;
            }

            yield return new WaitUntil(() => PhotonNetwork.inRoom);
            PhotonNetwork.LoadLevel(packet.ChallengeMode ? GameScene : LobbyScene);
        }

        public void ChangeToGameScene()
        {
            if (PhotonNetwork.isMasterClient)
            {
                LocalPlayerInputs.CarryPlayers();
                PhotonNetwork.LoadLevel(GameScene);
            }
        }

        public void ReturnToLobby()
        {
            if (PhotonNetwork.isMasterClient)
            {
                LocalPlayerInputs.CarryPlayers();
                PhotonNetwork.LoadLevel(LobbyScene);
            }
        }
    }
}
