/*
 * Spawns a networked trap of the chosen type at this marker's grid-snapped position, or in the
 * level editor keeps one in sync with the level type. Traps of a type in TrapDefines.NonUserTraps
 * need a challenge level or challenge mode; other types always qualify. In play, the master or
 * offline client spawns it at once when InstantSpawn is set, or after 0.1 s otherwise. After an
 * instant spawn outside challenge mode it sends OnTrapGameStart each second until the trap has
 * started. In the editor it also adds a marker and runs EditorCheck.
 */
namespace com.lordelix.TIAD
{
    using System.Collections;
    using static com.lordelix.TIAD.LevelXML;
    using UnityEngine;
    using UnityEngine.EventSystems;

    public class TrapInstantiator : MonoBehaviour
    {
        [SerializeField]
        public TrapDefines.TrapType type;

        private GameObject trapObject;

        private bool isEditor;

        public bool InstantSpawn = true;

        private GameController.GameState currentState = GameController.GameState.LevelEditState;

        private GameObject identifier;

        private IEnumerator Start()
        {
            yield return SpawnCoroutine();
        }

        private IEnumerator SpawnCoroutine()
        {
            // Counts as play, not editor, when no GameController exists.
            isEditor = GameController.Instance != null && GameController.Instance.IsEditor;

            bool isNonUser = TrapDefines.NonUserTraps.Contains(type);

            // Example: a non-user type in an ordinary online game has isEditor, IsChallengeMode
            // and !isNonUser all false, so nothing spawns and no state handler is added.
            if ((isEditor && (!isNonUser || EditorMetaData.CurrentLevelType == LevelType.Challenge ))
                || (GameController.Instance.IsChallengeMode || !isNonUser))
            {
                // In the editor every client spawns; in play only the master or offline client
                // does.
                if (((PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode) && InstantSpawn) || isEditor)
                {
                    SpawnTrap();

                    if (!isEditor && !GameController.Instance.IsChallengeMode)
                    {
                        // The first event is sent after a one-second wait, then again each second
                        // until TrapStarted is set.
                        while (!trapObject.GetComponent<BaseTrap>().TrapStarted)
                        {
                            yield return new WaitForSeconds(1.0f);
                            ExecuteEvents.Execute<ITrapEventHandler>(trapObject, null, (x, y) => x.OnTrapGameStart());
                        }
                    }
                
                }

                if(GameController.Instance != null)
                {
                    // Removing before adding keeps a second pass, as from ForceInstantiate, from
                    // subscribing twice.
                    GameController.Instance.OnStateChanged -= OnStateChanged;
                    GameController.Instance.OnStateChanged += OnStateChanged;
                }

                if(isEditor)
                {
                    // create indetifier
                    if(identifier == null)
                    {
                        // Made once, 0.5 units above this object, and kept across later passes.
                        identifier = Instantiate(Resources.Load<GameObject>("Prefabs/TrapIdentifier"));
                        identifier.transform.parent = this.transform;
                        identifier.transform.localPosition = new Vector3(0.0f, 0.5f, 0.0f);
                        identifier.transform.localRotation = Quaternion.identity;
                    }
                    
                    StartCoroutine(EditorCheck());
                }

                // Delayed spawn for InstantSpawn off, used only outside the editor.
                if (!InstantSpawn && !isEditor)
                {
                    yield return new WaitForSeconds(0.1f);
                    if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
                    {
                        SpawnTrap();
                    }
                }
            }
        }

        public void ForceInstantiate()
        {
            // Stops EditorCheck and any pending waits before rerunning; a trap that already exists
            // is not destroyed here.
            StopAllCoroutines();
            StartCoroutine(SpawnCoroutine());
        }

        private void OnDestroy()
        {
            if (GameController.Instance != null)
            {
                GameController.Instance.OnStateChanged -= OnStateChanged;
            }

            if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
            {
                // Only the master or offline client destroys the networked trap.
                if(trapObject != null)
                {
                    trapObject.GetComponent<BaseTrap>().DestroyTrap();
                }
            }
        }

        private void OnStateChanged(GameController.GameState state)
        {
            // Changing level state from editor, remove current trap 
            if(isEditor && state == GameController.GameState.Build && currentState == GameController.GameState.LevelEditState)
            {
                // Leaving LevelEditState for Build removes the trap spawned for editing.
                if(trapObject != null)
                {
                    trapObject.GetComponent<BaseTrap>().DestroyTrap();  
                }
            }

            if(isEditor && identifier != null)
            {
                // The marker shows only while in LevelEditState.
                identifier.gameObject.SetActive(state == GameController.GameState.LevelEditState);
            }

            // Remembered so the edit-to-Build change above can be detected.
            currentState = state;
        }

        private IEnumerator EditorCheck()
        {
            while(true)
            {
                bool isNonUser = TrapDefines.NonUserTraps.Contains(type);
                bool shouldSpawn = !isNonUser || EditorMetaData.CurrentLevelType == LevelType.Challenge;
                if(trapObject == null)
                {
                    if(shouldSpawn)
                    {
                        SpawnTrap();
                    }
                }
                else
                {
                    // Traps whose type no longer qualifies are hidden, not destroyed, and shown
                    // again when it qualifies.
                    trapObject.gameObject.SetActive(shouldSpawn);
                }
                
                yield return new WaitForSeconds(0.75f);
            }
        }

        private void SpawnTrap()
        {
            TrapData trapData = TrapDefines.GetTrapData(type);
            GameObject trapPrefab = trapData.Prefab;

            // Example: position (3.6, 2.0, -1.4) with YPos 0.5 gives (4, 0.5, -1); Mathf.Round
            // sends .5 to the even number, so 2.5 becomes 2.
            Vector3 pos = SnapToGrid(transform.position, trapData.YPos);

            trapObject = PhotonNetwork.Instantiate(trapPrefab.name, pos, transform.rotation, 0);
            // Owned by the GameController's PhotonView.
            trapObject.GetComponent<BaseTrap>().Owner = GameController.Instance.GetComponent<PhotonView>();
        }

        private Vector3 SnapToGrid(Vector3 pos, float yHeight = 0.5f)
        {
            pos.x = Mathf.Round(pos.x);
            pos.y = yHeight;
            pos.z = Mathf.Round(pos.z);
            return pos;
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.green;
            // Shows one unit along local right to mark the facing.
            Vector3 to = transform.position + transform.right;
            Gizmos.DrawLine(transform.position, to);
        }

    }
}
