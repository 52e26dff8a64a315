namespace com.lordelix.TIAD
{
    /// <summary>
    /// Everything the score panel shows after a round: each player's result and the failed
    /// rounds so far against the limit.
    /// </summary>
    public class ShowScorePacket
    {
        public PlayerScorePacket[] Players { get; private set; }
        public int FailCount { get; private set; }
        public int MaximumFails { get; private set; }

        public ShowScorePacket(PlayerScorePacket[] players, int failCount, int maximumFails)
        {
            Players = players;
            FailCount = failCount;
            MaximumFails = maximumFails;
        }
    }
}
