/*
 * Shows the scoreboard and, optionally, the round replay after a round. On entry the state sends
 * score packets to the panel, records statistics, and puts every player into a started, input-less
 * spectator mode. The master records each player as dead or finished. Once all players are
 * accounted for, someone readies up, or a player leaves, the state ends through
 * DelayedReplayFinish. That method turns the replay off everywhere, disables bombs, wipes the
 * screen and requests the next state. The finishing flag keeps this end sequence from overlapping
 * itself, and ExitState stops any pending coroutine.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

using com.lordelix.TIAD.UI;
using com.lordelix.TIAD.statistics;

namespace com.lordelix.TIAD
{
	public class ReplayGameState : BaseGameState, IPlayerStateChangeHandler, INetworkGameEvents, IReplayReadyEventHandler
	{
		[SerializeField]
		protected HidingPanel playersPanel;
		[SerializeField]
		private Button showReplayButton;
		[SerializeField]
		private Button continueButton;
		[SerializeField]
		private ScorePanel scorePanel;
		[SerializeField]
		private PlayerPanel playerInfos;


		/// <summary>
		/// A player appears in at most one of these two lists; only the master adds to them, and
		/// their combined size decides when the round is over.
		/// </summary>
		private List<GameObject> deadPlayers = new List<GameObject>();
		private List<GameObject> finishedPlayers = new List<GameObject>();

		/// <summary>
		/// Set when the score animation completes; Update ignores ready and replay-toggle input
		/// until then.
		/// </summary>
		private bool scoreboardFinished;
		/// <summary>
		/// True while the end sequence runs, so a repeat call only resends the disable RPC and
		/// OnNetPlayerDestroyed does not start the end again.
		/// </summary>
		private bool finishing;

		protected override GameController.GameState StateType
		{
			get { return (GameController.GameState.ReplayGame); }
		}

		protected override float TimeLimit
		{
			get { return(-1f); }
		}

		protected void Start()
		{
			scorePanel.OnAnimationComplete += CompletedScoreAnimation;

			showReplayButton.onClick.AddListener(OnShowReplayButtonPressed);
			continueButton.onClick.AddListener(OnContinueButtonPressed);
		}


		public void OnPlayerKilled(GameObject player)
		{
			if(!ActiveState)
			{
				return;
			}

			// NPC deaths never count toward the end of the replay.
			if(Tags.IsNPC(player))
			{
				return;
			}

			if(PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
			{
				if(finishedPlayers.Contains(player) || deadPlayers.Contains(player))
				{
					return;
				}

				deadPlayers.Add(player);
				CheckForReplayFinished();
			}
		}

		public void OnPlayerFinished(GameObject player, GoalTrigger goal)
		{
			if(!ActiveState)
			{
				return;
			}
			// The goal effect plays on every client, but only the master records the finish.
			goal.PlayGoalEffect();
			
			if(PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
			{
				if(finishedPlayers.Contains(player) || deadPlayers.Contains(player))
				{
					return;
				}
				finishedPlayers.Add(player);
				CheckForReplayFinished();
			}
		}

		private void ClearProjectiles()
		{
			foreach(GameObject projectile in GameObject.FindGameObjectsWithTag(Tags.Projectile))
			{
				projectile.gameObject.SetActive(false);
			}
		}

		private void CheckForReplayFinished()
		{
			int playerCount = GameController.Instance.GetPlayerCount();
			// For example, 3 players with 2 dead and 1 finished give 3 >= 3. Using >= also ends
			// the round when the reported count has dropped below the number already recorded.
			if(deadPlayers.Count + finishedPlayers.Count >= playerCount)
			{
				AllPlayersDead();
			}
		}


		[PunRPC]
		private void RpcEndReplayFixup()
		{
			GameObject[] platforms = GameObject.FindGameObjectsWithTag (Tags.Trap);
			foreach(GameObject platform in platforms)
			{
				ExecuteEvents.Execute<ITrapEventHandler>(platform, null, (x, y) => x.DisableBomb());
			}
		}
		
		private IEnumerator DelayedReplayFinish()
		{
			yield return new WaitForSeconds(0.25f);
			// The replay is switched off on all clients even on a repeated call, before the
			// finishing guard.
			photonView.RPC ("RpcDisableReplay", PhotonTargets.All);
			if(!finishing)
			{
				scorePanel.Hide();
				
				photonView.RPC ("RpcEndReplayFixup", PhotonTargets.All);
				
				finishing = true;
				
				photonView.RPC ("RpcReplayEndScreenWipe", PhotonTargets.All, GameController.Instance.HasPendingPlayers);
				
				// One second passes for the wipe, and the state change is requested only if the
				// state is still active.
				yield return new WaitForSeconds(1f);
				
				if(ActiveState)
				{
					ExecuteEvents.Execute<IGameStateChangeRequestHandler>(gameObject, null, (x, y) => x.MoveToNextState());
				}
				
				finishing = false;
			}
		}
		
		[PunRPC]
		private void RpcDisableReplay()
		{
			ReplaySystem.Instance.CurrentState = ReplaySystem.State.Off;
		}
		
		[PunRPC]
		private void RpcReplayEndScreenWipe(bool hasPendingPlayers)
		{		
			// No wipe runs while the waiting-next-round overlay is shown, matching EnterState,
			// which skips its show wipe in that case.
			if(!WaitingNextRoundOverlay.IsShowing)
			{
				StartCoroutine(ScreenWipe.Instance.HideScreen(ScreenWipe.WipeMessageType.None));
			}
		}
		
		[PunRPC]
		private void RpcReplayGameStateSetTimerDisabled()
		{
			SyncTime.IgnoreSyncing = disabledTimer = true;
		}
		
		private void AllPlayersDead()
		{
			// Timer syncing is disabled locally, and by the master on all other clients, before
			// bombs are disabled. The end follows after 2 s, then after DelayedReplayFinish's 0.25
			// s.
			SyncTime.IgnoreSyncing = disabledTimer = true;
			
			if(PhotonNetwork.isMasterClient)
			{
				photonView.RPC("RpcReplayGameStateSetTimerDisabled", PhotonTargets.Others);
			}
			
			photonView.RPC ("RpcEndReplayFixup", PhotonTargets.All);
			
			StartCoroutine(AllPlayersDeadDelayedEnd());
		}
		
		private IEnumerator AllPlayersDeadDelayedEnd()
		{
			yield return new WaitForSeconds(2f);
			EndScoreReplayState();
		}
		
		protected override void EnterState()
		{
			playerInfos.ClearAllPlayers();

			scoreboardFinished = false;
			if(!WaitingNextRoundOverlay.IsShowing)
			{
				StartCoroutine(ScreenWipe.Instance.ShowScreen());
			}

			// The replay mode is chosen before base.EnterState runs.
			if(GameController.Instance.WillShowReplay)
			{				
				ReplaySystem.Instance.CurrentState = ReplaySystem.State.Replaying;
			}
			else
			{
				ReplaySystem.Instance.CurrentState = ReplaySystem.State.Off;
			}
			
			base.EnterState();
			OnEnterGameState();
			scorePanel.Show();
			
			SendScores();
		}
		
		private void OnEnterGameState()
		{
			MusicController.PlayTheme(MusicController.MusicThemes.Replay, 0f);
			
			deadPlayers.Clear();
			finishedPlayers.Clear();

			// Disable the spectator panel
			SpectatorPanel.SetTempDisable(true);
			playersPanel.Hide(disableCheck: true);
			
			// This basically makes sure that some stuff is cleared out properly.
			ClearProjectiles();		
			GameObject[] players = PlayerHelper.GetPlayers ();
			foreach(GameObject player in players)
			{
				// Each player is started, then has input disabled and invincibility cleared, so
				// characters replay without local control.
				ExecuteEvents.Execute<ICharacterStateHandler>(player, null, (x, y) => x.OnGameStart());
				ExecuteEvents.Execute<ICharacterEnableInputHandler>(player, null, (x, y) => x.EnableInput(false));
				ExecuteEvents.Execute<ICharacterStateHandler>(player, null, (x, y) => x.OnSetInvincible(false));
			}
			// Also reset traps so we get proper client side collisions
			GameController.Instance.ResetAllTraps();
			GameController.Instance.AllTrapsGameStart();
			
			foreach(GameObject player in PlayerHelper.GetPlayers())
			{
				ExecuteEvents.Execute<ICharacterForceSpectatorMode>(player, null, (x, y) => x.ForceSpectatorMode(true));
			}
		}

		protected override void ExitState()
		{
			// Cancels any pending end or score coroutine so it cannot fire after exit;
			// base.ExitState runs last.
			StopAllCoroutines();
			
			playersPanel.Hide(disableCheck: true);
			scorePanel.Hide();
			
			SpectatorPanel.SetTempDisable(false);
			SpectatorPanel.Hide();
			
			GameObject[] players = PlayerHelper.GetPlayers();
			foreach(GameObject player in players)
			{
				ExecuteEvents.Execute<ICharacterStateHandler>(player, null, (x, y) => x.OnGameEnd());
			}
			
			ReplaySystem.Instance.CurrentState = ReplaySystem.State.Off;

			if(PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
			{
				// Only the master or an offline session resets the networked pool.
				NetworkedPoolSystem.Instance.ResetPooledObjects();
			}
			
			base.ExitState();
		}
		
		private void MoveToNextState()
		{
			if(ActiveState)
			{
				ExecuteEvents.Execute<IGameStateChangeRequestHandler>(gameObject, null, (x, y) => x.MoveToNextState());
			}
		}
		
		public void OnGamePlayerConnected(PhotonPlayer photonPlayer)
		{

		}
		
		public void OnGamePlayerDisconnected(GameObject player)
		{

		}
		
		public void OnNetPlayerCreated(GameObject player)
		{

		}
		
		public void OnNetPlayerDestroyed(GameObject player)
		{			
			if(PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
			{
				// Any dead players on scoreboard screen will leave and remove from the game, so end scene
				if(ActiveState && !finishing)
				{
					// Ends through the same delayed path that a ready-up uses.
					EndScoreReplayState();
				}
			}
		}
				
		private void SendScores()
		{
			GameObject[] players = PlayerHelper.GetPlayers();
			
			PlayerScorePacket[] playerInfos = new PlayerScorePacket[players.Length];
			int survivedCount = 0;
			for(int i = 0; i < players.Length; ++i)
			{
				PlayerScore score = players[i].GetComponent<PlayerScore>();
				PlayerKillTracker killTracker = players[i].GetComponent<PlayerKillTracker>();
				PlayerCoinCollection coinCollection = players[i].GetComponent<PlayerCoinCollection>();
				
				int currentScore = score.Score;
				// If the player scored last round, their displayed starting score is one lower,
				// and IncreaseScore carries the same flag. survivedCount counts these players for
				// analytics.
				if(score.ScoreLastRound)
				{
					survivedCount++;
					currentScore--;
				}
				// This round's bonus points are the coins collected plus the awards earned.
				int bonusPoints = coinCollection.CoinsCollected + score.Awards.Count;

				// Starting bonus points are the earlier total wrapped by the floored Modulo. For
				// example, BonusPoints 7, this round 2 and a limit of 3 give (7 - 2) mod 3 = 2.
				int startingBonusPoints = Modulo(score.BonusPoints - bonusPoints, Config.Game.ScoreLimits.BonusPointsForTrap);

				if(killTracker.Killer != null)
				{
					// The kill is recorded on the victim's score and, when the killer has a
					// PlayerScore, on the killer's score too.
					score.AddPlayerDeath(killTracker.Killer, killTracker.KillerTrapType);
					
					PlayerScore killerScore = killTracker.Killer.GetComponent<PlayerScore>();
					if(killerScore != null)
					{	
						killerScore.AddPlayerKill(players[i], killTracker.KillerTrapType);
					}
				}

				playerInfos[i] = new PlayerScorePacket
				{
					Player = players[i],
					CurrentScore = currentScore,
					IncreaseScore = score.ScoreLastRound,
					Survived = !killTracker.Died,
					TargetScore = GameController.Instance.TargetScore,
					Awards = score.Awards,
					Killer = killTracker.Killer,
					KillerTrap = killTracker.KillerTrapType,
					CoinsCollected = coinCollection.CoinsCollected,
					BonusPoints = bonusPoints,
					StartingBonusPoints = startingBonusPoints
				};

				// STATISTICS
				score.coinsCount += coinCollection.CoinsCollected;
				score.awardsCount += score.Awards.Count;

				if(!killTracker.Died)
					score.survivedCount++;


				// Global statistics are counted only where HasGameAuthority is true: this player's
				// trap death, a trap kill for each other player whose killer is this one, and each
				// award received.
				if(score.HasGameAuthority())
				{
					if(killTracker.Killer != null)
						Statistics.GameStats.Traps.TrapDeaths[(int)killTracker.KillerTrapType]++;

					for(int p = 0; p < players.Length; p++)
					{
						if(players[p] == players[i])
							continue;

						PlayerKillTracker tracker = players[p].GetComponent<PlayerKillTracker>();
						if(tracker.Killer == players[i])
							Statistics.GameStats.Traps.TrapKills[(int)tracker.KillerTrapType]++;
					}				

					foreach(PlayerScore.TrapAwards award in score.Awards)
					{
						Statistics.GameStats.Awards.AwardsReceived[(int)award]++;
					}
				}
			}
			
			ShowScorePacket packet = new ShowScorePacket(playerInfos, GameController.Instance.FailCount, GameController.Instance.MaximumFails);
			scorePanel.SendScorePacket(packet);

			if(PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
			{
				// Only the master or an offline session reports the round to analytics.
				GameAnalytics.RoundPlayed(LevelGeneration.CurrentLevelFilePath, survivedCount);
			}
		}

		private int Modulo(int a, int b)
		{
			// A floored modulo, whose result takes the sign of b, unlike C#'s %. For example, a =
			// -3 and b = 5 give floor(-0.6) = -1, so -3 - 5 * -1 = 2, where -3 % 5 gives -3.
			return a - (b * Mathf.FloorToInt((float)a/(float)b));
		}
		
		private void CompletedScoreAnimation()
		{
			StartCoroutine(CompletedDelay());
		}
		
		private IEnumerator CompletedDelay()
		{
			// Set before the 2 s wait so ready and toggle input work at once; after the wait the
			// panel switches to the replay if it is not already showing it.
			scoreboardFinished = true;
			yield return new WaitForSeconds(2f);
			if(!scorePanel.ShowingReplay)
			{
				scorePanel.ToggleShowingReplay();
			}
		}
		
		private void EndScoreReplayState()
		{
			StartCoroutine(DelayedReplayFinish());
		}
		
		[PunRPC]
		private void CmdReadyUp()
		{
			EndScoreReplayState();
		}

		private void ReadyUpPressed()
		{
			if(NetPlayer.GetLocalNetPlayer() != null)
			{
				// Sends CmdSkipReplay on the local NetPlayer to the master; nothing is sent when
				// there is no local NetPlayer.
				NetPlayer.GetLocalNetPlayer().photonView.RPC("CmdSkipReplay", PhotonTargets.MasterClient);
			}
		}

		private void OnContinueButtonPressed()
		{
			if(ActiveState)
			{
				ReadyUpPressed();
			}
		}

		private void OnShowReplayButtonPressed()
		{
			if(ActiveState)
			{
				scorePanel.ToggleShowingReplay();
			}
		}

		protected override void Update()
		{
			base.Update();

			if(ActiveState && scoreboardFinished)
			{
				// Ready up
				if(GameController.IsLocalMultiplayer)
				{
					// In local multiplayer each local player's inputs are checked, so two presses
					// in one frame send two requests.
					foreach(KeyValuePair<GameObject, LocalPlayerInputs.InputMap> controlsLocalPlayer in LocalPlayerInputs.GetPlayerMap())
					{
						if(GameInput.GetInControlActionDown(GameInput.ButtonAction.Ready, controlsLocalPlayer.Value.InputActions))
						{
							ReadyUpPressed();
						}
					}
				}
				else
				{
					if(GameInput.GetButtonActionDown(GameInput.ButtonAction.Ready))
					{
						ReadyUpPressed();
					}
				}

				// Toggle Replay
				if(GameController.IsLocalMultiplayer)
				{
					foreach(KeyValuePair<GameObject, LocalPlayerInputs.InputMap> controlsLocalPlayer in LocalPlayerInputs.GetPlayerMap())
					{
						if(GameInput.GetInControlActionDown(GameInput.ButtonAction.NextTrap, controlsLocalPlayer.Value.InputActions))
						{
							scorePanel.ToggleShowingReplay();
						}
					}
				}
				else
				{
					if(GameInput.GetButtonActionDown(GameInput.ButtonAction.NextTrap))
					{
						scorePanel.ToggleShowingReplay();
					}
				}
			}
		}

		public void OnPlayerSkip(NetPlayer player)
		{
		}

		public void Readyup(GameObject player)
		{
			// Asks the master to run the delayed end path through CmdReadyUp.
			photonView.RPC("CmdReadyUp", PhotonTargets.MasterClient);
		}

		public void OnPlayerLateGameJoin(GameObject player)
		{
			// Re-evaluates the end condition against the current player count.
			if(ActiveState)
				CheckForReplayFinished();
		}
	}
}
