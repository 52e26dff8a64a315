using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// One player's entry in the players' info bar: name in the body colour, a ready mark and an
    /// icon for what the player is doing.
    /// </summary>
    public class PlayerInfoPanel : MonoBehaviour
    {
        public enum IconType
        {
            Character
        }

        [SerializeField]
        private Text nameText;

        [SerializeField]
        private GameObject readyMark;

        [SerializeField]
        private Image icon;

        // One sprite per IconType, in its order.
        [SerializeField]
        private Sprite[] iconSprites;

        public GameObject Player { get; private set; }

        /// <summary>
        /// The shown entry for this player, or null.
        /// </summary>
        public static PlayerInfoPanel GetPlayerPanelForPlayer(GameObject player)
        {
            foreach (PlayerInfoPanel panel in FindObjectsOfType<PlayerInfoPanel>())
            {
                if (panel.Player == player)
                {
                    return panel;
                }
            }
            return null;
        }

        internal void SetPlayer(GameObject player)
        {
            Player = player;
            SetReady(false);
            Refresh();
        }

        internal void Refresh()
        {
            nameText.text = Player.name;
            CharacterCustomise customise = Player.GetComponent<CharacterCustomise>();
            nameText.color = CustomisationOptions.Values.GetAccessoryColour(customise.BodyColor);
        }

        internal void SetReady(bool ready)
        {
            readyMark.SetActive(ready);
        }

        internal void SetIcon(IconType type)
        {
            icon.sprite = iconSprites[(int)type];
        }
    }
}
