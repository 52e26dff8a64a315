/*
 * Creates the networked player object for each client after a half-second delay. The master
 * enables spawning and instantiates its own player. The master's canSpawn flag is streamed to
 * clients, and a client that receives true sends one request to the master. The master checks that
 * this client owns no tagged player yet, then tells that client to instantiate its own player. In
 * local multiplayer without force, the lobby players are recreated instead.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
    public class PlayerSpawner : Photon.PunBehaviour, IPunObservable
    {
        [SerializeField]
        private GameObject playerPrefab;

        /// <summary>
        /// Set once instantiated; while it exists, later CreatePlayer calls instantiate nothing.
        /// </summary>
        private GameObject localPlayer;

        [SerializeField]
        private bool force = false;

        private bool canSpawn = false;
        /// <summary>
        /// Limits each client to one request per spawner instance; this class never resets it.
        /// </summary>
        private bool hasRequested = false;

        private IEnumerator Start()
        {
            // A client reaches RequestPlayer here only if canSpawn is already true, and
            // hasRequested stops a second request.
            yield return new WaitForSeconds(0.5f);
            if (PhotonNetwork.isMasterClient)
            {
                canSpawn = true;
                CreatePlayer();
            }
            else
            {
                if (canSpawn)
                {
                    RequestPlayer();
                }
            }
        }

        private void RequestPlayer()
        {
            if (!hasRequested)
            {
                hasRequested = true;
                photonView.RPC("RPCRequestSpawnPlayer", PhotonTargets.MasterClient, PhotonNetwork.player);
            }
        }

        private void CreatePlayer()
        {
            // Local multiplayer creates no networked player unless force is set. The local players
            // that came from the lobby are made again instead.
            if (GameController.IsLocalMultiplayer && !force)
            {
                LocalPlayerInputs.RecreatePlayers(playerPrefab.name);
                return;
            }

            if (!canSpawn)
            {
                return;
            }

            if (localPlayer == null)
            {
                if (playerPrefab == null)
                {
                    Debug.LogError("<Color=Red><a>Missing</a></Color> playerPrefab Reference. Please set it up in GameObject 'PlayerSpawner'", this);
                }
                else
                {
                    // Instantiated over Photon by prefab name, which Photon resolves from a
                    // Resources folder.
                    localPlayer = PhotonNetwork.Instantiate(this.playerPrefab.name,
                        new Vector3(0f, 50f, 0f),
                        Quaternion.identity, 0);
                }
            }
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.isWriting)
            {
                // Only the owner writes. A receiver that reads true sends its request, so enabling
                // spawning on the master also releases waiting clients.
                stream.SendNext(canSpawn);
            }
            else
            {
                canSpawn = (bool)stream.ReceiveNext();
                if (canSpawn)
                {
                    RequestPlayer();
                }
            }
        }

        public static void SetPlayerSpawnerEnabled(bool enabled)
        {
            // Changes the flag on the first PlayerSpawner found. On the master, the new value then
            // reaches clients through serialization.
            var spawner = FindObjectOfType<PlayerSpawner>();
            if (spawner != null)
            {
                spawner.canSpawn = enabled;
            }
        }

        [PunRPC]
        private void RPCRequestSpawnPlayer(PhotonPlayer playerID)
        {
            // Runs on the master. It refuses when spawning is disabled or when the requester
            // already owns a tagged player object, judged by PhotonView owner.
            if (canSpawn)
            {
                GameObject[] players = GameObject.FindGameObjectsWithTag(Tags.Player);
                foreach (GameObject player in players)
                {
                    if (player != null)
                    {
                        PhotonView view = player.GetComponent<PhotonView>();
                        if (view != null && view.owner == playerID)
                        {
                            Debug.Log("Failed to request a player, player already exists for player: " + playerID);
                            return;
                        }
                    }
                }
                // Targets only the requesting player, which then instantiates the object with
                // itself as owner.
                photonView.RPC("RPCCreatePlayerOnClient", playerID);
            }
        }

        [PunRPC]
        private void RPCCreatePlayerOnClient()
        {
            // CreatePlayer still checks canSpawn on the client, which depends on the streamed
            // value.
            CreatePlayer();
        }
    }
}
