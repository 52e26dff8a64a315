/*
 * Base behaviour for networked traps: it places each trap in step across clients, animates it in,
 * clears traps already at the same spot, counts triggers and removes traps. On the master client
 * (or offline), Start sends a buffered RpcTrapInitialised with the owner's view ID and pose. Each
 * client stores that pose and runs DelayedTrapInitialisation, which keeps the trap hidden until
 * OnPhotonSerializeView has run (or the client is master). It then calls OnTrapPlaced, plays or
 * skips the placement animation and applies the owner's colour. Trigger counts and the animated-in
 * flag are shared through the serialised stream, and subclasses append their own fields after the
 * base ones.
 */
namespace com.lordelix.TIAD {
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using System.Collections.Generic;
    using System.Collections;
    using statistics;
    using static LevelGeneration;
    using sound;

    public abstract class BaseTrap : Photon.PunBehaviour, ITrapEventHandler, IPunObservable {
        [SerializeField]
        [Tooltip("If this is set then other traps placed will not try to replace this other than by raycast.")]
        bool replacedByDistanceCheck = true;
        public PhotonView Owner;
        [SerializeField]
        protected TrapData trapData;
        [SerializeField]
        bool dontClearLava;
        [SerializeField]
        bool clearTrapIgnoreAngle;
        [SerializeField]
        bool immuneToBombs;
        [SerializeField]
        bool isWallTrap;
        [SerializeField]
        protected MeshRenderer[] colourSwapMeshRenderers;
        [SerializeField]
        Transform animateScaleTransformOverride;
        int serialisedTrapColour = -1;
        [SerializeField]
        bool validForAIPathfinding;
        public bool ValidForAIPathfinding { get { return validForAIPathfinding; } }
        List<Renderer> disabledRenderers = new List<Renderer>();

        [SerializeField]
        bool isFloorForAI;
        public bool IsFloorForAI { get { return isFloorForAI; } }

        /// <summary>
        /// Hides by disabling only the child renderers that are currently enabled and remembering
        /// them, so showing again re-enables exactly those and leaves renderers that were already
        /// off untouched.
        /// </summary>
        protected virtual void SetTrapTempVisible(bool visible) {
            if (visible) {
                foreach (var ren in disabledRenderers) {
                    if (ren != null)
                        ren.enabled = true;
                }
                disabledRenderers.Clear();
            } else {
                // We should only need to do it once, but this is a hack
                // to make sure we re-enable.
                if (disabledRenderers.Count > 0) {
                    return;
                }
                disabledRenderers.Clear();

                var renderers = GetComponentsInChildren<Renderer>();
                foreach (var renderer in renderers) {
                    if (renderer.enabled) {
                        renderer.enabled = false;
                        disabledRenderers.Add(renderer);
                    }
                }
            }
        }

        /// <summary>
        /// Wall traps register here and deregister in OnDestroy, so the wall-trap count in
        /// TrapCountModel is balanced over the trap's lifetime.
        /// </summary>
        protected virtual void Start() {
            if (isWallTrap) {
                TrapCountModel.RegisterWallTrap();
            }
            // Make the trap only visible to us.

            if (PhotonNetwork.isMasterClient)
                SetTrapTempVisible(false);

            if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode) {
                // The RPC is buffered via the server, so clients that join later still receive the
                // owner and starting pose and run the same initialisation.
                photonView.RPC("RpcTrapInitialised", PhotonTargets.AllBufferedViaServer, Owner.viewID, transform.position,
                    transform.rotation);
            }
        }

        protected virtual void OnDestroy() {
            if (isWallTrap) {
                TrapCountModel.DeregisterWallTrap();
            }
            TrapPlacementModel.TrapRemoved(this);
        }
        
        public Quaternion TrapRotation {
            get {
                return startingRotation;
            }
        }

        public Vector3 TrapPosition {
            get {
                return startingPosition;
            }
        }

        /// <summary>
        /// The pose from RpcTrapInitialised is kept apart from the transform because placement
        /// animations move and scale the transform, while duplicate checks need the resting
        /// placement.
        /// </summary>
        Quaternion startingRotation;
        Vector3 startingPosition;
        bool receivedData;

