/*
 * Runs an elapsed-time timer for one game state. It reacts only to enter and leave notifications
 * that name its own StateType. While GameController reports it active, Update adds frame time,
 * publishes the value through GameController when this client is master or offline, and drives the
 * timer panel. Other clients take the master's value through OnSyncTimer. When the elapsed time
 * first reaches TimeLimit on the master or offline, TimerExpired asks handlers on this game object
 * to move to the next state. Subclasses supply StateType and may override TimeLimit, EnterState,
 * ExitState and TimerExpired.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;

namespace com.lordelix.TIAD
{
    [NetworkSettings(channel = 0)]
    public abstract class BaseGameState : Photon.PunBehaviour, IGameStateChangedHandler
    {
        /// <summary>
        /// When true, Update stops advancing the timer and skips SyncTime.UpdateLocalTimer, but it
        /// still publishes and checks the current value; EnterState clears it.
        /// </summary>
        protected bool disabledTimer = false;
        [SerializeField]
        private bool showTimer = false;
        [SerializeField]
        private float showTimerWhenSecondsRemain = 0f;

        /// <summary>
        /// Seconds elapsed in this state, counting up from zero. Remaining time is TimeLimit minus
        /// this value.
        /// </summary>
        protected float timer = 0f;
        /// <summary>
        /// Timer value from the previous active frame, so the threshold and expiry checks fire only
        /// on the frame where the value crosses them.
        /// </summary>
        private float previousTimer = 0f;

        protected abstract GameController.GameState StateType { get; }
        /// <summary>
        /// Zero or below, as the default -1 is, means no limit: Update skips all panel, threshold
        /// and expiry handling.
        /// </summary>
        protected virtual float TimeLimit { get { return -1f; } }

        protected bool ActiveState
        {
            // False while GameController.Instance is null, so every timer path stays inert until
            // the controller exists.
            get { return GameController.Instance != null && GameController.Instance.GetActiveState() == StateType; }
        }

        public float GetTime()
        {
            return timer;
        }

        /// <summary>
        /// A sync is ignored unless this state is active and the sync names it, so a late value for
        /// another state cannot overwrite this timer.
        /// </summary>
        public void OnSyncTimer(float timer, GameController.GameState state)
        {
            if (ActiveState && state == StateType)
            {
                this.timer = timer;
            }
        }

        public void OnStateEntered(GameController.GameState newState)
        {
            if (newState == StateType)
            {
                EnterState();
            }
        }

        public void OnStateLeft(GameController.GameState leftState)
        {
            if (leftState == StateType)
            {
                ExitState();
            }
        }

        protected virtual void EnterState()
        {
            SyncTime.IgnoreSyncing = false;
            disabledTimer = false;
            timer = 0f;
            
            if (TimeLimit > 0f)
            {
                // Shown at entry when the timer is always shown, or when the limit is already at
                // or under the threshold. In the second case the crossing check in Update can never
                // fire. Example: limit 5 and threshold 10 start at 5 remaining, which is never
                // above 10.
                if ((showTimer && showTimerWhenSecondsRemain <= 0f) ||
                    (TimeLimit <= showTimerWhenSecondsRemain))
                {
                    UI.TimerPanel.Instance.Show();
                }
            }
        }

        protected virtual void Update()
        {
            if (ActiveState)
            {
                if (!disabledTimer)
                {
                    // The DisableTimers cheat freezes the timer of every state except a
                    // CountdownGameState, whose timer keeps running.
                    var isDisabledForeverTimer = Cheats.IsCheatEnabled(Cheats.Type.DisableTimers);
                    if (isDisabledForeverTimer && this is CountdownGameState)
                    {
                        isDisabledForeverTimer = false;
                    }

                    if (!isDisabledForeverTimer)
                    {
                        timer += Time.deltaTime;
                    }
                    // Still called every active frame while the cheat freezes the timer; only
                    // disabledTimer skips it.
                    SyncTime.UpdateLocalTimer();
                }

                // The master, or an offline game, is the only source of the shared time; other
                // clients receive it through OnSyncTimer.
                if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
                {
                    GameController.Instance.SetCurrentTime(timer, StateType);
                }

                if (TimeLimit > 0f)
                {
                    if (showTimer || showTimerWhenSecondsRemain > 0f)
                    {
                        UI.TimerPanel.Instance.SetTimeValue(timer, TimeLimit);
                    }

                    if (showTimerWhenSecondsRemain > 0f)
                    {
                        // Remaining time for the previous frame and this one. Example: limit 60,
                        // threshold 10, previousTimer 49.98 and timer 50.01 give 10.02 then 9.99,
                        // so the panel shows and the pitch rises on exactly that frame.
                        var previous = (TimeLimit - previousTimer);
                        var current = (TimeLimit - timer);

                        if (current <= showTimerWhenSecondsRemain &&
                            previous > showTimerWhenSecondsRemain)
                        {
                            var pitchIncrease = 0.35f;            
                            if (MusicController.Instance != null)
                            {
                                MusicController.Instance.IncreasePitch(pitchIncrease);
                            }
                            UI.TimerPanel.Instance.Show();
                        }
                    }

                    // Fires once, on the frame the elapsed time first reaches the limit; on later
                    // frames previousTimer is already at or above the limit.
                    if (timer >= TimeLimit && previousTimer < TimeLimit)
                    {
                       if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
                       {
                           TimerExpired();
                       }
                    }
                }
                // Updated only while the state is active, so after leaving it holds the last
                // active value.
                previousTimer = timer;
            }
        }

        protected virtual void TimerExpired()
        {
            if (ActiveState)
            {
                // Sends MoveToNextState to IGameStateChangeRequestHandler components on this same
                // game object; if there is none, nothing happens.
                ExecuteEvents.Execute<IGameStateChangeRequestHandler>(gameObject, null, (x, y) => x.MoveToNextState());
            }
        }

        protected virtual void ExitState()
        {
            // Hides the panel only in the configurations that feed it values.
            if (showTimer || showTimerWhenSecondsRemain > 0f)
            {
                UI.TimerPanel.Instance.Hide();
            }
        }
    }
}
