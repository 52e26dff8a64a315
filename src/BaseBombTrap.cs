namespace com.lordelix.TIAD {
    using UnityEngine;

    /// <summary>
    /// Base for traps that blow up. Trigger lights the fuse (subclasses count it down in Update);
    /// Detonate kills every character and removes every trap in the BombArea.
    /// </summary>
    public abstract class BaseBombTrap : BaseTrap {
        [SerializeField]
        protected Transform bombModel;

        protected bool triggered;
        protected bool detonated;
        // Set on the master between Detonate and the explosion reaching every client.
        protected bool explosionQueued;

        public override void Trigger() {
            base.Trigger();
            triggered = true;
        }

        // A character running into the trigger collider (the mine's) lights the fuse.
        void OnTriggerEnter(Collider other) {
            if (TriggerArea.GetCharacter(other) != null && CanTrigger()) {
                Trigger();
            }
        }

        /// <summary>
        /// Once per fuse, on the master only, and never while the replay plays.
        /// </summary>
        protected void Detonate() {
            if (detonated || explosionQueued || !this.isServer() || GameController.Instance.IsReplayState()) {
                return;
            }
            explosionQueued = true;

            var area = GetComponent<BombArea>();
            var killer = Owner ? Owner.gameObject : null;
            foreach (var character in area.ContainedCharacters) {
                if (character != null) {
                    character.Kill(killer, TrapType);
                }
            }
            // This bomb is in range of itself, so it goes too unless it is immune.
            foreach (var trap in area.NearTraps) {
                if (!trap.DontDestroy) {
                    trap.RemoveTrap();
                }
            }
            photonView.RPC("RpcExploded", PhotonTargets.All);
        }

        [PunRPC]
        void RpcExploded() {
            triggered = false;
            detonated = true;
            explosionQueued = false;
        }

        public override void DisableBomb() {
            triggered = false;
        }

        protected override void TrapReset() {
            base.TrapReset();
            triggered = false;
            detonated = false;
            explosionQueued = false;
        }
    }
}
