using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// The pause before a round: the master puts every player on a start point, inputs stay off
    /// until the round starts. Its timer ignores the DisableTimers cheat.
    /// </summary>
    public class CountdownGameState : BaseGameState
    {
        [SerializeField]
        private float countdownTime = 3f;

        protected override GameController.GameState StateType
        {
            get { return GameController.GameState.Countdown; }
        }

        protected override float TimeLimit
        {
            get { return countdownTime; }
        }

        protected override void EnterState()
        {
            base.EnterState();

            foreach (GameObject player in PlayerHelper.GetPlayers())
            {
                ExecuteEvents.Execute<ICharacterEnableInputHandler>(player, null, (x, y) => x.EnableInput(false));
            }

            if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
            {
                GameScripts.RestartGame(GetLevelBoundaries());
            }
        }

        /// <summary>
        /// Tiles sit on whole units from the origin, so a level of 12 columns and 8 rows spans
        /// x 0 to 11 and z 0 to 7.
        /// </summary>
        private LevelGeneration.LevelBoundaries GetLevelBoundaries()
        {
            var boundaries = new LevelGeneration.LevelBoundaries();
            byte[,] tiles = LevelGeneration.LoadedLevelBytes;
            if (tiles != null)
            {
                boundaries.maxX = tiles.GetLength(1) - 1;
                boundaries.maxY = tiles.GetLength(0) - 1;
            }
            return boundaries;
        }
    }
}
