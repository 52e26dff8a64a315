using System.Collections;
using System.Collections.Generic;
using com.lordelix.TIAD.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// The round: players run the level until each has died or reached the goal, or the time is
    /// up. The master then scores it and moves on. In the lobby the same state runs as the lobby
    /// state, without rounds.
    /// </summary>
    public class CharacterGameState : BaseGameState, IPlayerStateChangeHandler, INetworkGameEvents
    {
        [SerializeField]
        protected HidingPanel playersPanel;
        [SerializeField]
        protected PlayerPanel playerInfos;
        [SerializeField]
        private float roundTimeLimit = 60f;

        private List<GameObject> roundPlayers = new List<GameObject>();
        private List<GameObject> deadPlayers = new List<GameObject>();
        private List<GameObject> finishedPlayers = new List<GameObject>();
        private bool roundOver;

        protected override GameController.GameState StateType
        {
            get
            {
                return GameController.Instance is LobbyGameController ? GameController.GameState.LobbyState : GameController.GameState.CharacterGame;
            }
        }

        protected override float TimeLimit
        {
            get
            {
                // A challenge level brings its own limit.
                if (GameController.Instance.IsChallengeMode && CurrentChallengeData.TimeLimit > 0f)
                {
                    return CurrentChallengeData.TimeLimit;
                }
                return roundTimeLimit;
            }
        }

        protected virtual MusicController.MusicThemes MusicTheme
        {
            get { return MusicController.MusicThemes.Game; }
        }

        private bool IsRound
        {
            get { return StateType == GameController.GameState.CharacterGame; }
        }

        protected override void EnterState()
        {
            base.EnterState();
            MusicController.PlayTheme(MusicTheme);
            DoRandomTutorial();

            if (IsRound)
            {
                StartRound();
            }
        }

        private void StartRound()
        {
            roundOver = false;
            deadPlayers.Clear();
            finishedPlayers.Clear();
            roundPlayers = new List<GameObject>(PlayerHelper.GetPlayers());

            foreach (GameObject player in roundPlayers)
            {
                player.GetComponent<PlayerKillTracker>().Clear();
                player.GetComponent<PlayerCoinCollection>().Clear();
                ExecuteEvents.Execute<ICharacterStateHandler>(player, null, (x, y) => x.OnGameStart());
                ExecuteEvents.Execute<ICharacterEnableInputHandler>(player, null, (x, y) => x.EnableInput(true));
                if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
                {
                    ExecuteEvents.Execute<IScoreHandler>(player, null, (x, y) => x.ResetAwards());
                }
            }

            GameController.Instance.AllTrapsGameStart();
            ReplaySystem.Instance.CurrentState = ReplaySystem.State.Recording;
        }

        protected virtual void DoRandomTutorial()
        {
            if (TutorialSystem.Instance != null)
            {
                TutorialSystem.Instance.ShowTutorial(TutorialSystem.TutorialEnum.CharacterGameState);
            }
        }

        /// <summary>
        /// Takes part in this round and has neither died nor finished yet.
        /// </summary>
        private bool IsRunning(GameObject player)
        {
            return player != null && roundPlayers.Contains(player) && !deadPlayers.Contains(player) && !finishedPlayers.Contains(player);
        }

        public virtual void OnPlayerKilled(GameObject player)
        {
            if (!ActiveState || !IsRound || !IsRunning(player))
            {
                return;
            }
            deadPlayers.Add(player);
            CheckRoundOver();
        }

        public void OnPlayerFinished(GameObject player, GoalTrigger goal)
        {
            if (!ActiveState || !IsRound || !IsRunning(player))
            {
                return;
            }
            finishedPlayers.Add(player);
            CheckRoundOver();
        }

        /// <summary>
        /// Time is up: whoever is still running dies, which ends the round through the kills.
        /// </summary>
        protected override void TimerExpired()
        {
            if (!ActiveState || !IsRound)
            {
                return;
            }

            foreach (GameObject player in roundPlayers.ToArray())
            {
                if (IsRunning(player))
                {
                    player.GetComponent<CharacterMovement>().ForceKillLevelGenState();
                    // Counted out even when it was dead already, e.g. killed in the countdown.
                    if (!deadPlayers.Contains(player))
                    {
                        deadPlayers.Add(player);
                    }
                }
            }
            // Also ends a round whose players have all left.
            CheckRoundOver();
        }

        private void CheckRoundOver()
        {
            if (roundOver || !(PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode))
            {
                return;
            }

            foreach (GameObject player in roundPlayers)
            {
                if (IsRunning(player))
                {
                    return;
                }
            }

            roundOver = true;
            ScoreRound();
            StartCoroutine(EndRound());
        }

        private IEnumerator EndRound()
        {
            foreach (GameObject player in PlayerHelper.GetPlayers())
            {
                ExecuteEvents.Execute<ICharacterEnableInputHandler>(player, null, (x, y) => x.EnableInput(false));
            }

            // A moment to see the last death or finish.
            yield return new WaitForSeconds(1f);

            if (ActiveState)
            {
                ExecuteEvents.Execute<IGameStateChangeRequestHandler>(gameObject, null, (x, y) => x.MoveToNextState());
            }
        }

        /// <summary>
        /// Finishers score a point, the rest don't. Awards (first to finish, two or three kills
        /// with one's traps) and coins add to the bonus points, which earn extra traps.
        /// </summary>
        private void ScoreRound()
        {
            GameObject[] players = PlayerHelper.GetPlayers();
            foreach (GameObject player in players)
            {
                bool finished = finishedPlayers.Contains(player);
                var awards = new List<PlayerScore.TrapAwards>();
                if (finishedPlayers.Count > 0 && finishedPlayers[0] == player)
                {
                    awards.Add(PlayerScore.TrapAwards.FirstToFinish);
                }

                int kills = 0;
                foreach (GameObject victim in players)
                {
                    if (victim != player && victim.GetComponent<PlayerKillTracker>().Killer == player)
                    {
                        kills++;
                    }
                }
                if (kills >= 3)
                {
                    awards.Add(PlayerScore.TrapAwards.TripleKill);
                }
                else if (kills == 2)
                {
                    awards.Add(PlayerScore.TrapAwards.DoubleKill);
                }

                PlayerScore score = player.GetComponent<PlayerScore>();
                int coins = player.GetComponent<PlayerCoinCollection>().CoinsCollected;
                ExecuteEvents.Execute<IScoreHandler>(player, null, (x, y) =>
                {
                    foreach (PlayerScore.TrapAwards award in awards)
                    {
                        x.GiveAward(award);
                    }
                    if (finished)
                    {
                        x.IncrementScore();
                    }
                    else
                    {
                        x.DontScore();
                    }
                    x.SetBonusPointsCount(score.BonusPoints + coins + awards.Count);
                });
            }
        }

        public void OnGamePlayerConnected(PhotonPlayer photonPlayer)
        {
            // Nothing to do until the new player's character exists.
        }

        public virtual void OnNetPlayerCreated(GameObject player)
        {
            // Players take part from the start of the next round; see OnPlayerLateGameJoin.
        }

        public virtual void OnNetPlayerDestroyed(GameObject player)
        {
            if (ActiveState && IsRound)
            {
                roundPlayers.Remove(player);
                CheckRoundOver();
            }
        }

        public void OnPlayerLateGameJoin(GameObject player)
        {
            // A character made during a round sits it out until the next one.
            if (ActiveState && IsRound)
            {
                ExecuteEvents.Execute<ICharacterEnableInputHandler>(player, null, (x, y) => x.EnableInput(false));
            }
        }
    }
}
