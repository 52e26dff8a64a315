using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Coins this player picked up in the current round.
    /// </summary>
    public class PlayerCoinCollection : MonoBehaviour
    {
        public int CoinsCollected { get; private set; }

        public void CollectCoin()
        {
            CoinsCollected++;
        }

        /// <summary>
        /// Called when a round starts.
        /// </summary>
        public void Clear()
        {
            CoinsCollected = 0;
        }
    }
}
