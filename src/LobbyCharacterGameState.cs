/*
 * Runs the pre-game lobby, where players move and die freely until everyone is ready. On the
 * master or offline, entering the state restarts the level and starts each character, and killed
 * players are respawned after a delay. A ready press is sent as an RPC, and a 0.35 s poll later
 * reads each NetPlayer's IsReady into SetReady. SetReady plays feedback, updates the button fill,
 * and starts or cancels a 3-2-1 countdown. If every player is still ready when the countdown ends,
 * the master hides all screens and changes scene.
 */
using com.lordelix.TIAD.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

namespace com.lordelix.TIAD
{
	public class LobbyCharacterGameState : CharacterGameState, ILobbyReadyEventHandler, INetworkGameEvents
	{
		[SerializeField]
		private ReadyButton readyButton;

		/// <summary>
		/// Players whose ready state is locked by RpcSetReadyDisabled; SetReady returns at once for
		/// them, so they neither ready up nor cancel a countdown.
		/// </summary>
		private List<GameObject> blockedPlayers = new List<GameObject>();
		/// <summary>
		/// Players already added to the info panel, so each one is added only once across polls.
		/// </summary>
		private List<GameObject> trackedPlayers = new List<GameObject>();
		/// <summary>
		/// Players currently counted as ready; their count is compared against the game's player
		/// count to decide when the countdown may start.
		/// </summary>
		private List<GameObject> readyPlayers = new List<GameObject>();

		/// <summary>
		/// The running countdown, or null; the null check in SetReady keeps a second countdown from
		/// starting while one runs.
		/// </summary>
		private Coroutine startingCoroutine;

		/// <summary>
		/// Set when StartGame first runs and not cleared in this class, so the hide RPC and the
		/// scene change happen at most once.
		/// </summary>
		private bool startedGame;

		protected override float TimeLimit
		{
			get { return(-1f); }
		}
		
		protected override MusicController.MusicThemes MusicTheme
		{
			get { return(MusicController.MusicThemes.EndGame); }
		}

