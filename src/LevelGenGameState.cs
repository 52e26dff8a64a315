/*
 * Picks, loads and spreads each level to all clients. The master, or the offline game, takes the
 * level from the config override, the challenge, or a random deck of the active levels. It reads
 * the level's metadata and sends the tile grid, flattened to bytes, to all clients by RPC. Each
 * client rebuilds the grid and runs LevelUpdate, which tears down the old level and generates the
 * new one. The master then adds trap instantiators and shares the name and author, and finally the
 * state moves on. Players who join later get the current tiles through a delayed, targeted RPC,
 * and the name and author through the Photon stream.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
	using UI;
	
	public class LevelGenGameState : BaseGameState, IEditorLoadLevelEvents, INetworkGameEvents, IPunObservable
	{
		/// <summary>
		/// Copied from the user config in Start, so a level can only be picked after Start has run.
		/// </summary>
		List<string> availableLevels;
		List<string> currentLevelDeck;
		byte[,] levelBytes;
		/// <summary>
		/// Set once the tile RPC has generated a level, which stops RpcOnLateConnected from
		/// building a second copy; reset on each entry to the state.
		/// </summary>
		bool levelLoaded = false;
		private string levelName = string.Empty;
		private string levelAuthor = string.Empty;
		private LevelXML newLevelXML;
		string levelStringData = null;

		protected override GameController.GameState StateType
		{
			get
			{
				return GameController.GameState.LevelGeneration;
			}
		}

		protected override float TimeLimit
		{
			get { return -1f; }
		}

		// Use this for initialization
		protected void Start()
        {
		    availableLevels = Config.User.Game.ActiveLevels;
        }

		/// <summary>
		/// The config level name, when set, always wins. Otherwise the deck is refilled from
		/// availableLevels whenever it is empty and one level is drawn and removed at random. With
		/// A, B, C each level comes once, in random order, before any repeats. availableLevels must
		/// not be empty here.
		/// </summary>
		string GetRandomLevelName()
		{
		    if (!string.IsNullOrEmpty(Config.Game.Level.LevelName))
		        return Config.Game.Level.LevelName;
          
			if(currentLevelDeck == null || currentLevelDeck.Count == 0)
			{
				currentLevelDeck = new List<string>(availableLevels);
			}
			
			string pickedLevel = currentLevelDeck[UnityEngine.Random.Range(0, currentLevelDeck.Count)];
			currentLevelDeck.Remove(pickedLevel);

            return pickedLevel;
        }

		public void LoadLevel(string levelName)
		{
		    CreateLevelFromFilePath(levelName);
        }

		/// <summary>
		/// On the calling machine only, this loads the metadata, applies challenge traps and time
		/// limit when in challenge mode, and records editor metadata. It then broadcasts the grid.
		/// The RPC passes width as GetLength(1) and height as GetLength(0), matching the [row,
		/// column] layout that UnflattenArray rebuilds.
		/// </summary>
		private void CreateLevelFromFilePath(string levelName)
		{
			levelStringData = string.Empty;

			XmlSerializer ser = new XmlSerializer(typeof(LevelXML));

			LevelManager.LevelMetaData levelData = LevelManager.GetLevelMetaData(levelName);

			newLevelXML = levelData.levelData;
			levelStringData = newLevelXML.TileData;
			levelBytes = levelData.levelBytes;

			if (GameController.Instance.IsChallengeMode)
			{
                CurrentChallengeData.SetTraps(newLevelXML.ChallengeTraps);
			    CurrentChallengeData.SetTimelimit(newLevelXML.ChallengeTimelimit);
			}

		    EditorMetaData.ChallengeTimer = newLevelXML.ChallengeTimelimit;
		    EditorMetaData.CurrentLevelType = newLevelXML.Type;
		    EditorMetaData.PlayerTrapTypes = newLevelXML.ChallengeTraps;

			byte[] flatLevelBytes = FlattenArray(levelBytes);

            LevelGeneration.TileSet tileset = newLevelXML.TileSet;
			photonView.RPC("RpcLoadLevel", PhotonTargets.All, flatLevelBytes, levelBytes.GetLength(1), levelBytes.GetLength(0), levelName, tileset);
		}

		/// <summary>
		/// Creates one tagged, empty object per trap in the XML, with a TrapInstantiator set not to
		/// spawn instantly. The tag lets LevelUpdate find and destroy them when the next level
		/// loads.
		/// </summary>
		void SpawnWorldTraps()
		{
			foreach(LevelXML.Trap trap in newLevelXML.Traps)
			{
				GameObject gameObject = new GameObject("Trap " + trap.TrapType + " instantiator");
				gameObject.tag = Tags.TrapInstantiators;
				gameObject.transform.position = trap.Position;
				gameObject.transform.rotation = Quaternion.Euler(trap.EulerRotation);

				TrapInstantiator trapInstantiator = gameObject.AddComponent<TrapInstantiator>();
			    trapInstantiator.InstantSpawn = false;
				trapInstantiator.type = trap.TrapType;
			}
		}

		[PunRPC]
		void RpcShowLevelDetails(string levelName, string levelAuthor)
		{
			GameLevelDetailsOverlay.ShowLevelDetails(levelName, levelAuthor);
		}

		/// <summary>
		/// Row-major: element [i, j] goes to j + i * columns. In a 2x3 grid, [1, 2] lands at index
		/// 5.
		/// </summary>
		byte[] FlattenArray(byte[,] array)
		{
			byte[] flattenedArray = new byte[array.GetLength(0) * array.GetLength(1)];

			for(int i = 0; i < array.GetLength(0); ++i)
			{
				for(int j = 0; j < array.GetLength(1); ++j)
				{
					int index = j + (i * array.GetLength(1));

					flattenedArray[index] = array[i, j];
				}
			}

			return flattenedArray;
		}

		bool IsValidLevelShape(byte[] array, int width, int height)
		{
			// Rejects null, zero or negative sizes, and any length that differs from width times
			// height. The long cast keeps a large width times height from overflowing int before
			// the compare; for example, width 3 and height 2 need exactly 6 bytes.
			return array != null && width > 0 && height > 0 && (long)width * height == array.Length;
		}

		/// <summary>
		/// Reverses FlattenArray: with width 3, index 5 gives x = 2 and y = 1, so it lands back at
		/// [1, 2].
		/// </summary>
		byte[,] UnflattenArray(byte[] array, int width, int height)
		{
			byte[,] unflattenedArray = new byte[height, width];

			for(int index = 0; index < array.Length; ++index)
			{
				int x = index % width;
				int y = index / width;

				unflattenedArray[y, x] = array[index];
			}

			return unflattenedArray;
		}

		protected override void EnterState()
		{
			base.EnterState();

			if (!WaitingNextRoundOverlay.IsShowing)
			{
				StartCoroutine(ScreenWipe.Instance.ShowScreen());
			}
			
			ReplaySystem.Instance.CurrentState = ReplaySystem.State.Off;

		    SpectatorPanel.Hide();
			// Cleared before any load starts, so the RPC that follows marks the new level as
			// loaded.
			levelLoaded = false;

		    if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
		    {
		        // In the editor nothing is loaded here. The challenge file takes priority over the
		        // random deck.
		        if (!GameController.Instance.IsEditor)
		        {
		            if (CurrentChallengeData.IsChallengeMode)
		            {
		                LoadLevel(CurrentChallengeData.CurrentLevel.File);
		            }
		            else
		            {
		                string levelName = GetRandomLevelName();
		                LoadLevel(levelName);
		            }
		        }
		    }

            GameController.Instance.ResetFailureCount();

            // Runs on every client: every living, spawned character is killed for the level
            // change, then all traps are reset.
            GameObject[] players = PlayerHelper.GetPlayers();
			foreach(var player in players)
			{
				var movement = player.GetComponent<CharacterMovement>();
				if (!movement.Dead && movement.Spawned)
				{
					movement.ForceKillLevelGenState();
				}
			}

			GameController.Instance.ResetAllTraps();
		}

		protected override void ExitState()
		{
			base.ExitState();

			foreach (GameObject go in PlayerHelper.GetPlayers())
			{
				ExecuteEvents.Execute<ICharacterShowDeathMarkers>(go, null, (x, y) => x.ResetDeathMarkers());
			}
		}

		/// <summary>
		/// A grid whose size does not fit its length is ignored, and levelLoaded stays false.
		/// </summary>
		[PunRPC]
		void RpcLoadLevel(byte[] levelData, int width, int height, string levelName, LevelGeneration.TileSet tileset)
		{
			if (!IsValidLevelShape(levelData, width, height))
			{
				return;
			}

			byte[,] tiles = UnflattenArray(levelData, width, height);
			
			LevelData data = new LevelData(levelName, tiles, tileset);
			
			levelLoaded = true;
			
			StartCoroutine(LevelUpdate(data));
		}
		
		/// <summary>
		/// The editor destroys the old level at once. Otherwise it plays the animated teardown and
		/// waits 4s before generating. Old trap instantiators are destroyed before the new level is
		/// built, so only the new level's set remains.
		/// </summary>
		IEnumerator LevelUpdate(LevelData levelData)
		{
            LevelGeneration.Instance.SetLevelDirty(false);

            if (LevelGeneration.Instance.LevelExists())
			{
				if(GameController.Instance.IsEditor)
				{
					LevelGeneration.Instance.DestroyLevelInstant();
				}
				else
				{
					LevelGeneration.Instance.DestroyExistingLevel();
					yield return new WaitForSeconds(4f);
				}
			}

			foreach (var obj in GameObject.FindGameObjectsWithTag(Tags.TrapInstantiators))
			{
				Destroy(obj);
			}
			
			LevelGeneration.Instance.GenerateNextLevel(levelData, GameController.Instance.IsEditor);

			if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
            {
                // newLevelXML is only set where CreateLevelFromFilePath ran, so this block needs
                // both that and the master or offline check. A challenge level with no name in its
                // XML falls back to the challenge's name, with no author. The details RPC is
                // skipped when the name is empty, but Discord is updated either way.
                if (newLevelXML != null)
                {
                    levelName = newLevelXML.LevelName;
                    levelAuthor = newLevelXML.LevelAuthor;

                    if (GameController.Instance.IsChallengeMode && string.IsNullOrEmpty(levelName))
                    {
                        levelName = CurrentChallengeData.CurrentLevel.Name;
                        levelAuthor = string.Empty;
                    }

                    if (!string.IsNullOrEmpty(levelName))
                    {
                        photonView.RPC("RpcShowLevelDetails", PhotonTargets.All, levelName, levelAuthor);
                    }

                    DiscordController.Instance.SetLevelName(levelName);

                    SpawnWorldTraps();
                }
            }
                
			// Projectiles left from the previous level are deactivated rather than destroyed.
			foreach (var obj in GameObject.FindGameObjectsWithTag(Tags.Projectile))
			{
				obj.gameObject.SetActive(false);
			}
            
            if (!GameController.Instance.IsEditor)
			{
			    // Outside the editor, this shows the new-level camera and waits 2s before leaving
			    // the state. The master or offline game then returns to LevelEditState in the
			    // editor, or moves to the next state otherwise.
			    ExecuteEvents.Execute<ICameraAttachHandler>(Camera.main.gameObject, null, (x, y) => x.ShowNewLevelCam());
                yield return new WaitForSeconds(2f);
			}

            if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
            {
                if (GameController.Instance.IsEditor)
                {
                    ExecuteEvents.Execute<IGameStateChangeRequestHandler>(gameObject, null, (x, y) => x.EnterState(GameController.GameState.LevelEditState));
                }
                else
                {
                    ExecuteEvents.Execute<IGameStateChangeRequestHandler>(gameObject, null, (x, y) => x.MoveToNextState());
                }
            }
		}
		
		/// <summary>
		/// Builds the level for a player who joined late, only if no level was loaded on this
		/// client yet. It passes true for the GenerateNextLevel flag that LevelUpdate fills with
		/// IsEditor.
		/// </summary>
		[PunRPC]
		public void RpcOnLateConnected(byte[] levelData, int width, int height, string levelName, LevelGeneration.TileSet tileset)
		{
			if(!levelLoaded && IsValidLevelShape(levelData, width, height))
			{
				byte[,] tiles = UnflattenArray(levelData, width, height);
			
				LevelData data = new LevelData(levelName, tiles, tileset);

				levelLoaded = true;
			
				LevelGeneration.Instance.GenerateNextLevel(data, true);
			}
		}

		/// <summary>
		/// Only the master answers joins, and none while the game is in the lobby.
		/// </summary>
		public void OnGamePlayerConnected(PhotonPlayer photonPlayer)
		{
			if(PhotonNetwork.isMasterClient)
			{
				if(GameController.Instance.GetActiveState() == GameController.GameState.LobbyState)
				{
					return;
				}

				StartCoroutine(DelayedDataSendCheck(photonPlayer));
			}
		}

		/// <summary>
		/// Waits until this state is no longer active and a level's bytes exist. It then sends the
		/// flattened grid to the new player alone, with an empty name and the current tileset. The
		/// levelBytes field is overwritten with the loaded level's bytes.
		/// </summary>
		IEnumerator DelayedDataSendCheck(PhotonPlayer photonPlayer)
		{
			yield return new WaitUntil(delegate { return !ActiveState; });

			yield return new WaitUntil(delegate { return !(LevelGeneration.LoadedLevelBytes == null); });
			
			levelBytes = LevelGeneration.LoadedLevelBytes;
			
			if(levelBytes != null)
			{
				byte[] flatLevelBytes = FlattenArray(levelBytes);

				photonView.RPC("RpcOnLateConnected", photonPlayer, flatLevelBytes, levelBytes.GetLength(1), levelBytes.GetLength(0), string.Empty, LevelGeneration.Instance.CurrentTileset);
			}
		}

		public void OnGamePlayerDisconnected(GameObject player) { }

		public void OnNetPlayerCreated(GameObject player) { }

		public void OnNetPlayerDestroyed(GameObject player) { }

		/// <summary>
		/// The owner writes the name and then the author, and readers take them in the same order,
		/// so the two calls must stay in step. Each read also updates Discord and shows the details
		/// overlay with late set.
		/// </summary>
		public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
			if (stream.isWriting)
            {
                stream.SendNext(levelName);
                stream.SendNext(levelAuthor);
            }
			else
			{
			    levelName = (string) stream.ReceiveNext();
			    levelAuthor = (string) stream.ReceiveNext();

			    DiscordController.Instance.SetLevelName(levelName);

                GameLevelDetailsOverlay.ShowLevelDetails(levelName, levelAuthor, late: true);
			}
		}

		public void OnPlayerLateGameJoin(GameObject player) { }
	}
}
