using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// The scoreboard after a round. It shows each player's score before the round, then after
    /// animationTime the score with this round's point, and raises OnAnimationComplete. The
    /// replay can be shown instead of the scoreboard.
    /// </summary>
    public class ScorePanel : MonoBehaviour
    {
        // Faded out while the replay is shown.
        [SerializeField]
        private CanvasGroup scoreboard;

        [SerializeField]
        private Text scoresText;

        [SerializeField]
        private Text failsText;

        [SerializeField]
        private float animationTime = 3f;

        private ShowScorePacket packet;

        public event Action OnAnimationComplete;

        public bool ShowingReplay { get; private set; }

        public void Show()
        {
            gameObject.SetActive(true);
            ShowingReplay = false;
            scoreboard.alpha = 1f;
        }

        public void Hide()
        {
            StopAllCoroutines();
            gameObject.SetActive(false);
        }

        public void ToggleShowingReplay()
        {
            ShowingReplay = !ShowingReplay;
            scoreboard.alpha = ShowingReplay ? 0f : 1f;
        }

        public void SendScorePacket(ShowScorePacket packet)
        {
            this.packet = packet;
            StopAllCoroutines();
            StartCoroutine(AnimateScores());
        }

        private IEnumerator AnimateScores()
        {
            // Both texts are made now: the players' award lists are cleared for the next round.
            string before = GetRows(false);
            string after = GetRows(true);

            scoresText.text = before;
            failsText.text = packet.MaximumFails > 0 ? packet.FailCount + "/" + packet.MaximumFails : string.Empty;
            Debug.Log("[ScorePanel] round scores (fails " + packet.FailCount + "/" + packet.MaximumFails + ")\n" + after);

            yield return new WaitForSeconds(animationTime);

            scoresText.text = after;
            if (OnAnimationComplete != null)
            {
                OnAnimationComplete();
            }
        }

        // One line per player, e.g. "Ann 3/5 +1, killed by Bob (Bomb), 2 coins, bonus 1+3, Most coins".
        private string GetRows(bool withRoundPoint)
        {
            var lines = new List<string>();
            foreach (PlayerScorePacket player in packet.Players)
            {
                int score = player.CurrentScore + (withRoundPoint && player.IncreaseScore ? 1 : 0);
                string line = player.Player.name + " " + score + "/" + player.TargetScore;
                if (player.IncreaseScore)
                {
                    line += " +1";
                }

                if (player.Survived)
                {
                    line += ", survived";
                }
                else if (player.Killer != null)
                {
                    string trapName = LocalisationManager.GetLocalisedString(TrapDefines.GetTrapData(player.KillerTrap).TrapName);
                    // The level's own traps belong to the GameController, which PlayerScore counts
                    // as no killer: only the trap is named.
                    line += player.Killer == GameController.Instance.gameObject ? ", killed by " + trapName :
                        ", killed by " + player.Killer.name + " (" + trapName + ")";
                }
                else
                {
                    line += ", died";
                }

                line += ", " + player.CoinsCollected + " coins, bonus " + player.StartingBonusPoints + "+" + player.BonusPoints;
                foreach (PlayerScore.TrapAwards award in player.Awards)
                {
                    line += ", " + LocalisationManager.GetLocalisedString(PlayerScore.GetAwardNameString(award));
                }
                lines.Add(line);
            }
            return string.Join("\n", lines);
        }
    }
}
