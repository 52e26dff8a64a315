/*
 * Shows one challenge trap row with its icon and localised name, adding " xN" when the trap
 * appears more than once; a count of 3 adds " x3".
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
    public class ChallengeTrapInfo : MonoBehaviour
    {
        [SerializeField]
        private Image trapIcon;
        [SerializeField]
        private Text trapInfo;

        public void SetTrapData(TrapDefines.TrapType type, int count)
        {
            var data = TrapDefines.GetTrapData(type);
            trapInfo.text = LocalisationManager.GetLocalisedString(data.TrapName);

            if (count > 1)
            {
                trapInfo.text += " x" + count;
            }

            trapIcon.sprite = data.Icon;
        }
    }
}
