using UnityEngine;

namespace com.lordelix.TIAD.UI
{
    /// <summary>
    /// Marks a thing in the world (a trap, the goal) that has a tutorial. While enabled it asks
    /// the tutorial system to show it whenever tutorials may show; the system disables the
    /// marker once its tutorial is showing or used up.
    /// </summary>
    public class TutorialMarker : MonoBehaviour
    {
        public TutorialSystem.TutorialEnum Tutorial;

        private void Update()
        {
            TutorialSystem system = TutorialSystem.Instance;
            if (system != null && system.ShowingTutorials())
            {
                system.ShowTutorialMarker(this);
            }
        }
    }
}
