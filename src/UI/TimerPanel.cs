using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD.UI
{
    /// <summary>
    /// Shows the time left in the current state. Lives on an active object; Show and Hide toggle
    /// its content so the instance stays reachable.
    /// </summary>
    public class TimerPanel : MonoBehaviour
    {
        [SerializeField]
        private GameObject content;

        [SerializeField]
        private Text timeText;

        public static TimerPanel Instance { get; private set; }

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

        public void Show()
        {
            content.SetActive(true);
        }

        public void Hide()
        {
            content.SetActive(false);
        }

        /// <summary>
        /// Shows the whole seconds left, rounded up, never below 0: 59.2 of 60 elapsed shows "1".
        /// </summary>
        public void SetTimeValue(float time, float timeLimit)
        {
            timeText.text = Mathf.CeilToInt(System.Math.Max(0f, timeLimit - time)).ToString();
        }
    }
}
