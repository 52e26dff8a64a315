/*
 * Tests local multiplayer in the lobby: joining with pads or the keyboard through the profile
 * panel, each player's customise menu, and a full match that returns to the lobby. The constructor
 * starts a local room the way the menu does and registers a lobby scene that also builds the join
 * and customise UI, so every test begins in a loaded lobby with no players. Tests press pad
 * controls and keys and step the engine, then read private fields by reflection to check the
 * panels, the player-to-device map and each character's customisation. The round limit is shared
 * config, so it is saved on construction and restored in Dispose.
 */
using System.Linq;
using System.Reflection;
using com.lordelix.TIAD.Example;
using com.lordelix.TIAD.UI;
using InControl;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static InControl.InputControlType;

namespace com.lordelix.TIAD.Tests
{
    public class LocalMultiplayerTests : EngineTest, System.IDisposable
    {
        private GameObject pressToJoin;
        /// <summary>
        /// Saved so that Dispose can put back the round limit the match test lowers.
        /// </summary>
        private readonly int roundLimit = Config.Game.ScoreLimits.RoundLimit;

        // A local game as the menu starts one: local play on, a room for it, then the lobby.
        public LocalMultiplayerTests()
        {
            Scenes.Register();
            // When the room loads the lobby, the scene is built together with the local join and
            // customise objects below.
            Engine.RegisterScene(TIADPhotonManager.LobbyScene, () => { Scenes.BuildLobby(); AddLocalMultiplayer(); });
            Config.User.Server.LocalPlay = true;
            var create = TIADPhotonManager.Instance.CreateRoom(new TIADPhotonManager.CreateGamePacket { GameName = "Local", MaxPlayers = 4, LocalPlayGame = true });
            // CreateRoom returns an enumerator; it is drained here at once, and then 0.6 s is run
            // so the lobby is up.
            while (create.MoveNext()) { }
            Engine.Run(0.6f);
        }

        public void Dispose() => Config.Game.ScoreLimits.RoundLimit = roundLimit;

        // What the lobby scene holds for local play; the customise menu sits beside the info panels.
        private void AddLocalMultiplayer()
        {
            // The joiner and the join UI hold references to each other. The select panel and the
            // customise menu start inactive.
            var joiner = Wiring.Make<PlayerJoiner>("PlayerJoiner");
            var joinUI = Wiring.Make<PlayerJoinUI>("PlayerJoinUI");
            pressToJoin = Wiring.Make<Transform>("PressToJoin", joinUI.transform).gameObject;
            Wiring.Set(joiner, "playerJoinUI", joinUI);
            Wiring.Set(joiner, "playerPrefab", Resources.Load<GameObject>(Scenes.PlayerPrefab));
            Wiring.Set(joinUI, "playerJoiner", joiner);
            Wiring.Set(joinUI, "pressToJoin", pressToJoin);

            var select = Wiring.Make<PlayerSelectPanelUI>("PlayerSelect", joinUI.transform, false);
            Wiring.Set(select, "container", Wiring.Make<RectTransform>("Container", select.transform));
            Wiring.Set(select, "nameFields", Names(select.transform));
            Wiring.Set(joinUI, "playerPanelUI", select);

            // The customise menu sits under the lobby's PlayerPanel, beside the info panels; the
            // last test checks its sibling order.
            var menu = Wiring.Make<LocalMultiplayerCustomiseUI>("Customise", Object.FindObjectOfType<PlayerPanel>().transform, false);
            Wiring.Set(menu, "container", Wiring.Make<RectTransform>("Container", menu.transform));
            Wiring.Set(menu, "listContainer", Wiring.Make<RectTransform>("List", menu.transform));
            Wiring.Set(menu, "nameFields", Names(menu.transform));
            Wiring.Set(menu, "playerJoiner", joiner);
            Wiring.Set(menu, "arrows", new[] { Wiring.Make<Transform>("Left", menu.transform).gameObject, Wiring.Make<Transform>("Right", menu.transform).gameObject });
            Wiring.Set(menu, "colourBar", Wiring.Make<Image>("ColourBar", menu.transform));
            var prompt = Wiring.Make<UIButtonPrompt>("Prompt", menu.transform);
            Wiring.Set(prompt, "targetAction", GameInput.ButtonAction.ShowCharacterCustomise);
            Wiring.Set(prompt, "buttonImage", prompt.gameObject.AddComponent<Image>());
            Wiring.Set(prompt, "keyText", Wiring.Make<Text>("Key", prompt.transform));
            Wiring.Set(menu, "prompt", prompt);
            Wiring.Set(joinUI, "customiseUI", menu);
        }

