using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Shows a highlight graphic while its selectable has the UI focus, or while forced on (the
    /// event system can drop the focus when it goes to sleep).
    /// </summary>
    public class SelectableAnimation : MonoBehaviour
    {
        [SerializeField]
        private GameObject highlight;

        public bool ForceHighlight { get; set; }

        private void Update()
        {
            bool selected = EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;
            highlight.SetActive(ForceHighlight || selected);
        }
    }
}
