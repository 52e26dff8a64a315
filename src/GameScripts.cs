/*
 * Respawns players at the scene's NetworkStartPosition points. Each respawn picks a free start
 * transform, turns the player along the nearest axis toward the level centre, and sends a
 * CharacterRespawnAction. RestartGame removes all traps through TrapRemovalManager, respawns every
 * tagged player with one shared list of used positions so they spread apart, then resets traps
 * through GameController. RespawnPlayer handles one player and, in the lobby, also avoids spots
 * near existing players.
 */
using com.lordelix.TIAD.UI.Traps;
using FixedPointy;
using static com.lordelix.TIAD.LevelGeneration;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
    public static class GameScripts
    {
        public static void RestartGame(LevelBoundaries boundaries)
        {
            TrapRemovalManager.Instance.RemoveAllTraps();

            var previousSpawnPositions = new List<Vector3>();
            var allPlayers = PlayerHelper.GetPlayers();
            foreach (var player in allPlayers)
            {
				// The shared list gains one entry per player, so each later player avoids the
				// spots already chosen.
				RespawnSinglePlayer(player, boundaries, previousSpawnPositions);
            }

            GameController.Instance.ResetAllTraps();
        }

        public static void RespawnPlayer(GameObject player, LevelBoundaries boundaries, bool isLobby = false)
        {
			// A fresh list means only other players' current positions, checked when isLobby is
			// true, can rule out a spot.
			RespawnSinglePlayer(player, boundaries, new List<Vector3>(), isLobby);
        }

        private static void RespawnSinglePlayer(GameObject player, LevelBoundaries boundaries, List<Vector3> previousSpawnPositions, bool isLobby = false)
        {
            var spawnPoint = GetSpawnPoint(previousSpawnPositions, isLobby);
            // With no start positions in the scene, the player goes to the origin with identity
            // rotation.
            var position = spawnPoint != null ? spawnPoint.position : new Vector3(0f, 0f, 0f);
            previousSpawnPositions.Add(position);

            var rotation = spawnPoint != null ? GetRotationForSpawnPoint(spawnPoint, boundaries) : Quaternion.identity;
            Actions.SendAction(new CharacterRespawnAction(player, position, rotation));
        }

        private static List<Transform> GetStartPositions()
        {
            var allStartPositions = Object.FindObjectsOfType<NetworkStartPosition>();
            var startPositions = new List<Transform>();
            foreach (var s in allStartPositions)
            {
                startPositions.Add(s.transform);
            }
            return startPositions;
        }

        /// <summary>
        /// Starts at a random index and steps forward cyclically, so each start position is tried
        /// at most once and the first free one wins. Example: with 4 positions and start index 2,
        /// it tries 2, 3, 0, 1.
        /// </summary>
        private static Transform GetSpawnPoint(List<Vector3> previousPositions, bool checkForOtherPlayers = false)
        {
            var startPositions = GetStartPositions();
            var position = Random.Range(0, startPositions.Count);
            for (var i = 0; i < startPositions.Count; i++)
            {
                var spawnPos = startPositions[position];

                var tooClose = false;
                foreach (var previousPos in previousPositions)
                {
                    var distance = Vector3.Distance(spawnPos.position, previousPos);
                    // A spot within 0.75 units of an already used position counts as taken.
                    if (distance < 0.75f)
                    {
                        tooClose = true;
                        break;
                    }
                }
                if (checkForOtherPlayers)
                {
                    // Searches for tagged objects again for every candidate, and counts any of
                    // them within 0.75 units as blocking.
                    var otherPlayers = GameObject.FindGameObjectsWithTag(Tags.Player);
                    foreach (var player in otherPlayers)
                    {
                        var distance = Vector3.Distance(spawnPos.position, player.transform.position);
                        if (distance < 0.75f)
                        {
                            tooClose = true;
                            break;
                        }
                    }
                }

                if (!tooClose)
                {
                    return spawnPos;
                }

                position++;
                position %= startPositions.Count;
            }

            // Reached when the list is empty or every spot is taken; an empty list returns null
            // and the caller falls back to the origin.
            if (startPositions.Count == 0)
            {
                return null;
            }

            // If every spot is taken, a random one is reused even though it is close to another
            // player.
            return startPositions[Random.Range(0, startPositions.Count)];
        }

        private static Quaternion GetRotationForSpawnPoint(Transform spawnPoint, LevelBoundaries boundaries)
        {
            // Treats the level as spanning zero to maxX on x and zero to maxY on z, so the centre
            // is at half of each.
            var centerPosition = new Vector3(boundaries.maxX * 0.5f, 0f, boundaries.maxY * 0.5f);
            var rotationVector = centerPosition - spawnPoint.position;

            var rotationAngle = 0f;
            // Snaps to the dominant axis toward the centre. Example: centre (10,0,10) and spawn
            // (2,0,8) give (8,0,2); x dominates and is positive, so the yaw is 90. A tie between
            // |x| and |z| takes the z branch.
            if (Mathf.Abs(rotationVector.x) > Mathf.Abs(rotationVector.z))
            {
                if (rotationVector.x < 0f)
                {
                    rotationAngle = 270f;
                }
                else
                {
                    rotationAngle = 90f;
                }
            }
            else
            {
                if (rotationVector.z < 0f)
                {
                    rotationAngle = 180f;
                }
                else
                {
                    rotationAngle = 0f;
                }
            }

            return Quaternion.Euler(new Vector3(0, rotationAngle, 0));
        }
    }
}
