/*
 * Records the time of each player death and finish during a round, relative to the moment
 * recording began, and plays them back at the same offsets. Playback sends the events to every
 * IPlayerStateChangeHandler on the GameController's object, so those handlers react as they did
 * live. The CurrentState setter drives everything: entering Recording clears the list and starts
 * the clock, entering Replaying starts the playback coroutine, and any state change stops a
 * running playback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Records when each player died or finished during a round and plays those moments back, at
    /// the same times, in the replay. It sits on the GameController's object, so it hears the
    /// same player events as the states.
    /// </summary>
    public class ReplaySystem : MonoBehaviour, IPlayerStateChangeHandler
    {
        /// <summary>
        /// Off neither records nor plays; replayed events that come back through OnPlayerKilled or
        /// OnPlayerFinished are only stored while Recording, so a replay never records itself.
        /// </summary>
        public enum State
        {
            Off,
            Recording,
            Replaying
        }

        private struct PlayerEvent
        {
            public float Time;
            public GameObject Player;
            // Null for a death.
            public GoalTrigger Goal;
        }

        public static ReplaySystem Instance { get; private set; }

        private readonly List<PlayerEvent> recording = new List<PlayerEvent>();
        private State currentState;
        private float recordingStart;
        private Coroutine replay;

        public bool HasRecording { get { return recording.Count > 0; } }

        /// <summary>
        /// Setting the current value again does nothing, so a running replay is not restarted.
        /// Switching to Off just stops a running replay, and the recording is kept.
        /// </summary>
        public State CurrentState
        {
            get { return currentState; }
            set
            {
                if (value == currentState)
                {
                    return;
                }
                currentState = value;

                if (replay != null)
                {
                    StopCoroutine(replay);
                    replay = null;
                }
                if (value == State.Recording)
                {
                    recording.Clear();
                    recordingStart = Time.time;
                }
                else if (value == State.Replaying)
                {
                    replay = StartCoroutine(Replay());
                }
            }
        }

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void OnPlayerKilled(GameObject player)
        {
            Record(player, null);
        }

        public void OnPlayerFinished(GameObject player, GoalTrigger goal)
        {
            Record(player, goal);
        }

        private void Record(GameObject player, GoalTrigger goal)
        {
            if (currentState == State.Recording)
            {
                // Times are offsets from recordingStart: recording began at 10 s and a death at
                // 13.5 s stores 3.5.
                recording.Add(new PlayerEvent { Time = Time.time - recordingStart, Player = player, Goal = goal });
            }
        }

        private IEnumerator Replay()
        {
            // The replay state finishes entering before the first event.
            yield return null;
            float start = Time.time;

            // Loops over a copy because handlers may change the list, for example by restarting
            // recording, while the loop is still running.
            foreach (PlayerEvent recorded in recording.ToArray())
            {
                // With playback starting at 20 s, a stored 3.5 fires on the first frame where
                // Time.time is at least 23.5.
                while (Time.time - start < recorded.Time)
                {
                    yield return null;
                }
                // A destroyed player object compares equal to null in Unity, so its events are
                // skipped.
                if (recorded.Player == null)
                {
                    continue;
                }

                GameObject target = GameController.Instance.gameObject;
                if (recorded.Goal != null)
                {
                    ExecuteEvents.Execute<IPlayerStateChangeHandler>(target, null, (x, y) => x.OnPlayerFinished(recorded.Player, recorded.Goal));
                }
                else
                {
                    ExecuteEvents.Execute<IPlayerStateChangeHandler>(target, null, (x, y) => x.OnPlayerKilled(recorded.Player));
                }
            }
            // Cleared on a natural finish so the setter does not stop a coroutine that has already
            // ended.
            replay = null;
        }
    }
}