        /// <summary>
        /// Three name fields show the entries before, at and after the selection; index 1 is the
        /// selected one.
        /// </summary>
        private static Text[] Names(Transform parent) =>
            Enumerable.Range(0, 3).Select(i => Wiring.Make<Text>("Name" + i, parent)).ToArray();

        /// <summary>
        /// Reads a private instance field by reflection. It throws if the field does not exist on
        /// the runtime type.
        /// </summary>
        private static T Get<T>(object o, string field) =>
            (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

        private static string[] Shown(Component ui) => Get<Text[]>(ui, "nameFields").Select(t => t.text).ToArray();

        private static InputDevice Pad(string name)
        {
            var pad = new InputDevice(name);
            InputManager.AttachDevice(pad);
            // Steps once so the input system sees the attached device before it is used.
            Engine.Step();
            return pad;
        }

        private static void Key(KeyCode key)
        {
            Input.PressKey(key);
            Engine.Step();
        }

        private static PlayerSelectPanelUI Panel() => Object.FindObjectOfType<PlayerSelectPanelUI>();

        /// <summary>
        /// Action1 opens the profile panel, each DPadDown moves one profile on, and Action1
        /// confirms. The player mapped to the pad is returned, and First throws if the join failed.
        /// </summary>
        private static GameObject Join(InputDevice pad, int downs = 0)
        {
            Press(pad, Action1);
            Press(pad, DPadDown, downs);
            Press(pad, Action1);
            return LocalPlayerInputs.GetPlayerMap().First(e => e.Value.InputActions.Device == pad).Key;
        }

        [Fact]
        public void PadJoinsWithTheChosenProfile()
        {
            var pad = Pad("Pad");
            Press(pad, Action1);
            Assert.Equal(new[] { "", "Player 1", "Player 2" }, Shown(Panel()));

            Press(pad, DPadDown);
            Press(pad, Action1);

            // Confirming closes the panel and spawns one player with profile index 1, named Player
            // 2 and mapped to this pad.
            Assert.Null(Panel());
            GameObject player = PlayerHelper.GetPlayers().Single();
            Assert.Equal("Player 2", player.name);
            Assert.Equal(1, player.GetComponent<CharacterCustomise>().LocalPlayerProfileIndex);
            Assert.Same(pad, LocalPlayerInputs.GetPlayerMap()[player].InputActions.Device);
            Assert.NotNull(Object.FindObjectOfType<LocalMultiplayerCustomiseUI>());
        }

        [Fact]
        public void ProfilePanelSkipsProfilesInUseAndMovesWithPadAndKeys()
        {
            Join(Pad("A"), 1);
            var pad = Pad("B");
            Press(pad, Action1);
            var panel = Panel();
            Assert.Equal(new[] { "", "Player 1", "Player 2" }, Shown(panel));
            // Player 2 is taken by pad A, so it shows grey in B's panel.
            Assert.Equal(Color.grey, Get<Text[]>(panel, "nameFields")[2].color);

            Press(pad, DPadDown);
            // Moving down skips the taken Player 2 and lands on Player 3.
            Assert.Equal(new[] { "Player 2", "Player 3", "Player 4" }, Shown(panel));
            Assert.Equal(Color.grey, Get<Text[]>(panel, "nameFields")[0].color);
            Press(pad, DPadUp);
            Assert.Equal(new[] { "", "Player 1", "Player 2" }, Shown(panel));

            // R opens a second panel for the keyboard. On it S and W also skip the taken Player 2,
            // and Return joins as Player 1.
            Key(KeyCode.R);
            var keys = Object.FindObjectsOfType<PlayerSelectPanelUI>().Single(p => p != panel);
            Assert.Equal("Player 1", Shown(keys)[1]);
            Key(KeyCode.S);
            Assert.Equal("Player 3", Shown(keys)[1]);
            Key(KeyCode.W);
            Assert.Equal("Player 1", Shown(keys)[1]);
            Key(KeyCode.Return);
            Assert.Equal(new[] { "Player 1", "Player 2" }, PlayerHelper.GetPlayers().Select(p => p.name));
        }

        [Fact]
        public void ActionTwoAndCancelKeysBackOut()
        {
            var pad = Pad("Pad");
            Press(pad, Action1);
            // Action2 closes the panel, and so does Escape on the keyboard's panel. Nobody has
            // joined, and the pad can open a panel again.
            Press(pad, Action2);
            Engine.Run(0.3f);
            Assert.Null(Panel());
            Key(KeyCode.R);
            Assert.NotNull(Panel());
            Key(KeyCode.Escape);
            Engine.Run(0.3f);
            Assert.Null(Panel());
            Assert.Empty(PlayerHelper.GetPlayers());
            Press(pad, Action1);
            Assert.NotNull(Panel());
        }

        [Fact]
        public void AttachingOrDetachingADeviceClosesTheOpenPanel()
        {
            var pad = Pad("A");
            Press(pad, Action1);
            // Attaching pad B closes A's open panel. Detaching B closes the reopened one, and
            // neither time does anyone join.
            var other = Pad("B");
            Assert.Null(Panel());
            Press(pad, Action1);
            Assert.NotNull(Panel());
            InputManager.DetachDevice(other);
            Engine.Step();
            Assert.Null(Panel());
            Assert.Empty(PlayerHelper.GetPlayers());
        }

        [Fact]
        public void JoinPromptHidesOnceFourPlayersAreIn()
        {
            var pads = Enumerable.Range(0, 5).Select(i => Pad("Pad " + i)).ToArray();
            for (int i = 0; i < 3; i++)
            {
                Join(pads[i]);
            }
            // Three joined players keep the prompt showing. The fourth hides it, and a fifth pad
            // can no longer open a panel.
            Assert.True(pressToJoin.activeSelf);
            Join(pads[3]);
            Assert.False(pressToJoin.activeSelf);
            Press(pads[4], Action1);
            Assert.Null(Panel());
        }

        private static LocalMultiplayerCustomiseUI Menu(GameObject player) =>
            Object.FindObjectsOfType<LocalMultiplayerCustomiseUI>().Single(m => Get<CharacterCustomise>(m, "customise").gameObject == player);

        [Fact]
        public void PlayerCustomisesThenLeaves()
        {
            var pad = Pad("Pad");
            var player = Join(pad);
            var look = player.GetComponent<CharacterCustomise>();
            var menu = Menu(player);
            var container = Get<RectTransform>(menu, "container");
            // Action4 toggles the menu. Open, its container slides to y = 96 over 0.5 s, and
            // DPadRight changes the hat.
            Press(pad, Action4);
            Engine.Run(0.5f);
            Assert.Equal(96f, container.anchoredPosition.y);
            Assert.Equal(new[] { "", "Hat", "Hat colour" }, Shown(menu));
            Press(pad, DPadRight);
            Assert.Equal(1, look.HatType);
            Press(pad, Action4);
            Engine.Run(0.5f);
            // Closed, the container is back at y = -4 and DPadRight no longer changes the hat.
            Assert.Equal(-4f, container.anchoredPosition.y);
            Press(pad, DPadRight);
            Assert.Equal(1, look.HatType);

            Press(pad, Action4);
            // Seven downs from the top reach the last row, Remove player. Confirming it removes
            // the player, its mapping and its menu, and frees the pad to join again.
            Press(pad, DPadDown, 7);
            Press(pad, Action1);
            Assert.Empty(PlayerHelper.GetPlayers());
            Assert.Empty(LocalPlayerInputs.GetPlayerMap());
            Assert.Null(Object.FindObjectOfType<LocalMultiplayerCustomiseUI>());
            Press(pad, Action1);
            Assert.NotNull(Panel());
        }

        [Fact]
        public void KeyboardPlayerOpensItsMenuWithItsKeyAndUsesItWithKeys()
        {
            Key(KeyCode.R);
            Key(KeyCode.Return);
            var player = PlayerHelper.GetPlayers().Single();
            var menu = Menu(player);
            // The keyboard player's menu opens with C, and its prompt shows "C". D moves right and
            // S moves down; seven S presses reach Remove player, and R confirms it.
            Key(KeyCode.C);
            Engine.Run(0.5f);
            Assert.Equal((96f, "C"), (Get<RectTransform>(menu, "container").anchoredPosition.y, Get<UIButtonPrompt>(menu, "prompt").GetComponentInChildren<Text>().text));
            Key(KeyCode.D);
            Assert.Equal(1, player.GetComponent<CharacterCustomise>().HatType);
            for (int i = 0; i < 7; i++)
            {
                Key(KeyCode.S);
            }
            Key(KeyCode.R);
            Assert.Empty(LocalPlayerInputs.GetPlayerMap());
        }

        [Fact]
        public void KeyboardAndPadPlayersGoIntoTheMatchAndBackToTheLobbyAsTheyJoinedAndEachPlaysAndReadiesWithItsOwnDevice()
        {
            // Two rounds make the second round the last one of the match.
            Config.Game.ScoreLimits.RoundLimit = 2;
            var pad = Pad("Pad");
            // The pad player joins as Player 2 and changes its body colour to 3. The keyboard then
            // joins as Player 1, and each readies with its own device.
            GameObject padPlayer = Join(pad, 1);
            padPlayer.GetComponent<CharacterCustomise>().CmdRequestBodyValueChange(3);
            Key(KeyCode.R);
            Key(KeyCode.Return);
            Press(pad, Action1);
            Key(KeyCode.R);
            for (int i = 0; i < 600 && !(GameController.Instance.GetActiveState() == GameController.GameState.Countdown); i++) Engine.Step();
            GameObject[] players = PlayerHelper.GetPlayers();
            System.Func<GameObject[], object> joined = all => all.Select(p =>
                (p.name, p.GetComponent<CharacterCustomise>().BodyColor, LocalPlayerInputs.GetPlayerMap()[p].InputActions.Device)).ToArray();
            // Players are listed Player 1 then Player 2. The keyboard player has no pad device.
            Assert.Equal(new[] { ("Player 1", 0, null), ("Player 2", 3, pad) }, joined(players));

            Wiring.Set(Object.FindObjectOfType<CharacterGameState>(), "roundTimeLimit", 2f);
            // With a 2 s round limit, 3.5 s lets the round get under way before the pad moves.
            Engine.Run(3.5f);
            Vector3[] from = players.Select(p => p.transform.position).ToArray();
            pad.Press(DPadRight);
            Engine.Run(0.5f);
            pad.Release(DPadRight);
            // Only the pad's player moves, 2 units over the 0.5 s of DPadRight, while the keyboard
            // player stays where it was.
            Assert.Equal((from[0].x, from[1].x + 2), (players[0].transform.position.x, players[1].transform.position.x));
            // The second round is the last: it ends the match.
            foreach (var (ready, next) in new (System.Action, GameController.GameState)[] { (() => Press(pad, Action1), GameController.GameState.PostGame), (() => Key(KeyCode.R), GameController.GameState.EndGameState) })
            {
                for (int i = 0; i < 600 && GameController.Instance.GetActiveState() != GameController.GameState.ReplayGame; i++) Engine.Step();
                Engine.Run(3.5f);
                ready();
                Engine.Run(1.5f);
                Assert.Equal(next, GameController.Instance.GetActiveState());
            }

            // Back in the lobby: both players, with their menus and the ready button.
            for (int i = 0; i < 3000 && !(GameController.Instance is LobbyGameController); i++) Engine.Step();
            Engine.Run(1f);
            players = PlayerHelper.GetPlayers();
            // Back in the lobby the same players return, with the same names, body colours and
            // devices, and each gets its own menu back.
            Assert.Equal(new[] { ("Player 1", 0, null), ("Player 2", 3, pad) }, joined(players));
            Assert.All(players, p => Assert.NotNull(Menu(p)));
            Assert.True(Object.FindObjectOfType<ReadyButton>().gameObject.activeSelf);
            Press(pad, Action1);
            Key(KeyCode.R);
            for (int i = 0; i < 600 && !(GameController.Instance.GetActiveState() == GameController.GameState.Countdown); i++) Engine.Step();
            Assert.Equal(GameController.GameState.Countdown, GameController.Instance.GetActiveState());
        }

        [Fact]
        public void OpenMenuBlocksReadyAndCharacterInput()
        {
            var pad = Pad("Pad");
            var player = Join(pad);
            // Action1 outside the menu readies the player and shows the ready mark.
            Press(pad, Action1);
            Engine.Run(0.4f);
            var mark = Get<GameObject>(PlayerInfoPanel.GetPlayerPanelForPlayer(player), "readyMark");
            Assert.True(mark.activeSelf);

            // Opening the menu clears the ready mark and turns off movement input, and Action1
            // inside the menu does not ready the player.
            Press(pad, Action4);
            Engine.Run(0.4f);
            Assert.False(mark.activeSelf);
            Assert.False(player.GetComponent<CharacterMovement>().InputEnabled);
            Press(pad, Action1);
            Engine.Run(0.4f);
            Assert.False(mark.activeSelf);

            // Closing the menu turns movement input back on and restores the ready mark.
            Press(pad, Action4);
            Engine.Run(0.4f);
            Assert.True(player.GetComponent<CharacterMovement>().InputEnabled);
            Assert.True(mark.activeSelf);
        }

        [Fact]
        public void MenuRowsClampAndShowTheLabelsAroundTheSelection()
        {
            var pad = Pad("Pad");
            var menu = Menu(Join(pad));
            var bar = Get<Image>(menu, "colourBar").gameObject;
            var arrow = Get<GameObject[]>(menu, "arrows")[1];
            Press(pad, Action4);
            // Rows run 0 Hat, 1 Hat colour, 2 Hat detail colour, 3 skin, 4 Top colour, 5 Leg
            // colour, 6 Random, 7 Remove player. Up from row 0 stays at row 0.
            Press(pad, DPadUp);
            Assert.Equal(new[] { "", "Hat", "Hat colour" }, Shown(menu));
            // The colour bar shows only on colour rows. The arrows show on rows that change a
            // value and are hidden from Random on.
            Assert.False(bar.activeSelf);
            Assert.True(arrow.activeSelf);
            // The left stick steps through rows as the d-pad does.
            Press(pad, LeftStickDown);
            Assert.Equal(new[] { "Hat", "Hat colour", "Hat detail colour" }, Shown(menu));
            Assert.True(bar.activeSelf);
            Press(pad, DPadDown, 4);
            Assert.Equal(new[] { "Top colour", "Leg colour", "Random" }, Shown(menu));
            Press(pad, DPadDown);
            Assert.False(bar.activeSelf);
            Assert.False(arrow.activeSelf);
            Press(pad, DPadDown, 2);
            // Two downs from Random stop at Remove player, leaving the last field empty.
            Assert.Equal(new[] { "Random", "Remove player", "" }, Shown(menu));
        }

        [Fact]
        public void LeftAndRightWrapAndTheColourBarShowsTheColour()
        {
            var pad = Pad("Pad");
            var player = Join(pad);
            var look = player.GetComponent<CharacterCustomise>();
            var bar = Get<Image>(Menu(player), "colourBar");
            var colours = CustomisationOptions.Values;
            Press(pad, Action4);
            Press(pad, DPadLeft);
            // Left from hat 0 wraps to the last hat, counting achievement hats; right from there
            // wraps back to 0.
            Assert.Equal(HatDefines.GetDefines().GetHatCountWithAchievementHats() - 1, look.HatType);
            Press(pad, LeftStickRight);
            Assert.Equal(0, look.HatType);

            // Three downs reach the skin row. Left from skin 0 wraps to the last skin colour, and
            // the bar shows that colour.
            Press(pad, DPadDown, 3);
            Press(pad, DPadLeft);
            Assert.Equal(colours.GetSkinColourCount() - 1, look.SkinColor);
            Assert.Equal(colours.GetSkinColour(look.SkinColor), bar.color);
            // The next row sets BodyColor from the accessory colours.
            Press(pad, DPadDown);
            Press(pad, DPadRight);
            Assert.Equal(1, look.BodyColor);
            Assert.Equal(colours.GetAccessoryColour(1), bar.color);
        }

        [Fact]
        public void RandomGivesEveryPartANewValueAndOnlyNormalHats()
        {
            var pad = Pad("Pad");
            var look = Join(pad).GetComponent<CharacterCustomise>();
            Press(pad, Action4);
            // Six downs reach Random. It is pressed 12 times to see whether each part changes.
            Press(pad, DPadDown, 6);
            var seen = new System.Collections.Generic.List<int[]>();
            for (int i = 0; i < 12; i++)
            {
                Press(pad, Action1);
                seen.Add(new[] { look.HatType, look.HatColor, look.HatDetailColor, look.SkinColor, look.BodyColor, look.LegColor });
            }
            for (int part = 0; part < 6; part++)
            {
                // Each of the six parts must take more than one value over the 12 rolls.
                Assert.True(seen.Select(v => v[part]).Distinct().Count() > 1);
            }
            // Random picks only hats below GetHatCount, so achievement hats are left out.
            Assert.All(seen, v => Assert.True(v[0] < HatDefines.GetDefines().GetHatCount()));
        }

        [Fact]
        public void MenuStaysRightAfterItsPlayersInfoPanel()
        {
            var first = Join(Pad("A"));
            var second = Join(Pad("B"));
            Engine.Run(0.5f);
            foreach (var player in new[] { first, second })
            {
                int panel = PlayerInfoPanel.GetPlayerPanelForPlayer(player).transform.GetSiblingIndex();
                // Each player's menu must sit directly after that player's info panel in the
                // sibling order.
                Assert.Equal(panel + 1, Menu(player).transform.GetSiblingIndex());
            }
        }
    }
}
