using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// How this player died in the current round, if it did: the killer (a trap's owner, or null)
    /// and the trap.
    /// </summary>
    public class PlayerKillTracker : MonoBehaviour
    {
        public bool Died { get; private set; }
        public GameObject Killer { get; private set; }
        public TrapDefines.TrapType KillerTrapType { get; private set; }

        public void RecordDeath(GameObject killer, TrapDefines.TrapType trapType)
        {
            Died = true;
            Killer = killer;
            KillerTrapType = trapType;
        }

        /// <summary>
        /// Called when a round starts.
        /// </summary>
        public void Clear()
        {
            Died = false;
            Killer = null;
            KillerTrapType = default(TrapDefines.TrapType);
        }
    }
}
