using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// A character's state in the level: placed, dead or finished, taking input or not, its speed
    /// and shield. Deaths and finishes are reported to the states on the GameController.
    /// Characters are not driven by physics here; they stand where Respawn puts them.
    /// </summary>
    public class CharacterMovement : MonoBehaviour, ICharacterStateHandler, ICharacterEnableInputHandler,
        ICharacterForceSpectatorMode, ICharacterShowDeathMarkers
    {
        [SerializeField]
        private float normalSpeed = 8f;
        [SerializeField]
        private float speedBoostDuration = 3f;
        // Slow pads reapply every frame, so the slow wears off shortly after leaving one.
        [SerializeField]
        private float slowDuration = 0.25f;

        private float effectSpeed;
        private float effectEndTime;
        private bool finished;
        private bool invincible;
        private bool spectating;
        private List<Vector3> deathMarkers = new List<Vector3>();

        public bool Dead { get; private set; }
        /// <summary>
        /// Placed in the level by Respawn at least once.
        /// </summary>
        public bool Spawned { get; private set; }
        public bool Shielded { get; private set; }
        public bool InputEnabled { get; private set; } = true;

        public float Speed
        {
            get { return Time.time < effectEndTime ? effectSpeed : normalSpeed; }
        }

        public void Respawn(Vector3 position, Quaternion rotation)
        {
            transform.position = position;
            transform.rotation = rotation;
            Dead = false;
            finished = false;
            Spawned = true;

            var fx = GetComponent<PlayerFX>();
            if (fx != null)
            {
                fx.OnRespawn();
                fx.ResetLimbs();
            }
        }

        /// <summary>
        /// A shield is used up instead of dying. Finished, invincible and spectating characters
        /// can't be killed.
        /// </summary>
        public void Kill(GameObject killer, TrapDefines.TrapType trapType)
        {
            if (!Spawned || Dead || finished || invincible || spectating)
            {
                return;
            }
            if (Shielded)
            {
                Shielded = false;
                return;
            }
            Die(killer, trapType);
        }

        /// <summary>
        /// Death without a killer that no shield stops, e.g. when the level is replaced.
        /// </summary>
        public void ForceKillLevelGenState()
        {
            if (!Dead)
            {
                Die(null, default(TrapDefines.TrapType));
            }
        }

        private void Die(GameObject killer, TrapDefines.TrapType trapType)
        {
            Dead = true;
            deathMarkers.Add(transform.position);

            var fx = GetComponent<PlayerFX>();
            if (fx != null)
            {
                fx.OnKill();
            }
            var killTracker = GetComponent<PlayerKillTracker>();
            if (killTracker != null)
            {
                killTracker.RecordDeath(killer, trapType);
            }

            if (GameController.Instance != null)
            {
                ExecuteEvents.Execute<IPlayerStateChangeHandler>(GameController.Instance.gameObject, null, (x, y) => x.OnPlayerKilled(gameObject));
            }
        }

        public void Finish(GoalTrigger goal)
        {
            if (!Spawned || Dead || finished || spectating)
            {
                return;
            }
            finished = true;

            if (GameController.Instance != null)
            {
                ExecuteEvents.Execute<IPlayerStateChangeHandler>(GameController.Instance.gameObject, null, (x, y) => x.OnPlayerFinished(gameObject, goal));
            }
        }

        public void ApplyShield()
        {
            Shielded = true;
        }

        public void ApplySpeedBoost(float speed)
        {
            effectSpeed = speed;
            effectEndTime = Time.time + speedBoostDuration;
        }

        public void ApplySlow(float speed)
        {
            effectSpeed = speed;
            effectEndTime = Time.time + slowDuration;
        }

        public void OnGameStart()
        {
            finished = false;
            spectating = false;
            Shielded = false;
            effectEndTime = 0f;
        }

        public void OnGameEnd()
        {
            InputEnabled = false;
        }

        public void OnSetInvincible(bool invincible)
        {
            this.invincible = invincible;
        }

        public void EnableInput(bool enable)
        {
            InputEnabled = enable;
        }

        public void ForceSpectatorMode(bool spectate)
        {
            spectating = spectate;
        }

        public void ResetDeathMarkers()
        {
            deathMarkers.Clear();
        }
    }
}
