/*
 * Declares the IEventSystemHandler interfaces through which ExecuteEvents calls components by
 * interface rather than by class. GameController implements the request interface. On each state
 * change it calls OnStateLeft for the old state and then OnStateEntered for the new one, skipping
 * OnStateLeft on the very first change. OnSyncTimer follows each timer broadcast from the master.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
    // Sent to the GameController's GameObject, where the states live.

    public interface IGameStateChangeRequestHandler : IEventSystemHandler
    {
        void EnterState(GameController.GameState state);
        void MoveToNextState();
    }

    public interface IGameStateChangedHandler : IEventSystemHandler
    {
        /// <summary>
        /// Runs on every client through the state-change RPC. When the new state is CharacterGame,
        /// RoundNumber has already been incremented.
        /// </summary>
        void OnStateEntered(GameController.GameState newState);
        /// <summary>
        /// Runs before OnStateEntered, after FailCount has been raised if the CharacterGame that
        /// just ended had no scorer.
        /// </summary>
        void OnStateLeft(GameController.GameState leftState);
        /// <summary>
        /// Receives the master's time for the named state after SyncTime has been set to it.
        /// </summary>
        void OnSyncTimer(float timer, GameController.GameState state);
    }

    public interface INetworkGameEvents : IEventSystemHandler
    {
        /// <summary>
        /// GameController forwards Photon's player-joined callback here.
        /// </summary>
        void OnGamePlayerConnected(PhotonPlayer photonPlayer);
        void OnNetPlayerCreated(GameObject player);
        void OnNetPlayerDestroyed(GameObject player);
        void OnPlayerLateGameJoin(GameObject player);
    }

    public interface IPlayerStateChangeHandler : IEventSystemHandler
    {
        void OnPlayerKilled(GameObject player);
        void OnPlayerFinished(GameObject player, GoalTrigger goal);
    }

    public interface IReplayReadyEventHandler : IEventSystemHandler
    {
        void OnPlayerSkip(NetPlayer player);
        void Readyup(GameObject player);
    }

    public interface ILobbyReadyEventHandler : IEventSystemHandler
    {
        void OnPlayerReady(NetPlayer player);
        void SetReadyDisabled(GameObject player, bool disabled);
    }

    public interface IEditorLoadLevelEvents : IEventSystemHandler
    {
        void LoadLevel(string levelName);
    }

    // Sent to a player's GameObject.

    public interface ICharacterStateHandler : IEventSystemHandler
    {
        void OnGameStart();
        void OnGameEnd();
        void OnSetInvincible(bool invincible);
    }

    public interface ICharacterEnableInputHandler : IEventSystemHandler
    {
        /// <summary>
        /// The countdown state sends false to every player when it is entered.
        /// </summary>
        void EnableInput(bool enable);
    }

    public interface ICharacterForceSpectatorMode : IEventSystemHandler
    {
        void ForceSpectatorMode(bool spectate);
    }

    public interface ICharacterShowDeathMarkers : IEventSystemHandler
    {
        void ResetDeathMarkers();
    }

    public interface IScoreHandler : IEventSystemHandler
    {
        void IncrementScore();
        void DontScore();
        void GiveAward(PlayerScore.TrapAwards award);
        void ResetAwards();
        void SetBonusPointsCount(int count);
    }

    // Sent to the main camera.

    public interface ICameraAttachHandler : IEventSystemHandler
    {
        void ShowNewLevelCam();
    }
}