        public TrapDefines.TrapType TrapType { get { return trapData.type; } }

        [PunRPC]
        public void RpcTrapInitialised(int viewID, Vector3 startingposition, Quaternion rotation) {
            Owner = PhotonView.Find(viewID);

            startingRotation = rotation;
            startingPosition = startingposition;
            StartCoroutine(DelayedTrapInitialisation());
        }

        IEnumerator DelayedTrapInitialisation() {
            SetTrapTempVisible(false);
            // receivedData is set by OnPhotonSerializeView, so non-master clients wait until the
            // first stream update has brought the colour, animatedIn and trigger count before the
            // trap appears.
            yield return new WaitUntil(() => receivedData || PhotonNetwork.isMasterClient);
            SetTrapTempVisible(true);

            OnTrapPlaced();

            var isWorld = false;
            if (GameController.Instance != null) {
                isWorld = Owner == GameController.Instance.GetComponent<PhotonView>();
            }
            // Animates only when there is an owner that either has game authority, owns a visible
            // trap or is the GameController's own view, and only outside the level editor, outside
            // the lobby controller, and not for hidden traps in local multiplayer. Otherwise the
            // trap completes placement at once.
            if (Owner != null && (Owner.HasGameAuthority() || !trapData.Hidden || isWorld) && !GameController.IsInLevelEditor &&
                (!GameController.IsLocalMultiplayer || !trapData.Hidden) && (GameController.Instance is LobbyGameController) == false) {
                PlacementAnimation();
            } else {
                CompletedPlacementAnimation();
            }

            if (Owner != null) {

                var cc = Owner.GetComponent<CharacterCustomise>();
                if (cc != null) {
                    // Storing the colour index means the master streams it to other clients, which
                    // apply it when they read a value other than -1.
                    serialisedTrapColour = cc.BodyColor;
                    SetOwnerTrapColours(CustomisationOptions.Values.GetAccessoryColour(serialisedTrapColour));
                }
            }
        }

        public virtual bool DontDestroy { get { return immuneToBombs; } }

        public bool TrapStarted { get; private set; }

        /// <summary>
        /// localplayer is true when Owner is the GameController's PhotonView. The early returns
        /// exit without calling CompletedPlacementAnimation.
        /// </summary>
        protected void PlacementAnimation() {
            var localplayer = false;
            var challengeMode = false;
            var inLevelEditor = false;
            var inBuildMode = false;
            if (GameController.Instance != null) {
                localplayer = Owner == GameController.Instance.GetComponent<PhotonView>();
                challengeMode = GameController.Instance.IsChallengeMode;
                inLevelEditor = GameController.IsInLevelEditor;
                if (GameController.Instance.GetActiveState() == GameController.GameState.Build && challengeMode)
                    inBuildMode = true;
            }

            if (animatedIn) {
                return;
            }

            if (localplayer && challengeMode && inLevelEditor) {
                return;
            }

            if (localplayer && inBuildMode) {
                return;
            }

            // Hidden traps seen by others bob up 0.35 units and back down: 0.5s up, a 0.25s pause,
            // then 0.5s down, 1.25s in total.
            if (trapData.Hidden && !localplayer) {
                var startY = transform.position.y;
                var targetY = transform.position.y + 0.35f;
                var sequence = DOTween.Sequence();
                sequence.Append(transform.DOMove(new Vector3(transform.position.x, targetY, transform.position.z), 0.5f).
                    SetEase(Ease.OutBounce));
                sequence.AppendInterval(0.25f);
                sequence.Append(transform.DOMove(new Vector3(transform.position.x, startY, transform.position.z), 0.5f).
                    SetEase(Ease.OutBounce));
                sequence.OnComplete(CompletedPlacementAnimation);
            } else {
                var pos = transform.position;
                var startPos = pos;

                var ease = localplayer ? Ease.OutBack : Ease.OutBounce;
                var delay = localplayer ? UnityEngine.Random.Range(0f, 1.25f) : 0f;
                if (localplayer) {
                    // Drops the trap 20 units below its spot and raises it over 0.85s after a
                    // random delay of 0 to 1.25s, so many traps placed together rise at staggered
                    // times.
                    startPos.y -= 20f;
                    transform.position = startPos;

                    var sequence = DOTween.Sequence();

                    sequence.Append(transform.DOMoveY(pos.y, 0.85f).SetEase(ease).SetDelay(delay));
                    sequence.OnComplete(CompletedPlacementAnimation);

                } else {
                    // Other animation
                    var target = animateScaleTransformOverride ? animateScaleTransformOverride : transform;
                    var scale = target.localScale;
                    var startScale = scale*0.1f;
                    // Wall traps grow from 10% on y and z only and keep their full x scale from
                    // the start.
                    if (trapData.TrapPlacement == TrapData.PlacementType.Walls) {
                        startScale.x = scale.x;
                    }

                    target.localScale = startScale;
                    target.DOScale(scale, 0.5f).SetEase(ease).SetDelay(delay).OnComplete(CompletedPlacementAnimation);
                }
            }
        }