		private int GetPlayerCount()
		{
			return PlayerHelper.GetPlayers().Length;
		}

		
		protected override void EnterState()
		{
			base.EnterState();
			blockedPlayers.Clear();

			if(Application.isMobilePlatform)
				playersPanel.Hide(false);
			else
				playersPanel.Show();
			
			// A lone local player can never start, because SetReady needs two ready players, so
			// the button stays hidden until OnNetPlayerCreated sees two players.
			if(GameController.IsLocalMultiplayer && GetPlayerCount() <= 1)
			{
				readyButton.Hide();
			}
			else
			{
				readyButton.Show(ReadyButton.Mode.Lobby);
			}

			if(PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
			{
				GameScripts.RestartGame(new LevelGeneration.LevelBoundaries());
				GameObject[] players = PlayerHelper.GetPlayers();
				foreach(GameObject player in players)
				{
					playerInfos.SetIcon(player, PlayerInfoPanel.IconType.Character);
					ExecuteEvents.Execute<ICharacterStateHandler>(player, null, (x, y) => x.OnGameStart());
				}
			}
			// The poll keeps running until ActiveState turns false.
			StartCoroutine(UpdatePlayerInfoBar());
		}
		
		
		public override void OnPlayerKilled(GameObject player)
		{
			if(!ActiveState)
			{
				return;
			}

			if(PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
			{
				// Respawning is driven only by the master or an offline session, 1.5 s after the
				// death.
				StartCoroutine(RespawnPlayer(player));
			}		
		}

		private IEnumerator RespawnPlayer(GameObject player)
		{
			yield return new WaitForSeconds(1.5f);
			GameScripts.RespawnPlayer(player, new LevelGeneration.LevelBoundaries());
		}

		private IEnumerator UpdatePlayerInfoBar()
		{
			while(ActiveState)
			{
				List<GameObject> activePlayers = new List<GameObject>(PlayerHelper.GetPlayers());
				foreach(GameObject player in activePlayers)
				{
					if(!trackedPlayers.Contains(player) && player != null)
					{
						playerInfos.AddPlayer(player);
						trackedPlayers.Add(player);
					}
					playerInfos.UpdatePlayerPanel(player);

					NetPlayer netPlayer = player.GetComponent<NetPlayer>();
					// Every poll feeds the networked flag into SetReady; an unchanged flag alters
					// no list but still re-runs the start check.
					SetReady(player, netPlayer.IsReady);

				}
				yield return new WaitForSeconds(0.35f);
			}
		}

		public void OnPlayerReady(NetPlayer player)
		{
			// Sends the opposite of the current flag to every client, so a press toggles; the
			// local lists change only when the poll next reads IsReady.
			player.photonView.RPC("CmdSetLobbyReady", PhotonTargets.All, !player.IsReady);
		}

		public void SetReady(GameObject player, bool ready)
		{
			if(blockedPlayers.Contains(player))
			{
				return;
			}

			bool changedReadyState = false;
			// The Contains checks make adding and removing idempotent, so sound, panel and fill
			// updates fire only on a real change.
			if(ready && !readyPlayers.Contains(player))
			{
				changedReadyState = true;
				readyPlayers.Add(player);
			} 
			if(!ready && readyPlayers.Contains(player))
			{
				changedReadyState = true;
				readyPlayers.Remove(player);
			}

			if(changedReadyState)
			{
				UISoundsManager.Instance.PlaySound(ready ? UISoundsManager.SoundType.Confirm : UISoundsManager.SoundType.UnReady);
				playerInfos.SetReady(player, ready);
				UpdateReadyButtonCount();
			}

			// Local multiplayer needs at least two ready players, while online play can start with
			// one. For example, two local players both ready give 2 >= 2 and 2 == 2, so the
			// countdown starts.
			bool canStart = GameController.IsLocalMultiplayer ? readyPlayers.Count >= 2 : true;
			if(canStart && readyPlayers.Count == GameController.Instance.GetPlayerCount() && startingCoroutine == null)
			{
				startingCoroutine = StartCoroutine(StartGameDelay());				
			}
			else if(!ready || !canStart)
			{
				if(startingCoroutine != null)
				{
					StopCoroutine(startingCoroutine);
					startingCoroutine = null;
					readyButton.SetCountdownText(string.Empty);
				}
			}
		}

		private void UpdateReadyButtonCount()
		{
			// The fill is the ready fraction; for example, 1 of 4 ready gives 0.25.
			readyButton.SetNewFill((float)readyPlayers.Count / GameController.Instance.GetPlayerCount(), false);
		}

		private IEnumerator StartGameDelay()
		{
			// About 2.15 s of countdown (0.65 + 0.75 + 0.75) runs before the final check.
			readyButton.SetCountdownText("3");
			yield return new WaitForSeconds(0.65f);			
			readyButton.SetCountdownText("2");
			yield return new WaitForSeconds(0.75f);			
			readyButton.SetCountdownText("1");
			yield return new WaitForSeconds(0.75f);
			
			// Re-checks because players may have unreadied or left during the wait; only the
			// master starts, and other clients only show the go text.
			if(readyPlayers.Count == GameController.Instance.GetPlayerCount())
			{
				readyButton.SetCountdownText(LocalisationManager.GetLocalisedString("game_countdown_go"));

				if(PhotonNetwork.isMasterClient)
				{
					StartGame();
				}
			}
			else
			{
				// Ended without starting, so the next all-ready poll may count down again.
				startingCoroutine = null;
				readyButton.SetCountdownText(string.Empty);
			}
		}

		private void StartGame()
		{
			if(startedGame)	
				return;

			startedGame = true;
			// Every client hides its screen, but only this client goes on to the scene change.
			photonView.RPC("RpcHideScreen", PhotonTargets.All);
			StartCoroutine(StartGameCoroutine());
		}

		private IEnumerator StartGameCoroutine()
		{
			PlayerSpawner.SetPlayerSpawnerEnabled(false);
			// Spawning is disabled first, then 1.5 s pass before the scene change.
			yield return new WaitForSeconds(1.5f);			
			TIADPhotonManager.Instance.ChangeToGameScene();
		}

		[PunRPC]
		private void RpcHideScreen()
		{
			MusicController.PlayTheme(MusicController.MusicThemes.None, -1f);
			StartCoroutine(ScreenWipe.Instance.HideScreen(GameController.IsLocalMultiplayer ? ScreenWipe.WipeMessageType.StartingGame : ScreenWipe.WipeMessageType.Game));
		}

		public override void OnNetPlayerCreated(GameObject player)
		{
			// A player made after the lobby began is placed and started as EnterState does.
			if(ActiveState && (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode))
			{
				GameScripts.RespawnPlayer(player, new LevelGeneration.LevelBoundaries(), true);
				ExecuteEvents.Execute<ICharacterStateHandler>(player, null, (x, y) => x.OnGameStart());
			}
			// Reaching exactly two local players undoes the hide made when only one remained.
			if(GameController.IsLocalMultiplayer && GetPlayerCount() == 2)
			{
				readyButton.Show(ReadyButton.Mode.Lobby);
			}
			UpdateReadyButtonCount();
		}

		public override void OnNetPlayerDestroyed(GameObject player)
		{
			readyPlayers.Remove(player);
				
			playerInfos.RemovePlayer(player);
			
			// Cancels a running local countdown when the reported count minus one is at most one;
			// for example, a reported 2 gives 1.
			if(startingCoroutine != null && GameController.IsLocalMultiplayer && GetPlayerCount() - 1 <= 1)
			{
				StopCoroutine(startingCoroutine);
				startingCoroutine = null;
				readyButton.SetCountdownText(string.Empty);
			}

			if(GameController.IsLocalMultiplayer && GetPlayerCount() <= 1)
			{
				readyButton.Hide();
			}

			UpdateReadyButtonCount();
		}

		protected override void DoRandomTutorial()
		{
			StartCoroutine(TutorialScript());
		}

		private IEnumerator TutorialScript()
		{
			yield return new WaitForSeconds(3f);
			// The tutorial appears 3 s after the call, with the variant chosen by local or online
			// play.
			TutorialSystem.Instance.ShowTutorial(GameController.IsLocalMultiplayer ? TutorialSystem.TutorialEnum.LobbyLocalMutliplayer : TutorialSystem.TutorialEnum.LobbyOnline);
		}

		public void SetReadyDisabled(GameObject player, bool disabled)
		{
			// Sends the player's view id so that each client can find the same object and update
			// its own blocked list.
			photonView.RPC("RpcSetReadyDisabled", PhotonTargets.All, player.GetComponent<PhotonView>().viewID, disabled);
		}

		[PunRPC]
		protected void RpcSetReadyDisabled(int playerViewId, bool disabled)
		{
			PhotonView targetPlayerView = PhotonView.Find(playerViewId);
			if(targetPlayerView != null)
			{
				GameObject targetPlayer = PhotonView.Find(playerViewId).gameObject;
				if(disabled)
				{
					// The player is unreadied before being blocked, because SetReady returns early
					// for blocked players and could not clear the ready state afterwards.
					if(!blockedPlayers.Contains(targetPlayer))
					{
						if(readyPlayers.Contains(targetPlayer))
						{
							SetReady(targetPlayer, false);
						}
						blockedPlayers.Add(targetPlayer);
					}
				}
				else
				{
					if(blockedPlayers.Contains(targetPlayer))
					{
						blockedPlayers.Remove(targetPlayer);
					}
				}
			}
		}

	}
}
