/*
 * Drives the example game through the engine harness and checks each stage of a match: the lobby
 * ready-up countdown, level loading and dealing, level RPCs, scoring and kill credit, keyboard
 * movement, timers and replay, the end screen and stats, spawning, restart placement and the level
 * editor. Each test loads a scene and steps the engine with RunUntil or Engine.Run until a
 * GameState or condition holds, then asserts on the components and Text it finds. The constructor
 * registers the scenes and names the local player before any test runs. Dispose writes back the
 * level name, target score and round limit held in settings and turns the DisableTimers cheat off,
 * so a test that changes them does not affect the next one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.lordelix.TIAD.Example;
using com.lordelix.TIAD.statistics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static com.lordelix.TIAD.GameController;
using Object = UnityEngine.Object;
using Trap = com.lordelix.TIAD.TrapDefines.TrapType;

namespace com.lordelix.TIAD.Tests
{
    // The match in the example's scenes: lobby, levels, rounds, the end, spawning and the editor.
    public class MatchTests : EngineTest, IDisposable
    {
        /// <summary>
        /// Captured when the test object is built, before the test body changes any of them, so
        /// Dispose can write all three back as one tuple.
        /// </summary>
        private readonly (string, int, int) settings = (Config.Game.Level.LevelName, Config.Game.ScoreLimits.TargetScore, Config.Game.ScoreLimits.RoundLimit);

        public MatchTests()
        {
            // Runs per test instance, ahead of every SceneManager.LoadScene call the tests make.
            Scenes.Register();
            // StartGame waits for a player object with this name, and the score and end texts are
            // checked for it.
            PhotonNetwork.playerName = "Ann";
        }

        public void Dispose()
        {
            (Config.Game.Level.LevelName, Config.Game.ScoreLimits.TargetScore, Config.Game.ScoreLimits.RoundLimit) = settings;
            // The cheat is global; if it stayed on, the frozen round clock would carry into later
            // tests.
            Cheats.SetCheatEnabled(Cheats.Type.DisableTimers, false);
        }

        /// <summary>
        /// Reads through the shared Instance brought in by the static using, so callers must first
        /// check that Instance is not null, as RunUntil(GameState) does.
        /// </summary>
        static GameState State => Instance.GetActiveState();

        static void RunUntil(Func<bool> done, float seconds)
        {
            // The limit is measured in Time.time, so the loop depends on Engine.Step moving that
            // clock; it ends as soon as done holds or the limit passes.
            for (float end = Time.time + seconds; !done() && Time.time < end;)
            {
                Engine.Step();
            }
            // Checked once more after the loop so that a timeout fails the test instead of
            // returning quietly.
            Assert.True(done());
        }

        /// <summary>
        /// The null check covers the frames after a scene load when no controller exists yet; the
        /// 70-second default leaves room for a round that runs to its time limit.
        /// </summary>
        static void RunUntil(GameState state, float seconds = 70f) => RunUntil(() => Instance != null && State == state, seconds);

        /// <summary>
        /// Returns null when no Text has that name, which is why callers use ?. or Assert.Null.
        /// </summary>
        static Text Shown(string name) => Object.FindObjectsOfType<Text>().FirstOrDefault(t => t.name == name);

        /// <summary>
        /// Finds a tile by exact world position at y 0, with x as the column and z as the row;
        /// Single throws when no tile or several tiles sit there, so a missing tile fails the test.
        /// </summary>
        static GameObject TileAt(int x, int z) => Object.FindObjectsOfType<TileIdentifier>().Single(t => t.transform.position == new Vector3(x, 0, z)).gameObject;

        /// <summary>
        /// Sorting by TrapType gives tests a fixed order to compare against, whatever order the
        /// scene returns.
        /// </summary>
        static BaseTrap[] Traps() => Object.FindObjectsOfType<BaseTrap>().OrderBy(t => t.TrapType).ToArray();

        static void Press() => Input.PressKey(Config.User.Keys.ReadyUp);

        /// <summary>
        /// Goes through PhotonNetwork rather than a plain Instantiate, so the new player is a
        /// networked object.
        /// </summary>
        static GameObject NewPlayer() => PhotonNetwork.Instantiate(Scenes.PlayerPrefab, Vector3.zero, Quaternion.identity, 0);

        // The game scene with Ann, made by the spawner, and Bob.
        static GameObject[] StartGame(bool bob = true)
        {
            SceneManager.LoadScene(TIADPhotonManager.GameScene);
            // Bob is made only when asked; level tests pass false to play with the spawned player
            // alone.
            if (bob)
            {
                GameObject player = NewPlayer();
                // The rename waits one Engine.Step, so the new object runs its first frame before
                // it is named.
                Engine.Step();
                player.name = "Bob";
            }
            // Clears the player cache so that GetPlayers looks at this scene's objects rather than
            // cached ones.
            PlayerHelper.ClearCache();
            // Ann comes from the spawner, which the spawner test shows making her just after half
            // a second, so one second is allowed.
            RunUntil(() => PlayerHelper.GetPlayers().Any(p => p.name == "Ann"), 1f);
            // Callers rely on Ann being at index 0 and Bob at 1, which follows from GetPlayers
            // sorting by name, as the restart test shows.
            return PlayerHelper.GetPlayers();
        }

        // Ann reaches the goal; Bob dies on Ann's hammer.
        static void PlayRound(GameObject[] players)
        {
            RunUntil(GameState.CharacterGame);
            // Placing Ann on the goal trigger's position is enough to finish; no movement input is
            // used.
            players[0].transform.position = Object.FindObjectOfType<GoalTrigger>().transform.position;
            // The kill names both the killer and the trap, and the score checks later credit it on
            // both sides.
            players[1].GetComponent<CharacterMovement>().Kill(players[0], Trap.Hammer);
            RunUntil(GameState.ReplayGame, 3f);
        }

        [Fact]
        public void ReadyPlayerCountsDownAndTheGameSceneLoads()
        {
            SceneManager.LoadScene(TIADPhotonManager.LobbyScene);
            // The local NetPlayer has to exist before the ready-up key can mean anything.
            RunUntil(() => NetPlayer.GetLocalNetPlayer() != null, 1f);
            // The Fill image's x scale acts as the ready bar, and its transform is kept for the
            // check once the countdown ends.
            Transform fill = Object.FindObjectsOfType<Image>().Single(i => i.name == "Fill").transform;
            Press();

            var shown = new List<string>();
            RunUntil(() =>
            {
                string text = Shown("Countdown")?.text;
                // Keeps each distinct non-empty text once, in order; repeats across frames are
                // dropped, so the extra call to done after the loop adds nothing.
                if (!string.IsNullOrEmpty(text) && text != shown.LastOrDefault())
                {
                    shown.Add(text);
                }
                // The countdown is over once Instance is no longer the lobby controller.
                return !(Instance is LobbyGameController);
            }, 5f);
            Assert.Equal(new[] { "3", "2", "1", LocalisationManager.GetLocalisedString("game_countdown_go") }, shown);
            // With the only player ready, the bar reaches full width.
            Near(1f, fill.localScale.x);
        }

        [Fact]
        public void UnreadyOrBlockedPlayerStopsTheCountdown_LoneLocalPlayerGetsNoButton()
        {
            SceneManager.LoadScene(TIADPhotonManager.LobbyScene);
            RunUntil(() => NetPlayer.GetLocalNetPlayer() != null, 1f);
            // The Countdown text is looked up once and reused across every pass below.
            Text countdown = Shown("Countdown");
            GameObject player = NetPlayer.GetLocalPlayerGameObject();
            // Blocking goes to the controller's ILobbyReadyEventHandler through Unity's event
            // system; passing false lifts the block.
            Action<GameObject, bool> block = (p, on) => ExecuteEvents.Execute<ILobbyReadyEventHandler>(Instance.gameObject, null, (x, y) => x.SetReadyDisabled(p, on));
            // Two ways to stop the countdown: pressing ready-up a second time toggles the player
            // back to unready, and blocking the local player.
            foreach (Action stop in new Action[] { Press, () => block(player, true) })
            {
                Press();
                RunUntil(() => countdown.text == "3", 1f);
                stop();
                Engine.Run(3f);
                // Three seconds would outlast a countdown from 3, so an empty text with the lobby
                // controller still active shows that the countdown was stopped.
                Assert.Equal((string.Empty, true), (countdown.text, Instance is LobbyGameController));
            }

            // Ann, unblocked, counts down again; Bob joins blocked meanwhile, so its last check
            // fails, and once he readies it counts down once more.
            block(player, false);
            // Only the block is lifted; Ann is still ready from the last pass, so the countdown
            // restarts on its own.
            RunUntil(() => countdown.text == "3", 1f);
            GameObject bob = NewPlayer();
            block(bob, true);
            Engine.Run(3f);
            Assert.Equal(string.Empty, countdown.text);
            block(bob, false);
            // Bob has no keys of his own, so his readiness is sent straight to the handler.
            ExecuteEvents.Execute<ILobbyReadyEventHandler>(Instance.gameObject, null, (x, y) => x.OnPlayerReady(bob.GetComponent<NetPlayer>()));
            RunUntil(() => countdown.text == "3", 1f);

            Config.User.Server.LocalPlay = true;
            SceneManager.LoadScene(TIADPhotonManager.LobbyScene);
            // Found right after the load, while the button may still be active; FindObjectOfType
            // skips inactive objects.
            var button = Object.FindObjectOfType<ReadyButton>();
            NewPlayer();
            RunUntil(GameState.LobbyState, 1f);
            Assert.False(button.gameObject.activeSelf);
        }

        [Fact]
        public void LevelIsReadBuiltWithItsTrapsAndShown()
        {
            // A configured level name overrides the random deal, as the dealing test shows.
            Config.Game.Level.LevelName = "Meadow";
            StartGame(false);
            // By Countdown the level is built; Meadow's grid is 6 rows (first index, z) by 9
            // columns (x), 54 cells, but only 53 tiles exist because the speed pad takes one
            // tile's place.
            RunUntil(GameState.Countdown, 10f);

            // The speed pad takes its tile's place.
            Assert.Equal((6, 9, "Meadow", 53), (LevelGeneration.LoadedLevelBytes.GetLength(0), LevelGeneration.LoadedLevelBytes.GetLength(1),
                LevelGeneration.CurrentLevelFilePath, Object.FindObjectsOfType<TileIdentifier>().Length));
            // Name and author come from the level data and are published through the details
            // overlay.
            Assert.Equal(("Meadow", "Ada"), (GameLevelDetailsOverlay.LevelName, GameLevelDetailsOverlay.LevelAuthor));
            GameObject floor = TileAt(2, 1);
            // Column 2, row 1 is plain floor with a BaseFloor component; column 7, row 2 holds the
            // goal trigger.
            Assert.Equal((LevelGeneration.Tile.Floor, true, true), (floor.GetComponent<TileIdentifier>().TileType, floor.GetComponent<BaseFloor>() != null, TileAt(7, 2).GetComponent<GoalTrigger>() != null));
            Assert.Equal((LayerMask.NameToLayer(Layers.Floor), LayerMask.NameToLayer(Layers.Wall)), (floor.layer, TileAt(0, 0).layer));

            BaseTrap[] traps = Traps();
            Assert.Equal(new[] { Trap.Hammer, Trap.Speed }, traps.Select(t => t.TrapType));
            // The hammer is raised to y 0.5 while the speed pad lies at y 0; Vector3 == compares
            // within a small tolerance.
            Assert.True(traps[0].transform.position == new Vector3(5, 0.5f, 2) && traps[1].transform.position == new Vector3(3, 0, 4));
        }

        [Fact]
        public void LevelsAreDealtOnceEachBeforeARepeat_AConfiguredLevelWins()
        {
            StartGame(false);
            var picks = new List<string>();
            for (int i = 0; i < 6; i++)
            {
                // The first four picks have no configured level, so the deal chooses; the last two
                // name Canyon.
                Config.Game.Level.LevelName = i < 4 ? string.Empty : "Canyon";
                if (i > 0)
                {
                    // StartGame built the first level, so later passes rebuild by entering
                    // LevelGeneration again.
                    Instance.EnterState(GameState.LevelGeneration);
                }
                RunUntil(GameState.Countdown, 10f);
                picks.Add(LevelGeneration.CurrentLevelFilePath);
            }
            // Each pair of picks holds Canyon and Meadow once in either order, hence the sort; a
            // configured name is used every time.
            Assert.Equal(new[] { "Canyon", "Meadow" }, picks.Take(2).OrderBy(p => p));
            Assert.Equal(new[] { "Canyon", "Meadow" }, picks.Skip(2).Take(2).OrderBy(p => p));
            Assert.Equal(new[] { "Canyon", "Canyon" }, picks.Skip(4));
        }

        [Fact]
        public void LevelDataOfTheWrongLengthIsDropped_ALateJoinerBuildsTheSentTiles()
        {
            SceneManager.LoadScene(TIADPhotonManager.GameScene);
            PhotonView view = Instance.photonView;
            // The reference is kept so that Assert.Same can show the bad RPC left the array
            // untouched.
            byte[,] before = LevelGeneration.LoadedLevelBytes;
            // Five bytes cannot fill a 2 by 2 level of four cells, so the data is dropped.
            view.RPC("RpcLoadLevel", PhotonTargets.All, new byte[5], 2, 2, "Bad", LevelGeneration.TileSet.Grass);
            Assert.Same(before, LevelGeneration.LoadedLevelBytes);

            // Three columns by two rows, stored row by row, so cell [1, 1] comes from the fifth
            // byte.
            view.RPC("RpcOnLateConnected", PhotonTargets.All, new byte[] { 2, 1, 5, 2, 6, 2 }, 3, 2, "", LevelGeneration.TileSet.Snow);
            // A second late-connect call does not replace the first; the checks below still see
            // the 3 by 2 snow level.
            view.RPC("RpcOnLateConnected", PhotonTargets.All, new byte[] { 1, 1, 1, 1 }, 2, 2, "", LevelGeneration.TileSet.Grass);
            Assert.Equal(6, LevelGeneration.LoadedLevelBytes[1, 1]);
            Assert.Equal(LevelGeneration.TileSet.Snow, LevelGeneration.Instance.CurrentTileset);
            Assert.NotNull(TileAt(2, 0).GetComponent<GoalTrigger>());
        }

        [Fact]
        public void FinisherScoresAndTheTrapKillIsCreditedInThePacket()
        {
            GameObject[] players = StartGame();
            PlayRound(players);
            PlayerScore ann = players[0].GetComponent<PlayerScore>(), bob = players[1].GetComponent<PlayerScore>();
            // Ann finished: one point, marked as scored last round, and one bonus point; Bob died
            // and scored nothing.
            Assert.Equal((1, true, 1, 0, false), (ann.Score, ann.ScoreLastRound, ann.BonusPoints, bob.Score, bob.ScoreLastRound));
            Assert.Equal(new[] { PlayerScore.TrapAwards.FirstToFinish }, ann.Awards);
            // The kill is recorded on both sides: in Ann's kills against Bob and in Bob's deaths
            // against Ann, each with the hammer.
            Assert.Equal(("Bob", Trap.Hammer, "Ann", Trap.Hammer), (ann.kills.Single().playerName, ann.kills.Single().type, bob.deaths.Single().playerName, bob.deaths.Single().type));
            // The global stats index trap kills by the enum's int value.
            Assert.Equal((1, 1, 1), (ann.survivedCount, ann.awardsCount, Statistics.GameStats.Traps.TrapKills[(int)Trap.Hammer]));
            // The Scores text holds one row per player, split on newlines in player order.
            string[] rows = Shown("Scores").text.Split('\n');
            // The total still reads 0 out of the target of 5, with the round's point shown as +1.
            Assert.StartsWith("Ann 0/5 +1, survived, 0 coins, bonus 0+1", rows[0]);
            Assert.StartsWith("Bob 0/5, killed by Ann", rows[1]);

            RunUntil(GameState.PostGame, 4f);
            RunUntil(GameState.Countdown, 3f);
            // After the replay, PostGame and a new Countdown follow, and the round number has
            // moved to 1.
            Assert.Equal((1, 0), (Instance.RoundNumber, Instance.FailCount));
        }

        [Fact]
        public void KeysHopTheCharacterFromItsStartUpToTheWallAndOntoTheGoal_ItScores()
        {
            Config.Game.Level.LevelName = "Meadow";
            GameObject ann = StartGame(false)[0];
            RunUntil(GameState.CharacterGame, 10f);
            // Backward presses move down a row until z is at most 1.5, with at most three tries;
            // each hop gets 0.4 seconds.
            for (int i = 0; i < 3 && ann.transform.position.z > 1.5f; i++)
            {
                Input.PressKey(Config.User.Keys.BackwardKey);
                Engine.Run(0.4f);
            }
            // Held, the key hops on until the wall at the row's end.
            Input.HoldKey(Config.User.Keys.RightKeyAlt);
            Engine.Run(2.5f);
            Input.ReleaseKey(Config.User.Keys.RightKeyAlt);
            Assert.True(ann.transform.position == new Vector3(7, 0.5f, 1));
            // From column 7, row 1, one forward hop lands on the goal at row 2.
            Input.PressKey(Config.User.Keys.ForwardKey);
            RunUntil(GameState.ReplayGame, 2f);
            Assert.Equal((1, true), (ann.GetComponent<PlayerScore>().Score, ann.GetComponent<PlayerScore>().ScoreLastRound));
        }

        [Fact]
        public void CharacterHoppingIntoCanyonsWaterSinksAndDiesWithNoKiller()
        {
            Config.Game.Level.LevelName = "Canyon";
            GameObject ann = StartGame(false)[0];
            RunUntil(GameState.CharacterGame, 10f);
            // Down to the wall, one row up, then right onto the water at column 3, row 2.
            foreach (KeyCode key in new[] { Config.User.Keys.BackwardKey, Config.User.Keys.BackwardKey, Config.User.Keys.ForwardKey })
            {
                Input.PressKey(key);
                Engine.Run(0.4f);
            }
            // Holding right hops along row 2 into the water, so the wait is on Dead rather than on
            // a set time.
            Input.HoldKey(Config.User.Keys.RightKey);
            RunUntil(() => ann.GetComponent<CharacterMovement>().Dead, 3f);
            Input.ReleaseKey(Config.User.Keys.RightKey);
            // Water belongs to no player, so the kill tracker records no killer.
            Assert.Equal((3f, 2f, null), (ann.transform.position.x, ann.transform.position.z, ann.GetComponent<PlayerKillTracker>().Killer));
            RunUntil(GameState.ReplayGame, 2f);
            // With no killer the row says died rather than killed by.
            Assert.StartsWith("Ann 0/5, died", Shown("Scores").text);
        }

        [Fact]
        public void LobbyPutsANewPlayerOnAStartAndRespawnsItThereAfterAFall()
        {
            SceneManager.LoadScene(TIADPhotonManager.LobbyScene);
            Engine.Run(0.6f);
            Transform ann = NetPlayer.GetLocalPlayerGameObject().transform;
            // Only positions are compared, so the player has to stand exactly on a start.
            Vector3[] starts = Object.FindObjectsOfType<NetworkStartPosition>().Select(s => s.transform.position).ToArray();
            Assert.Contains(ann.position, starts);
            // Holding left moves the player off the lobby until it dies.
            Input.HoldKey(Config.User.Keys.LeftKey);
            RunUntil(() => ann.GetComponent<CharacterMovement>().Dead, 3f);
            Input.ReleaseKey(Config.User.Keys.LeftKey);
            Engine.Run(1.6f);
            Assert.Contains(ann.position, starts);
        }

        [Fact]
        public void RoundEndsOnItsTimeLimit_DisableTimersFreezesAllButTheCountdown_ReplayEndsOnReadyUpOrALeaver_ALevelTrapKillNamesOnlyTheTrap()
        {
            GameObject[] players = StartGame();
            // Wiring.Set writes the private showTimer field so the Time text appears from the
            // round's start.
            Wiring.Set(Object.FindObjectOfType<CharacterGameState>(), "showTimer", true);
            Cheats.SetCheatEnabled(Cheats.Type.DisableTimers, true);
            RunUntil(GameState.CharacterGame, 10f);
            // The killer is the controller's own object, standing for a level trap rather than a
            // player.
            players[1].GetComponent<CharacterMovement>().Kill(Instance.gameObject, Trap.Bomb);
            Engine.Run(70f);
            // Seventy seconds of frozen clock pass and the round is still running, though Ann
            // never finishes.
            Assert.Equal(GameState.CharacterGame, State);
            Cheats.SetCheatEnabled(Cheats.Type.DisableTimers, false);
            Engine.Run(1.5f);
            // After 1.5 seconds with the cheat off the clock shows 59, so it counts again.
            Assert.Equal("59", Shown("Time").text);

            RunUntil(GameState.ReplayGame, 62f);
            var death = players[0].GetComponent<PlayerKillTracker>();
            // A round ended by its time limit marks the player left on the board as died, with no
            // killer and no point.
            Assert.Equal((true, null, false), (death.Died, death.Killer, players[0].GetComponent<PlayerScore>().ScoreLastRound));
            // A kill by a non-player names only the localised trap name.
            Assert.Contains("Bob 0/5, killed by " + LocalisationManager.GetLocalisedString(TrapDefines.GetTrapData(Trap.Bomb).TrapName) + ",", Shown("Scores").text);
            Engine.Run(3.5f);
            // Pressing ready-up during the replay ends it early.
            Press();
            RunUntil(GameState.PostGame, 2f);

            // A timer kept for the last ten seconds counts down then and goes with the round.
            Wiring.Set(Object.FindObjectOfType<CharacterGameState>(), "showTimer", false, "showTimerWhenSecondsRemain", 10f);
            RunUntil(GameState.CharacterGame, 10f);
            RunUntil(() => Shown("Time")?.text == "9", 60f);
            RunUntil(GameState.ReplayGame, 10f);
            Assert.Null(Shown("Time"));
            // Destroying Bob during the replay acts as a player leaving, and the replay ends.
            Object.Destroy(players[1]);
            RunUntil(GameState.PostGame, 2f);
        }

        [Fact]
        public void WinnerIsShownCountedAndTheStatsListedThenTheLobbyReturns()
        {
            // With a target score of 1, Ann's single finish wins the match.
            Config.Game.ScoreLimits.TargetScore = 1;
            GameObject[] players = StartGame();
            PlayRound(players);
            RunUntil(GameState.EndGameState, 10f);
            // At the end the winner is moved to (0, 1, 20).
            Assert.True(players[0].transform.position == new Vector3(0, 1, 20));
            Engine.Run(4f);

            Assert.Contains("Ann", Shown("EndGameText").text);
            Assert.Equal(1, Statistics.GameStats.TotalGames.GamesWon);
            // The stats are written to Stats.xml under the persistent data path.
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Stats.xml")));
            Assert.Equal("1", Shown("Rounds").text);
            Func<Trap, string> name = t => LocalisationManager.GetLocalisedString(TrapDefines.GetTrapData(t).TrapName);
            // With no placements or kills, the favourite is the first trap type.
            Assert.Equal(new[] { "Ann | 1 | 1 | 0 | 1 | 1 | Bob | - | - | " + name(Trap.Hammer), "Bob | 0 | 0 | 0 | 0 | 0 | - | Ann | " + name(Trap.Hammer) + " | " + name(Trap.Coin) },
                Object.FindObjectsOfType<Text>().Where(t => t.name.StartsWith("StatsRow")).Select(t => t.text));
            // The end screen goes back to the lobby by itself within 25 seconds.
            RunUntil(() => Instance is LobbyGameController, 25f);
        }

        [Fact]
        public void EveryoneLosesOrDrawsAtTheRoundLimit_ADrawCountsOneWin()
        {
            Config.Game.ScoreLimits.RoundLimit = 1;
            StartGame();
            // A one-second round limit ends the round before anyone finishes, so everyone loses.
            Wiring.Set(Object.FindObjectOfType<CharacterGameState>(), "roundTimeLimit", 1f);
            RunUntil(GameState.EndGameState, 20f);
            Engine.Run(2.5f);
            Assert.Equal(LocalisationManager.GetLocalisedString("end_game_scores_everyone_loses").ToUpper(), Shown("EndGameText").text);
            // Read after the loss so the draw's effect on games won can be measured.
            int won = Statistics.GameStats.TotalGames.GamesWon;

            GameObject[] players = StartGame();
            RunUntil(GameState.CharacterGame, 10f);
            // Both players reach the goal in the same frame, so the single round ends in a draw.
            players[1].transform.position = players[0].transform.position = Object.FindObjectOfType<GoalTrigger>().transform.position;
            RunUntil(GameState.EndGameState, 10f);
            Engine.Run(2.5f);
            Assert.Equal(LocalisationManager.GetLocalisedString("end_game_scores_everyone_draws").ToUpper(), Shown("EndGameText").text);
            // A draw adds exactly one to games won.
            Assert.Equal(won + 1, Statistics.GameStats.TotalGames.GamesWon);
        }

        [Fact]
        public void SpawnerMakesThePlayerAndTheCountdownPutsPlayersOnStartsFacingTheCentre()
        {
            Config.Game.Level.LevelName = "Meadow";
            SceneManager.LoadScene(TIADPhotonManager.GameScene);
            Engine.Run(0.45f);
            // At 0.45 seconds the spawner has made nothing; 0.1 seconds later it has made exactly
            // the local player.
            Assert.Empty(PlayerHelper.GetPlayers());
            Engine.Run(0.1f);
            Assert.Equal("Ann", PlayerHelper.GetPlayers().Single().name);
            NewPlayer();
            RunUntil(GameState.Countdown, 10f);

            Vector3[] at = PlayerHelper.GetPlayers().Select(p => p.transform.position).ToArray();
            // The level array is indexed [z, x], so each player's position is looked up as row z,
            // column x.
            Assert.All(at, p => Assert.Equal(6, LevelGeneration.LoadedLevelBytes[(int)p.z, (int)p.x]));
            // Two players never share a start; they stand at least 0.75 apart.
            Assert.True(Vector3.Distance(at[0], at[1]) >= 0.75f);
            Assert.All(PlayerHelper.GetPlayers(), p => Assert.Equal(90f, p.transform.rotation.eulerAngles.y, 3));

            // As a client's spawner, which has no player of its own: the master refuses it a second one.
            var spawner = Object.FindObjectOfType<PlayerSpawner>();
            // Clearing the private localPlayer field makes the spawner act like a client's that
            // has no player yet.
            Wiring.Set(spawner, "localPlayer", null);
            spawner.photonView.RPC("RPCRequestSpawnPlayer", PhotonTargets.MasterClient, PhotonNetwork.player);
            Engine.Step();
            // Still two NetPlayers after the request, so the master made no extra player.
            Assert.Equal(2, Object.FindObjectsOfType<NetPlayer>().Length);
        }

        [Fact]
        public void RestartRemovesQueuedTrapsKeepsStartsApartElseRandom_OriginWhenNone_PlayersSortedWithoutDestroyed()
        {
            // A bare GameController plus a TrapRemovalManager is the whole setup RestartGame is
            // run against here.
            PhotonView world = Scenes.MakeController<GameController>().photonView;
            Wiring.Make<TrapRemovalManager>("TrapRemovalManager");
            // Two starts only 0.5 apart and one at x 4; two players cannot both stand on the close
            // pair and keep 0.75 apart.
            Vector3[] starts = { Vector3.zero, new Vector3(0.5f, 0, 0), new Vector3(4, 0, 0) };
            foreach (Vector3 start in starts)
            {
                new GameObject("Start") { transform = { position = start } }.AddComponent<NetworkStartPosition>();
            }
            GameObject[] players = new[] { "Cy", "Ann", "Bob" }.Select(n => new GameObject(n) { tag = Tags.Player }).ToArray();
            Array.ForEach(players, p => p.AddComponent<CharacterMovement>());
            BaseTrap queued = PhotonNetwork.Instantiate("SpeedTrap", Vector3.one, Quaternion.identity, 0).GetComponent<BaseTrap>();
            queued.Owner = world;
            Engine.Step();
            // The trap is queued for removal, and a restart is expected to destroy it.
            queued.HideTrapForRemoval(false);

            // Eight restarts give random placement repeated chances; every time Ann and Bob stay
            // at least 0.75 apart and Cy stands on a start.
            for (int i = 0; i < 8; i++)
            {
                GameScripts.RestartGame(new LevelGeneration.LevelBoundaries());
                Vector3[] at = PlayerHelper.GetPlayers().Select(p => p.transform.position).ToArray();
                Assert.True(Vector3.Distance(at[0], at[1]) >= 0.75f);
                Assert.Contains(at[2], starts);
            }

            Array.ForEach(Object.FindObjectsOfType<NetworkStartPosition>(), s => Object.Destroy(s.gameObject));
            Object.Destroy(players[2]);
            new GameObject("Dan") { tag = Tags.Player }.AddComponent<CharacterMovement>();
            Engine.Step();
            // Unity's == reports a destroyed object as null.
            Assert.True(queued == null);
            GameScripts.RestartGame(new LevelGeneration.LevelBoundaries());
            // Sorted by name, with the destroyed Bob left out.
            Assert.Equal(new[] { "Ann", "Cy", "Dan" }, PlayerHelper.GetPlayers().Select(p => p.name));
            // With no starts left, every player is placed at the origin facing the identity
            // rotation.
            Assert.All(PlayerHelper.GetPlayers(), p => Assert.True(p.transform.position == Vector3.zero && Quaternion.Angle(p.transform.rotation, Quaternion.identity) < 0.01f));
        }

        [Fact]
        public void EditorLoadsALevelAtOnceWithItsTrapsAndIdentifiers()
        {
            Resources.Register("Prefabs/TrapIdentifier", new GameObject("TrapIdentifier"));
            SceneManager.LoadScene(TIADPhotonManager.GameScene);
            // Setting the private isEditor field puts the controller on its editor path.
            Wiring.Set(Instance, "isEditor", true);
            RunUntil(GameState.LevelGeneration, 1f);
            Action<string> load = level => ExecuteEvents.Execute<IEditorLoadLevelEvents>(Instance.gameObject, null, (x, y) => x.LoadLevel(level));
            // Each TrapInstantiator has exactly one child, its identifier; Single fails if that
            // changes.
            Func<bool[]> identifiers = () => Object.FindObjectsOfType<TrapInstantiator>().Select(t => t.transform.Cast<Transform>().Single().gameObject.activeSelf).ToArray();

            load("Canyon");
            Engine.Step();
            load("Meadow");
            // The tiles are built without a step: 54, one for each cell of the 6 by 9 grid, one
            // more than in play.
            Assert.Equal((54, GameState.LevelEditState), (Object.FindObjectsOfType<TileIdentifier>().Length, State));
            Engine.Step();
            Assert.Equal(new[] { Trap.Hammer, Trap.Speed }, Traps().Select(t => t.TrapType));
            Assert.Equal(new[] { true, true }, identifiers());

            Object.Destroy(Traps()[0].gameObject);
            // A destroyed trap is made again within 0.75 seconds.
            Engine.Run(0.75f);
            Assert.Equal(new[] { Trap.Hammer, Trap.Speed }, Traps().Select(t => t.TrapType));

            Instance.EnterState(GameState.Build);
            Engine.Step();
            Assert.Empty(Traps());
            // Entering Build removes the traps and hides their identifiers.
            Assert.Equal(new[] { false, false }, identifiers());

            load("Challenge1");
            Engine.Step();
            Assert.Equal(new[] { Trap.Coin, Trap.Coin }, Traps().Select(t => t.TrapType));
            EditorMetaData.CurrentLevelType = LevelXML.LevelType.Normal;
            // Switching the level type to Normal removes Challenge1's coins within 0.75 seconds.
            Engine.Run(0.75f);
            Assert.Empty(Traps());
        }
    }
}
