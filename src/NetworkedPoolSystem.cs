using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Holds reusable networked objects (projectiles and the like) as its children.
    /// </summary>
    public class NetworkedPoolSystem : MonoBehaviour
    {
        public static NetworkedPoolSystem Instance { get; private set; }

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

        /// <summary>
        /// Puts every pooled object back, unused.
        /// </summary>
        public void ResetPooledObjects()
        {
            foreach (Transform pooled in transform)
            {
                pooled.gameObject.SetActive(false);
            }
        }
    }
}
