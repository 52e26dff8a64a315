using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Runs the match's state machine. The state components live on this GameObject and hear
    /// every change through IGameStateChangedHandler; the master decides the next state and sends
    /// it to all clients.
    /// </summary>
    public class GameController : Photon.PunBehaviour, IGameStateChangeRequestHandler
    {
        public enum GameState
        {
            Build,
            CharacterGame,
            EndGameState,
            LevelEditState,
            LevelGeneration,
            LobbyState,
            PostGame,
            ReplayGame,
            Countdown
        }

        public static GameController Instance { get; private set; }

        public event Action<GameState> OnStateChanged;

        [SerializeField]
        private bool isEditor;

        private GameState activeState;
        private bool hasEnteredState;

        public bool IsEditor { get { return isEditor; } }
        public bool IsChallengeMode { get { return CurrentChallengeData.IsChallengeMode; } }

        public static bool IsInLevelEditor { get { return Instance != null && Instance.IsEditor; } }
        public static bool IsInLevelEditState { get { return IsInLevelEditor && Instance.GetActiveState() == GameState.LevelEditState; } }
        public static bool IsLocalMultiplayer { get { return TIADPhotonManager.Instance.IsLocalMultiplayer; } }
        // Neither the lobby nor the editor counts toward the player's statistics.
        public static bool StatsRecordingEnabled { get { return Instance != null && !Instance.IsEditor && !(Instance is LobbyGameController); } }

        public int TargetScore { get { return Config.Game.ScoreLimits.TargetScore; } }
        public int RoundLimit { get { return Config.Game.ScoreLimits.RoundLimit; } }
        public int MaximumFails { get { return Config.Game.ScoreLimits.MaximumFails; } }

        /// <summary>
        /// Counts the rounds started, so it is 1 during the first round.
        /// </summary>
        public int RoundNumber { get; private set; }
        /// <summary>
        /// Rounds on the current level in which nobody scored. At MaximumFails the next round gets
        /// a new level; LevelGenGameState clears the count.
        /// </summary>
        public int FailCount { get; private set; }

        public bool WillShowReplay { get { return ReplaySystem.Instance != null && ReplaySystem.Instance.HasRecording; } }

        /// <summary>
        /// Players in the room who have no character yet.
        /// </summary>
        public bool HasPendingPlayers
        {
            get
            {
                GameObject[] players = PlayerHelper.GetPlayers();
                return PhotonNetwork.playerList.Any(p => !players.Any(go => go.GetComponent<PhotonView>().owner == p));
            }
        }

        protected virtual GameState StartState { get { return GameState.LevelGeneration; } }

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private IEnumerator Start()
        {
            // One frame later every state on this object has run its own Start.
            yield return null;
            if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
            {
                EnterState(StartState);
            }
        }

        public GameState GetActiveState()
        {
            return activeState;
        }

        public bool IsReplayState()
        {
            return activeState == GameState.ReplayGame;
        }

        public int GetPlayerCount()
        {
            return PlayerHelper.GetPlayers().Length;
        }

        public void ResetFailureCount()
        {
            FailCount = 0;
        }

        public void EnterState(GameState state)
        {
            photonView.RPC("RpcChangeState", PhotonTargets.All, (int)state);
        }

        public void MoveToNextState()
        {
            GameState next = GetNextState();
            if (next != activeState)
            {
                EnterState(next);
            }
        }

        private GameState GetNextState()
        {
            switch (activeState)
            {
                case GameState.LevelGeneration:
                case GameState.Build:
                    return GameState.Countdown;
                case GameState.Countdown:
                    return GameState.CharacterGame;
                case GameState.CharacterGame:
                    return GameState.ReplayGame;
                case GameState.ReplayGame:
                    return IsMatchOver() ? GameState.EndGameState : GameState.PostGame;
                case GameState.PostGame:
                    // The level stays until too many rounds on it went without a score.
                    return FailCount >= MaximumFails ? GameState.LevelGeneration : GameState.Countdown;
                default:
                    // The lobby, the end of the match and the editor only change on request.
                    return activeState;
            }
        }

        private bool IsMatchOver()
        {
            return RoundNumber >= RoundLimit ||
                PlayerHelper.GetPlayers().Any(p => p.GetComponent<PlayerScore>().Score >= TargetScore);
        }

        [PunRPC]
        private void RpcChangeState(int state)
        {
            GameState next = (GameState)state;
            GameState left = activeState;

            if (hasEnteredState)
            {
                if (left == GameState.CharacterGame && !PlayerHelper.GetPlayers().Any(p => p.GetComponent<PlayerScore>().ScoreLastRound))
                {
                    FailCount++;
                }
                ExecuteEvents.Execute<IGameStateChangedHandler>(gameObject, null, (x, y) => x.OnStateLeft(left));
            }

            activeState = next;
            hasEnteredState = true;
            if (next == GameState.CharacterGame)
            {
                RoundNumber++;
            }

            ExecuteEvents.Execute<IGameStateChangedHandler>(gameObject, null, (x, y) => x.OnStateEntered(next));
            if (OnStateChanged != null)
            {
                OnStateChanged(next);
            }
        }

        /// <summary>
        /// The master publishes the active state's timer; every client follows it.
        /// </summary>
        public void SetCurrentTime(float time, GameState state)
        {
            photonView.RPC("RpcSyncTime", PhotonTargets.All, time, (int)state);
        }

        [PunRPC]
        private void RpcSyncTime(float time, int state)
        {
            SyncTime.SetServerTime(time);
            ExecuteEvents.Execute<IGameStateChangedHandler>(gameObject, null, (x, y) => x.OnSyncTimer(time, (GameState)state));
        }

        public void ResetAllTraps()
        {
            foreach (BaseTrap trap in FindObjectsOfType<BaseTrap>())
            {
                ExecuteEvents.Execute<ITrapEventHandler>(trap.gameObject, null, (x, y) => x.OnResetTrap());
            }
        }

        public void AllTrapsGameStart()
        {
            foreach (BaseTrap trap in FindObjectsOfType<BaseTrap>())
            {
                ExecuteEvents.Execute<ITrapEventHandler>(trap.gameObject, null, (x, y) => x.OnTrapGameStart());
            }
        }

        // Photon callback: a player joined the room.
        private void OnPhotonPlayerConnected(PhotonPlayer player)
        {
            ExecuteEvents.Execute<INetworkGameEvents>(gameObject, null, (x, y) => x.OnGamePlayerConnected(player));
        }
    }
}
