namespace com.lordelix.TIAD
{
    /// <summary>
    /// The lobby scene's controller: players ready up in the lobby state until the game starts.
    /// </summary>
    public class LobbyGameController : GameController
    {
        protected override GameState StartState { get { return GameState.LobbyState; } }
    }
}
