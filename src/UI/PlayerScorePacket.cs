using System.Collections.Generic;
using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// One player's round result for the score panel. CurrentScore is the score before this
    /// round's point; IncreaseScore says whether the point was won.
    /// </summary>
    public class PlayerScorePacket
    {
        public GameObject Player { get; set; }
        public int CurrentScore { get; set; }
        public bool IncreaseScore { get; set; }
        public bool Survived { get; set; }
        public int TargetScore { get; set; }
        public List<PlayerScore.TrapAwards> Awards { get; set; }
        public GameObject Killer { get; set; }
        public TrapDefines.TrapType KillerTrap { get; set; }
        public int CoinsCollected { get; set; }
        // This round's coins plus awards, and where the bonus bar starts before adding them.
        public int BonusPoints { get; set; }
        public int StartingBonusPoints { get; set; }
    }
}
