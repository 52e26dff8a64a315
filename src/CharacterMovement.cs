using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// A character in the level: it hops a tile at a time the way its player presses, stands on
    /// the tiles' tops, rides what it stands on and falls when nothing is under it. Deaths and
    /// finishes are reported to the states on the GameController.
    /// </summary>
    public class CharacterMovement : MonoBehaviour, ICharacterStateHandler, ICharacterEnableInputHandler,
        ICharacterForceSpectatorMode, ICharacterShowDeathMarkers
    {
        private const float Gravity = 9.81f;

        [SerializeField]
        private float normalSpeed = 8f;
        [SerializeField]
        private float speedBoostDuration = 3f;
        // Slow pads reapply every frame, so the slow wears off shortly after leaving one.
        [SerializeField]
        private float slowDuration = 0.25f;
        // A hop's time at the normal speed; it scales with the speed.
        [SerializeField]
        private float moveTime = 0.25f;
        [SerializeField]
        private float jumpHeight = 0.5f;
        // World y of the tiles' tops, where every hop lands.
        [SerializeField]
        private float standingHeight = 0.5f;
        // A falling character that no trap caught dies below this height.
        [SerializeField]
        private float fallKillHeight = -2f;

        private float effectSpeed;
        private float effectEndTime;
        private bool finished;
        private bool invincible;
        private bool spectating;

        private float restingHeightScale;
        private PlayerInputActions ownActions;
        private Sequence hop;
        // Stood on a floor last frame, or has just landed: it falls when the floor is gone.
        private bool onFloor;
        private Transform ground;
        private Vector3 groundPosition;
        private bool falling;
        private float fallSpeed;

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

        private void Awake()
        {
            restingHeightScale = transform.localScale.y;
        }

        private void Update()
        {
            if (!Spawned || Dead || finished || spectating || hop != null)
            {
                return;
            }
            if (falling)
            {
                fallSpeed += Gravity * Time.deltaTime;
                transform.position += Vector3.down * (fallSpeed * Time.deltaTime);
                if (transform.position.y < fallKillHeight)
                {
                    Kill(null, default(TrapDefines.TrapType));
                }
                return;
            }

            Transform floor = FindFloor();
            if (floor == null)
            {
                // Placed where no floor was, it stays there.
                falling = onFloor;
                return;
            }
            if (floor == ground)
            {
                // Carried by what it stands on, e.g. a bounce path.
                transform.position += floor.position - groundPosition;
            }
            ground = floor;
            groundPosition = floor.position;
            onFloor = true;

            Vector3 direction = InputDirection();
            if (direction != Vector3.zero && !WallAhead(direction))
            {
                Hop(direction);
            }
        }

        /// <summary>
        /// The solid collider just under its feet, cast from inside the character so that its own
        /// collider isn't hit.
        /// </summary>
        private Transform FindFloor()
        {
            RaycastHit hit;
            if (Physics.Raycast(new Ray(transform.position + Vector3.up * 0.25f, Vector3.down), out hit, 0.35f, ~0, QueryTriggerInteraction.Ignore))
            {
                return hit.collider.transform;
            }
            return null;
        }

        /// <summary>
        /// Walls are tiles like the floor, so the ray runs through the tiles' layer.
        /// </summary>
        private bool WallAhead(Vector3 direction)
        {
            RaycastHit hit;
            return Physics.Raycast(new Ray(transform.position + Vector3.down * 0.25f, direction), out hit, 1f, Layers.GetLayerMask(Layers.Wall));
        }

        /// <summary>
        /// A local player's own actions; the online player's character reads the keys and the
        /// active pad. Other characters are moved by their own clients.
        /// </summary>
        private Vector3 InputDirection()
        {
            PlayerInputActions actions = ownActions;
            if (GameController.IsLocalMultiplayer)
            {
                LocalPlayerInputs.InputMap map;
                actions = LocalPlayerInputs.GetPlayerMap().TryGetValue(gameObject, out map) ? map.InputActions : null;
            }
            else if (actions == null && GetComponent<PhotonView>() != null && GetComponent<PhotonView>().isMine)
            {
                actions = ownActions = new PlayerInputActions(null, true);
            }

            if (!InputEnabled || actions == null)
            {
                return Vector3.zero;
            }
            if (actions.Up.IsPressed)
            {
                return Vector3.forward;
            }
            if (actions.Down.IsPressed)
            {
                return Vector3.back;
            }
            if (actions.Left.IsPressed)
            {
                return Vector3.left;
            }
            return actions.Right.IsPressed ? Vector3.right : Vector3.zero;
        }

        /// <summary>
        /// One tile along an arc, squashed at take-off, landing at the standing height. The time
        /// follows the speed: 0.25 s at 8, faster on a speed pad, slower on a slow pad.
        /// </summary>
        private void Hop(Vector3 direction)
        {
            transform.rotation = Quaternion.Euler(0f, direction.x != 0f ? 90f * direction.x : 90f - 90f * direction.z, 0f);
            float time = moveTime * normalSpeed / Speed;
            Vector3 final = transform.position + direction;
            final.y = standingHeight;

            hop = DOTween.Sequence();
            hop.Append(transform.DOMove(transform.position + direction * 0.5f + Vector3.up * jumpHeight, time * 0.5f).SetEase(Ease.InSine));
            hop.Append(transform.DOMove(final, time * 0.5f).SetEase(Ease.OutSine));
            hop.Insert(0, transform.DOScaleY(restingHeightScale * 0.5f, time * 0.2f).SetEase(Ease.InSine));
            hop.Insert(time * 0.5f, transform.DOScaleY(restingHeightScale, time * 0.5f).SetEase(Ease.OutSine));
            hop.OnComplete(() => hop = null);
            ground = null;
            onFloor = true;
        }

        public void Respawn(Vector3 position, Quaternion rotation)
        {
            if (hop != null)
            {
                hop.Kill();
                hop = null;
                transform.localScale = new Vector3(transform.localScale.x, restingHeightScale, transform.localScale.z);
            }
            ground = null;
            onFloor = false;
            falling = false;
            fallSpeed = 0f;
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
            // Death markers aren't shown here.
        }
    }
}