        /// <summary>
        /// Only the master marks animatedIn and notifies TrapPlacementModel; other clients get
        /// animatedIn through the stream.
        /// </summary>
        void CompletedPlacementAnimation() {
            if (PhotonNetwork.isMasterClient) {
                animatedIn = true;
                TrapPlacementModel.TrapSuccesfullyIntiailised(this);
            }
        }

        bool animatedIn;

        private int triggerCount = 0;

        protected virtual void OnTrapPlaced() {
            bool localplayer = false;

            if (GameController.Instance != null) {
                localplayer = Owner == GameController.Instance.GetComponent<PhotonView>();
            }

            if (Owner != null && !localplayer && trapData.PlacementSound != null &&
                (Owner.HasGameAuthority() || trapData.Hidden == false || GameController.IsLocalMultiplayer) &&
                !GameController.IsInLevelEditState && !animatedIn && (GameController.Instance is LobbyGameController) == false) {
                trapData.PlacementSound.PlayOneShotClip2D(0.5f);
            }

            if (Owner != null && Owner.HasGameAuthority() && GameController.StatsRecordingEnabled) {
                // The statistics array is indexed by the numeric value of the trap type.
                statistics.Statistics.GameStats.Traps.TrapsPlaced[(int) TrapType]++;
                
            }

            if (Owner != null) {
                var ps = Owner.GetComponent<PlayerScore>();
                if (ps != null) {
                    ps.AddPlacedTrap(trapData.type);
                }
            }
            var myPos = transform.position;
            var myRot = transform.rotation;

            GameAnalytics.ReportTrapPlacement(trapData.type + "");

            // Clears any other tagged trap lying within 0.01 units of this one and within 0.1
            // degrees of its rotation (rotation is skipped when clearTrapIgnoreAngle is set), so a
            // new placement replaces what was there. BaseTraps are compared by their stored
            // starting pose, and those with replacedByDistanceCheck off are never cleared here.
            var traps = GameObject.FindGameObjectsWithTag(Tags.Trap);
            foreach (var trap in traps) {
                var trapPos = trap.transform.position;

                var trapRot = trap.transform.rotation;
                var parentedTrap = trap.GetComponent<BaseTrap>();
                if (parentedTrap != null) {
                    if (!parentedTrap.replacedByDistanceCheck) {
                        continue;
                    }
                    trapPos = parentedTrap.TrapPosition;
                    trapRot = parentedTrap.TrapRotation;
                }

                if (trap != gameObject) {
                    var dist = Vector3.Distance(myPos, trapPos);

                    if (dist < 0.01f) {
                        var angle = clearTrapIgnoreAngle ? 0f : Quaternion.Angle(myRot, trapRot);
                        if (angle < 0.1f) {
                            // With dontClearLava set, a trap whose child TileIdentifier is lava or
                            // water is kept, e.g. a tile placed on a lava floor leaves the lava in
                            // place.
                            if (dontClearLava) {
                                var identifier = trap.GetComponentInChildren<TileIdentifier>();
                                if (identifier != null && (identifier.TileType == Tile.Lava || identifier.TileType == Tile.Water)) {
                                    continue;
                                }
                            }
                            ExecuteEvents.Execute<ITrapEventHandler>(trap, null, (x, y) => x.HideTrapForRemoval(true));
                        }
                    }
                }
            }
        }

