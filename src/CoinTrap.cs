namespace com.lordelix.TIAD {
    using UnityEngine;

    /// <summary>
    /// A challenge level's coin: the first character to touch it collects it, and it stays hidden
    /// until the traps are reset.
    /// </summary>
    public class CoinTrap : BaseTrap {
        void OnTriggerEnter(Collider other) {
            var character = TriggerArea.GetCharacter(other);
            if (character != null && CanTrigger()) {
                Trigger();
                character.GetComponent<PlayerCoinCollection>().CollectCoin();
                SetTrapTempVisible(false);
            }
        }

        protected override void TrapReset() {
            base.TrapReset();
            SetTrapTempVisible(true);
        }
    }
}
