/*
 * Fills the end-of-match table: it shows the panel, writes the round count, destroys the rows from
 * any earlier call and clones the inactive row template once per player, tinted with that player's
 * colour. Each row is a single text with the fields joined by " | ", and it is also written to the
 * log.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// The match statistics table: one row per player under the scene's column headings, and
    /// the number of rounds played.
    /// </summary>
    public class EndGamePanel : MonoBehaviour
    {
        public class EndGameScoreInfo
        {
            public string playerName;
            public Color playerColour;
            public int points;
            public int survivedCount;
            public int coinsCollected;
            public int awardsCount;
            public int eliminationCount;
            public string victimName;
            public string nemesisName;
            public TrapDefines.TrapType? weaknessTrap;
            public TrapDefines.TrapType? favouriteTrap;
        }

        [SerializeField]
        private Text roundsText;

        // Inactive; cloned for each row.
        [SerializeField]
        private Text rowTemplate;

        /// <summary>
        /// Holds the rows made by the last SetData call so the next call can remove them first.
        /// </summary>
        private List<Text> rowTexts = new List<Text>();

        public void SetData(List<EndGameScoreInfo> data, int roundsPlayed)
        {
            gameObject.SetActive(true);
            roundsText.text = roundsPlayed.ToString();

            // Without this, calling SetData again would stack new rows under the old ones.
            foreach (Text old in rowTexts)
            {
                Destroy(old.gameObject);
            }
            rowTexts.Clear();

            // Columns: name, points, survived, coins, awards, eliminations, victim, nemesis,
            // weakness, favourite trap.
            foreach (EndGameScoreInfo info in data)
            {
                Text row = this.InstantiateTemplate(rowTemplate);
                row.color = info.playerColour;
                // For example, a row can read "Ann | 12 | 3 | 5 | 1 | 2 | Bob | Cat | …"; a null
                // victim or nemesis name joins as an empty field.
                row.text = string.Join(" | ", info.playerName, info.points, info.survivedCount, info.coinsCollected,
                    info.awardsCount, info.eliminationCount, info.victimName, info.nemesisName,
                    GetTrapName(info.weaknessTrap), GetTrapName(info.favouriteTrap));
                rowTexts.Add(row);
                Debug.Log("[EndGamePanel] " + row.text);
            }
            Debug.Log("[EndGamePanel] rounds played: " + roundsPlayed);
        }

        /// <summary>
        /// A null trap means none was recorded, so the column shows "-"; otherwise the trap's name
        /// key is localised.
        /// </summary>
        private static string GetTrapName(TrapDefines.TrapType? trap)
        {
            return trap.HasValue ? LocalisationManager.GetLocalisedString(TrapDefines.GetTrapData(trap.Value).TrapName) : "-";
        }
    }
}
