/*
 * Keeps the info bar's entries keyed by player object. AddPlayer clones the template once per
 * player and hands it that player. Every other call looks the player up and passes the call to its
 * entry, doing nothing if the player has none. Removing a player destroys its entry's object and
 * drops the key, so a later AddPlayer for that player makes a fresh entry.
 */
using System.Collections.Generic;
using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// The players' info bar: one entry per player, cloned from an inactive template.
    /// </summary>
    public class PlayerPanel : MonoBehaviour
    {
        [SerializeField]
        private PlayerInfoPanel entryTemplate;

        private Dictionary<GameObject, PlayerInfoPanel> entries = new Dictionary<GameObject, PlayerInfoPanel>();

        // A player already shown is not added twice.
        public void AddPlayer(GameObject player)
        {
            if (entries.ContainsKey(player))
            {
                return;
            }

            PlayerInfoPanel entry = this.InstantiateTemplate(entryTemplate);
            // SetPlayer turns the ready mark off and fills in the name and colour before the entry
            // is registered.
            entry.SetPlayer(player);
            entries.Add(player, entry);
        }

        public void RemovePlayer(GameObject player)
        {
            PlayerInfoPanel entry;
            if (entries.TryGetValue(player, out entry))
            {
                Destroy(entry.gameObject);
                entries.Remove(player);
            }
        }

        public void ClearAllPlayers()
        {
            foreach (PlayerInfoPanel entry in entries.Values)
            {
                Destroy(entry.gameObject);
            }
            // Cleared once after the loop, since removing keys while enumerating Values would
            // throw.
            entries.Clear();
        }

        // Calls for players without an entry are ignored.
        public void UpdatePlayerPanel(GameObject player)
        {
            PlayerInfoPanel entry;
            if (entries.TryGetValue(player, out entry))
            {
                entry.Refresh();
            }
        }

        public void SetReady(GameObject player, bool ready)
        {
            PlayerInfoPanel entry;
            if (entries.TryGetValue(player, out entry))
            {
                entry.SetReady(ready);
            }
        }

        public void SetIcon(GameObject player, PlayerInfoPanel.IconType type)
        {
            PlayerInfoPanel entry;
            if (entries.TryGetValue(player, out entry))
            {
                entry.SetIcon(type);
            }
        }
    }
}
