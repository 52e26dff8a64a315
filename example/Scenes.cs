using com.lordelix.TIAD.UI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace com.lordelix.TIAD.Example
{
    /// <summary>
    /// The player prefab and the lobby and game scenes, built the way their files would hold them:
    /// objects, components and serialized fields. Templates are inactive, as in a scene.
    /// </summary>
    public static class Scenes
    {
        public const string PlayerPrefab = "Player";

        public static void Register()
        {
            Resources.Register(PlayerPrefab, MakePlayer());
            Prefabs.RegisterAll();
            Engine.RegisterScene(TIADPhotonManager.LobbyScene, BuildLobby);
            Engine.RegisterScene(TIADPhotonManager.GameScene, BuildGame);
        }

        public static GameObject MakePlayer()
        {
            var player = new GameObject(PlayerPrefab);
            player.tag = Tags.Player;
            player.AddComponent<PhotonView>();
            player.AddComponent<NetPlayer>();
            player.AddComponent<CharacterMovement>();
            player.AddComponent<CharacterCustomise>();
            player.AddComponent<PlayerScore>();
            player.AddComponent<PlayerKillTracker>();
            player.AddComponent<PlayerCoinCollection>();
            player.AddComponent<PlayerFX>();
            // A character's body is narrower than the tile it stands on: a hop meets a tile's
            // trigger only as it comes down near that tile's centre.
            player.AddComponent<BoxCollider>().size = new Vector3(0.5f, 1f, 0.5f);
            player.AddComponent<Rigidbody>().isKinematic = true;
            return player;
        }

        public static void BuildLobby()
        {
            BuildCommon();
            // The lobby's floor, with four start points on it.
            var floor = new GameObject("LobbyFloor") { layer = LayerMask.NameToLayer(Layers.Floor) };
            floor.transform.position = new Vector3(5f, 0f, 5f);
            floor.AddComponent<BoxCollider>().size = new Vector3(6f, 1f, 6f);
            for (int i = 0; i < 4; i++)
            {
                new GameObject("Start " + i) { transform = { position = new Vector3(4f + i, 0.5f, 5f) } }.AddComponent<NetworkStartPosition>();
            }

            GameObject controller = MakeController<LobbyGameController>().gameObject;
            var lobby = controller.AddComponent<LobbyCharacterGameState>();
            Wiring.Set(lobby, "readyButton", MakeReadyButton());
            Wiring.Set(lobby, "playersPanel", Wiring.Make<HidingPanel>("PlayersPanel"));
            Wiring.Set(lobby, "playerInfos", MakePlayerPanel());

            var tutorials = Wiring.Make<TutorialSystem>("Tutorials");
            Wiring.Set(tutorials, "tutorials", new TutorialSystem.TutorialConfig[0]);
            Wiring.Set(tutorials, "panelTemplate", Wiring.Make<TutorialPanel>("TutorialPanel", tutorials.transform, false));
        }

        public static void BuildGame()
        {
            BuildCommon();
            new GameObject("LevelGeneration").AddComponent<LevelGeneration>();
            new GameObject("Pool").AddComponent<NetworkedPoolSystem>();

            GameObject controller = MakeController<GameController>().gameObject;
            var playersPanel = Wiring.Make<HidingPanel>("PlayersPanel");
            PlayerPanel playerInfos = MakePlayerPanel();
            controller.AddComponent<LevelGenGameState>();
            controller.AddComponent<CountdownGameState>();
            var round = controller.AddComponent<CharacterGameState>();
            Wiring.Set(round, "playersPanel", playersPanel);
            Wiring.Set(round, "playerInfos", playerInfos);

            var replay = controller.AddComponent<ReplayGameState>();
            Wiring.Set(replay, "playersPanel", playersPanel);
            Wiring.Set(replay, "playerInfos", playerInfos);
            Wiring.Set(replay, "showReplayButton", Wiring.Make<Button>("ShowReplayButton"));
            Wiring.Set(replay, "continueButton", Wiring.Make<Button>("ContinueButton"));
            Wiring.Set(replay, "scorePanel", MakeScorePanel());

            controller.AddComponent<PostGameState>();
            BuildEndGame(controller.AddComponent<EndGameState>());
            controller.AddComponent<ReplaySystem>();
        }

        /// <summary>
        /// The podium area, its camera and texts, and the stats table; one podium per possible player.
        /// </summary>
        private static void BuildEndGame(EndGameState end)
        {
            var podiumArea = new GameObject("Podiums").transform;
            var positions = new Transform[4];
            var podiums = new GameObject[4];
            for (int i = 0; i < 4; i++)
            {
                podiums[i] = new GameObject("Podium " + (i + 1));
                podiums[i].transform.SetParent(podiumArea);
                podiums[i].transform.position = new Vector3(i * 2f, 0f, 20f);
                podiums[i].AddComponent<BoxCollider>().center = new Vector3(0f, 0.5f, 0f);
                positions[i] = new GameObject("PlayerPosition " + (i + 1)).transform;
                positions[i].SetParent(podiums[i].transform);
                positions[i].localPosition = new Vector3(0f, 1f, 0f);
            }
            Wiring.Set(end, "playerPositions", positions);
            Wiring.Set(end, "podiums", podiums);

            var endCamera = Wiring.Make<Camera>("EndCamera", podiumArea);
            endCamera.gameObject.SetActive(false);
            Wiring.Set(end, "endCamera", endCamera);
            Wiring.Set(end, "endCameraStatsPos", new GameObject("EndCameraStatsPos").transform);
            Wiring.Set(end, "trophyTemplate", Wiring.Make<Transform>("Trophy", podiumArea, false).gameObject);
            Wiring.Set(end, "confettiTemplate", Wiring.Make<ParticleSystem>("Confetti", podiumArea, false));
            Wiring.Set(end, "startSound", Wiring.Make<AudioSource>("StartSound"));
            Wiring.Set(end, "winnerSound", Wiring.Make<AudioSource>("WinnerSound"));
            Wiring.Set(end, "loserSound", Wiring.Make<AudioSource>("LoserSound"));

            var panel = new GameObject("EndGamePanel");
            panel.SetActive(false);
            Wiring.Set(end, "endGamePanel", panel);
            Wiring.Set(end, "endGameText", FadingText("EndGameText", panel.transform));
            Text small = FadingText("SmallEndGameText", panel.transform);
            small.gameObject.SetActive(false);
            Wiring.Set(end, "smallEndGameText", small);

            var stats = Wiring.Make<EndGamePanel>("EndGameStatsPanel", panel.transform);
            Wiring.Set(stats, "roundsText", Wiring.Make<Text>("Rounds", stats.transform));
            Wiring.Set(stats, "rowTemplate", Wiring.Make<Text>("StatsRow", stats.transform, false));
            stats.gameObject.SetActive(false);
            Wiring.Set(end, "endGameStatsPanel", stats);
        }

        /// <summary>
        /// Camera, screen wipe, timer panel, trap removal and the player spawner: in both scenes.
        /// </summary>
        private static void BuildCommon()
        {
            var camera = Wiring.Make<Camera>("Main Camera");
            camera.tag = "MainCamera";

            MakeScreenWipe();

            var timer = Wiring.Make<TimerPanel>("TimerPanel");
            GameObject content = Wiring.Make<Transform>("Content", timer.transform, false).gameObject;
            Wiring.Set(timer, "content", content);
            Wiring.Set(timer, "timeText", Wiring.Make<Text>("Time", content.transform));

            Wiring.Make<TrapRemovalManager>("TrapRemovalManager");

            var spawner = Wiring.Make<PlayerSpawner>("PlayerSpawner");
            spawner.gameObject.AddComponent<PhotonView>();
            Wiring.Set(spawner, "playerPrefab", Resources.Load<GameObject>(PlayerPrefab));
        }

        // The controller's object holds a PhotonView and every state.
        public static T MakeController<T>() where T : GameController
        {
            var controller = new GameObject("GameController");
            controller.AddComponent<PhotonView>();
            return controller.AddComponent<T>();
        }

        public static ScreenWipe MakeScreenWipe(Transform parent = null)
        {
            var wipe = Wiring.Make<ScreenWipe>("ScreenWipe", parent);
            return Wiring.Set(wipe, "cover", wipe.gameObject.AddComponent<CanvasGroup>(), "messageText", Wiring.Make<Text>("WipeMessage", wipe.transform));
        }

        private static ReadyButton MakeReadyButton()
        {
            var button = Wiring.Make<ReadyButton>("ReadyButton");
            Wiring.Set(button, "labelText", Wiring.Make<Text>("Label", button.transform));
            Wiring.Set(button, "countdownText", Wiring.Make<Text>("Countdown", button.transform));
            Wiring.Set(button, "fillImage", Wiring.Make<Image>("Fill", button.transform));
            return button;
        }

        private static PlayerPanel MakePlayerPanel()
        {
            var panel = Wiring.Make<PlayerPanel>("PlayerInfos");
            var entry = Wiring.Make<PlayerInfoPanel>("PlayerInfo", panel.transform, false);
            Wiring.Set(entry, "nameText", entry.gameObject.AddComponent<Text>());
            Wiring.Set(entry, "readyMark", Wiring.Make<Transform>("ReadyMark", entry.transform).gameObject);
            Wiring.Set(entry, "icon", entry.gameObject.AddComponent<Image>());
            Wiring.Set(entry, "iconSprites", new[] { new Sprite() });
            Wiring.Set(panel, "entryTemplate", entry);
            return panel;
        }

        private static ScorePanel MakeScorePanel()
        {
            var panel = Wiring.Make<ScorePanel>("ScorePanel");
            Wiring.Set(panel, "scoreboard", panel.gameObject.AddComponent<CanvasGroup>());
            Wiring.Set(panel, "scoresText", Wiring.Make<Text>("Scores", panel.transform));
            Wiring.Set(panel, "failsText", Wiring.Make<Text>("Fails", panel.transform));
            panel.gameObject.SetActive(false);
            return panel;
        }

        private static Text FadingText(string name, Transform parent)
        {
            var text = Wiring.Make<Text>(name, parent);
            text.gameObject.AddComponent<CanvasGroup>();
            return text;
        }
    }
}
