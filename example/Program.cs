using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace com.lordelix.TIAD.Example
{
    /// <summary>
    /// The host's part of an offline match: registers the scenes, loads the lobby, presses the
    /// player's ready key once the lobby is shown, and steps the engine until the match has ended
    /// and the lobby is back. It prints what the game shows; the game's classes decide it all.
    /// </summary>
    public static class Program
    {
        // Game time after which the match counts as stuck.
        private const float TimeOut = 3600f;
        // 30 frames a second: the match runs twice as fast as at the engine's default 60.
        private const float FrameTime = 1f / 30f;

        private static TextWriter output;
        private static Dictionary<Text, string> shownTexts = new Dictionary<Text, string>();
        private static readonly HashSet<BaseTrap> shownTraps = new HashSet<BaseTrap>();
        private static byte[,] shownLevel;
        private static bool inLobby;
        private static bool matchEnded;
        private static bool lobbyBack;

        public static int Main()
        {
            // The stand-ins for music, sound, analytics and presence log each change; this log is
            // what the screen shows. Errors still go to stderr.
            output = Console.Out;
            Console.SetOut(TextWriter.Null);
            PhotonNetwork.offlineMode = true;
            Scenes.Register();
            SceneManager.LoadScene(TIADPhotonManager.LobbyScene);

            GameController controller = null;
            bool readyPressed = false;
            while (!lobbyBack)
            {
                if (Time.time > TimeOut)
                {
                    Print("the match did not end within " + TimeOut + " s of game time");
                    return 1;
                }
                if (inLobby && !readyPressed && NetPlayer.GetLocalNetPlayer() != null)
                {
                    readyPressed = true;
                    Print("press " + Config.User.Keys.ReadyUp);
                    Input.PressKey(Config.User.Keys.ReadyUp);
                }

                Engine.Step(FrameTime);

                if (GameController.Instance != controller && GameController.Instance != null)
                {
                    controller = GameController.Instance;
                    controller.OnStateChanged += OnStateChanged;
                }
                ShowChanges();
            }
            Print("the match is over and the lobby is shown again");
            return 0;
        }

        private static void OnStateChanged(GameController.GameState state)
        {
            Print("state " + state);
            inLobby = state == GameController.GameState.LobbyState;
            lobbyBack = inLobby && matchEnded;
            matchEnded |= state == GameController.GameState.EndGameState;
        }

        /// <summary>
        /// The level just built, the traps just spawned and every text that changed this frame.
        /// </summary>
        private static void ShowChanges()
        {
            byte[,] level = LevelGeneration.LoadedLevelBytes;
            if (level != null && level != shownLevel)
            {
                Print("level " + GameLevelDetailsOverlay.LevelName + " by " + GameLevelDetailsOverlay.LevelAuthor +
                    ", " + level.GetLength(1) + "x" + level.GetLength(0) + " tiles");
            }
            shownLevel = level;

            foreach (BaseTrap trap in UnityEngine.Object.FindObjectsOfType<BaseTrap>())
            {
                if (shownTraps.Add(trap))
                {
                    Print("trap " + trap.TrapType + " at " + trap.transform.position);
                }
            }

            // A text hidden and shown again counts as shown anew.
            var texts = new Dictionary<Text, string>();
            foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
            {
                string shown;
                texts[text] = text.text;
                if ((!shownTexts.TryGetValue(text, out shown) || shown != text.text) && !string.IsNullOrEmpty(text.text))
                {
                    string name = text.gameObject.name.Replace("(Clone)", string.Empty);
                    Print(name + ": " + text.text.Replace("\n", "\n" + new string(' ', 12 + name.Length)));
                }
            }
            shownTexts = texts;
        }

        private static void Print(string line)
        {
            output.WriteLine(Time.time.ToString("0.00").PadLeft(7) + "s  " + line);
        }
    }
}
