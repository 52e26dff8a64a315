using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// The help page: open while active.
    /// </summary>
    public class HelpPage : MonoBehaviour
    {
        public void SetShowingHelp(bool showing)
        {
            gameObject.SetActive(showing);
        }
    }
}
