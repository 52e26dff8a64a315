using System.Collections.Generic;
using UnityEngine;

namespace com.lordelix.TIAD
{
	public class BombArea : MonoBehaviour
	{
        [SerializeField]
        float bombDistance = 1.7f;

        public List<BaseTrap> NearTraps
        {
            get
            {
                List<BaseTrap> nearTraps = new List<BaseTrap>();
                // Each read repeats the full scene search, so callers should keep the returned
                // list if they need it more than once.
                foreach(BaseTrap trap in FindObjectsOfType<BaseTrap>())
                {
                    float distance = Vector3.Distance(trap.transform.position, transform.position);
                    if (trap != null && trap.gameObject != null && distance < bombDistance)
                    {
                        nearTraps.Add(trap);
                    }
                }

                return nearTraps;
            }
        }

        public List<CharacterMovement> ContainedCharacters
        {
            get
            {
                List<CharacterMovement> characters = new List<CharacterMovement>();
                foreach(GameObject go in PlayerHelper.GetPlayers())
                {
                    float distance = Vector3.Distance(go.transform.position, transform.position);
                    if(go != null && distance < bombDistance)
                    {
                        characters.Add(go.GetComponent<CharacterMovement>());
                    }
                }

                return characters;
            }
        }
    }
}
