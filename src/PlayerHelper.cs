/*
 * Returns every object tagged as a player, sorted by name, and reuses the sorted array while it
 * still matches. The tag search runs on every call. The cache is replaced when its length differs
 * from the search result or one of its entries has been destroyed, which gives callers a stable
 * order by name.
 */
using System;
using UnityEngine;

namespace com.lordelix.TIAD
{
    public static class PlayerHelper
    {
        private static GameObject[] cachedPlayers = null;

        public static void ClearCache()
        {
            cachedPlayers = null;
        }

        public static GameObject[] GetPlayers()
        {
            var cachedCorrupted = false;
            if (cachedPlayers != null)
            {
                for (var i = 0; i < cachedPlayers.Length; i++)
                {
                    if (cachedPlayers[i] == null)
                    {
                        cachedCorrupted = true;
                    }
                }
            }

            var allPlayers = GameObject.FindGameObjectsWithTag(Tags.Player);
            if (cachedPlayers == null || cachedPlayers.Length != allPlayers.Length || cachedCorrupted)
            {
                cachedPlayers = allPlayers;
                Array.Sort(cachedPlayers, delegate (GameObject player1, GameObject player2)
                {
                    return player1.name.CompareTo(player2.name);
                });
            }
            // Returns the cached array itself, so all callers share the same instance.
            return cachedPlayers;
        }
    }
}