        public virtual void Trigger() {
            IncrementTriggerCount();
        }
        protected virtual void IncrementTriggerCount() {
            // A timesToTrigger of -1 means unlimited triggers, so no count is kept. Otherwise a
            // client that is not the server counts locally and asks the master to count too. On
            // the master the RPC calls this method again, where isServer() holds and no further
            // RPC is sent.
            if (timesToTrigger == -1)
                return;
            triggerCount++;
            if (!this.isServer()) {
                photonView.RPC("RpcServerIncrementTriggerCount", PhotonTargets.MasterClient);
            }
        }

        [PunRPC]
        protected virtual void RpcServerIncrementTriggerCount() {
            IncrementTriggerCount();
        }

        public virtual void UnTrigger() {
        }

        [SerializeField]
        int timesToTrigger = 1;
        
        public bool CanTrigger() {
            // With the default timesToTrigger of 1, the trap can trigger while triggerCount is 0
            // and not again until TrapReset zeroes the count.
            return (triggerCount < timesToTrigger || (this.timesToTrigger == -1)) && InternalCanTrigger();
        }

        protected virtual bool InternalCanTrigger() {
            return true;
        }

        public virtual void OnTrapGameStart() {
            TrapGameStart();
        }

        protected virtual void TrapGameStart() {
            TrapStarted = true;
        }

        public virtual void OnResetTrap() {
            if (this.gameObject != null && this.transform != null) {
                TrapReset();
            }
        }

        protected virtual void TrapReset() {
            triggerCount = 0;
            TrapStarted = false;
        }

        public virtual void RemoveTrap(bool replaceFloor = false, bool animate = true) {
            // Sent to all clients unbuffered, so each one hides the trap locally rather than
            // destroying the networked object.
            photonView.RPC("RpcRemoveTrapSoft", PhotonTargets.All, animate);
        }

        public virtual void DestroyTrap() {
            if (this.gameObject != null)
                PhotonNetwork.Destroy(this.gameObject.GetComponent<PhotonView>());
        }

        [PunRPC]
        public virtual void RpcRemoveTrapSoft(bool animate) {
            HideTrapForRemoval(animate);
        }

        public virtual void HideTrapForRemoval(bool animate) {
            if (animate) {
                // Wall traps shrink to (1,0,0) so they keep their width. The object is deactivated
                // only when the 0.2s tween ends, but it is handed to TrapRemovalManager straight
                // away.
                var scale = trapData.TrapPlacement == TrapData.PlacementType.Walls ? new Vector3(1,0,0) : Vector3.zero;
                var sequence = transform.DOScale(scale, 0.2f).OnComplete(() => gameObject.SetActive(false));
            } else {
                gameObject.SetActive(false);
            }
            TrapRemovalManager.Instance.AddRemovedTrap(this);
        }

        public virtual void OnDisableTrap() {
        }

        public virtual void DisableBomb() {}

        public virtual void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
            // Fields are written and read in the same order (colour, animatedIn, triggerCount).
            // Subclasses send their own values after calling this base method, so the order must
            // match on both sides. The writer also sets receivedData, so a non-master writer
            // leaves its wait in DelayedTrapInitialisation.
            if (stream.isWriting) {
                stream.SendNext(serialisedTrapColour);
                stream.SendNext(animatedIn);
                stream.SendNext(triggerCount);
                receivedData = true;
            } else {
                var col = (int)stream.ReceiveNext();
                if (col != -1) {
                    serialisedTrapColour = col;
                    SetOwnerTrapColours(CustomisationOptions.Values.GetAccessoryColour(serialisedTrapColour));
                }
                animatedIn = (bool)stream.ReceiveNext();
                triggerCount = (int)stream.ReceiveNext();
                receivedData = true;
            }
        }

        protected virtual void SetOwnerTrapColours(Color mainColour) {
            foreach (var mr in colourSwapMeshRenderers) {
                mr.material.color = mainColour;
            }
        }

        public virtual List<Vector3> GetPathfindingNeighbourPositions() {
            return null;
        }

        public virtual void TrapAnimateOut() {
        }
    }
}
