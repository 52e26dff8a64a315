/*
 * Checks that the favourite trap counts each placement as half a kill.
 */
using UnityEngine;
using Xunit;

namespace com.lordelix.TIAD.Tests
{
    public class PlayerScoreTests : EngineTest
    {
        [Fact]
        public void FavouriteTrapWeighsPlacementsAtHalfAKill()
        {
            var score = new GameObject("Ann").AddComponent<PlayerScore>();
            var victim = new GameObject("Bob");
            score.AddPlayerKill(victim, TrapDefines.TrapType.Bomb);
            score.AddPlayerKill(victim, TrapDefines.TrapType.Bomb);
            for (int i = 0; i < 5; i++)
            {
                score.AddPlacedTrap(TrapDefines.TrapType.Hammer);
            }

            // Bomb scores 2 for its kills, and Hammer scores 5 × 0.5 = 2.5 for its placements, so
            // Hammer wins.
            Assert.Equal(TrapDefines.TrapType.Hammer, score.GetFavouriteTrap());
        }
    }
}
