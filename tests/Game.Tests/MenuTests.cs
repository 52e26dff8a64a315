/*
 * Builds small UI scenes by hand and drives them frame by frame to check menu switching and button
 * highlighting, the fading text dialog, the modal name-entry window, tutorial scheduling and its
 * saved view counts, help-video subtitles, and the waiting-room player card. Each test wires
 * components by field name through Set before waking the inactive Root canvas, so their start-up
 * code sees a complete scene. Time passes only through Engine.Step and Engine.Run. The Tutorials
 * helper clears the cached tutorial history, so each call reads Tutorials.xml from the fresh
 * per-test data folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using com.lordelix.TIAD.Example;
using com.lordelix.TIAD.UI;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static com.lordelix.TIAD.Example.Wiring;
using Tut = com.lordelix.TIAD.UI.TutorialSystem.TutorialEnum;
using State = com.lordelix.TIAD.GameController.GameState;

namespace com.lordelix.TIAD.Tests {
	public class MenuTests : EngineTest {
		/// <summary>
		/// Colours are compared through their string form with alpha appended, so the match is only
		/// as fine as ToString prints; expected and actual both go through the same path.
		/// </summary>
		static void Near(Color expected, Color actual) => Assert.Equal(expected.ToString() + expected.a, actual.ToString() + actual.a);

		/// <summary>
		/// Every menu is 800 by 600, which is why the main menu is expected at x = -800 once the
		/// credits menu has slid it out of the way.
		/// </summary>
		static T Menu<T>(string name, Transform parent) where T : BaseMenu {
			var rect = Make<RectTransform>(name, parent);
			rect.sizeDelta = new Vector2(800, 600);
			return rect.gameObject.AddComponent<T>();
		}

		/// <summary>
		/// The Glow child is made inactive and is child 0 of the button, so the highlight checks
		/// read transform.GetChild(0); the Image and Shadow are what the highlight recolours.
		/// </summary>
		static OpenMenuButton MenuButton(string name, Transform parent, BaseMenu menu) {
			GameObject go = Make<Button>(name, parent).gameObject;
			go.AddComponent<Image>();
			go.AddComponent<Shadow>();
			Set(go.AddComponent<SelectableAnimation>(), "highlight", Make<Transform>("Glow", go.transform, false).gameObject);
			return Set(go.AddComponent<OpenMenuButton>(), "menu", menu);
		}

		[Fact]
		public void MenuButtonsSwitchMenusAndHighlightTheirButton() {
			Transform root = Root();
			var manager = Make<MenuManager>("Menus", root);
			var main = Menu<BaseMenu>("Main", root);
			var credits = Menu<CreditsMenu>("Credits", root);
			var open = MenuButton("CreditsButton", root, credits);
			// The Back button lives inside the credits menu and points at main; flagging it
			// IsBackButton is what lets the pad's Action2 press it later.
			Set(MenuButton("Back", credits.transform, main), "IsBackButton", true);
			var text = Make<Text>("Text", credits.transform);
			var scroll = Make<ScrollRect>("Scroll", credits.transform);
			Set(credits, "text", text, "creditsFile", new TextAsset("Made by us"), "scrollRect", scroll);
			Set(manager, "startingMenu", main);
			// Credits starts inactive, so only the starting menu is up when the root wakes.
			credits.gameObject.SetActive(false);
			var version = Make<Text>("Version", root);
			version.gameObject.AddComponent<MenuVersionNumber>();
			var help = Make<HelpPage>("Help", root);
			help.gameObject.SetActive(false);
			var helpButton = Make<Button>("HelpButton", root);
			Set(helpButton.gameObject.AddComponent<OpenHelpButton>(), "helpPage", help);
			// Making the help button main's default is what the pad take-over below relies on.
			Set(main, "defaultSelectable", helpButton);
			root.gameObject.SetActive(true);
			Engine.Run(0.5f);
			// After the scene has run, the label shows VersionNumber.Current behind a prefix.
			Assert.Equal("Version " + VersionNumber.Current, version.text);
			helpButton.OnPointerClick(null);
			Assert.True(help.gameObject.activeSelf);

			// A pad taking over with nothing selected selects the menu's default.
			var pad = new InputDevice("Xbox Controller");
			InputManager.AttachDevice(pad);
			Assert.Same(helpButton.gameObject, EventSystem.current.currentSelectedGameObject);

			// Playing UnReady first means LastSound can read Confirm only if the credits button's
			// click played it.
			UISoundsManager.Instance.PlaySound(UISoundsManager.SoundType.UnReady);
			open.GetComponent<Button>().OnPointerClick(null);
			Assert.Equal(UISoundsManager.SoundType.Confirm, UISoundsManager.Instance.LastSound);
			Engine.Run(0.5f);
			// This passes if main is either inactive or no longer interactable after the 0.5 s
			// slide.
			Assert.False(main.gameObject.activeSelf || main.GetComponent<CanvasGroup>().interactable);
			Near(-800f, ((RectTransform)main.transform).anchoredPosition.x);
			Assert.True(credits.gameObject.activeSelf && credits.GetComponent<CanvasGroup>().interactable);
			Near(-4f, ((RectTransform)credits.transform).anchoredPosition.x);
			// Credits loaded the TextAsset into its text and scrolled to the top, where the
			// vertical normalized position is 1.
			Assert.True(text.text == "Made by us" && scroll.verticalNormalizedPosition == 1);
			// A highlighted button grows to 1.06 and takes the accent shadow and highlight fill
			// from the palette.
			Near(1.06f, open.transform.localScale.x);
			Near(ColourPaletteStyle.GetColour(ColourPaletteStyle.Style.AccentShadowHighlight), open.GetComponent<Shadow>().effectColor);
			Near(ColourPaletteStyle.GetColour(ColourPaletteStyle.Style.ButtonHighlightColour), open.GetComponent<Image>().color);
			Assert.True(open.transform.GetChild(0).gameObject.activeSelf);

			// Pressed while highlighted: no pulse back down to 1.
			open.GetComponent<Button>().OnPointerClick(null);
			Engine.Run(1f);
			Near(1.06f, open.transform.localScale.x);

			// The back button fires on the pad's Action2.
			Press(pad, InputControlType.Action2);
			Engine.Run(0.5f);
			// Action2 reaches the back button inside credits. It brings main back and takes the
			// highlight off the credits button: scale 1, white fill, glow hidden.
			Assert.True(main.gameObject.activeSelf && !credits.gameObject.activeSelf);
			Near(1f, open.transform.localScale.x);
			Near(Color.white, open.GetComponent<Image>().color);
			Assert.False(open.transform.GetChild(0).gameObject.activeSelf);

			// Back before the main menu has slid out: it stays shown.
			open.GetComponent<Button>().OnPointerClick(null);
			Press(pad, InputControlType.Action2);
			Engine.Run(0.5f);
			// Main must come back interactable, not left half-hidden by the interrupted slide.
			Assert.True(main.gameObject.activeSelf && main.GetComponent<CanvasGroup>().interactable);
		}

		[Fact]
		public void TextDialogTakesInputOnlyOnceFadedIn() {
			Transform root = Root();
			var group = Make<CanvasGroup>("Dialog", root);
			group.alpha = 0;
			group.interactable = group.blocksRaycasts = false;
			var text = Make<Text>("Text", group.transform);
			var close = Make<Button>("Close", group.transform);
			var icon = Make<Image>("Icon", group.transform);
			Sprite[] sprites = { new Sprite(), new Sprite() };
			var dialog = Set(group.gameObject.AddComponent<BasicTextDialog>(), "dialogText", text, "closeButton", close, "iconImage", icon, "typeSprites", sprites);
			root.gameObject.SetActive(true);
			// One frame after waking, the dialog has hidden itself; it stays hidden until Show is
			// called.
			Engine.Step();
			Assert.False(dialog.gameObject.activeSelf);

			// The Error type selects the second entry of typeSprites, which is checked below.
			dialog.SetMessage(BasicTextDialog.Type.Error, "No room");
			dialog.Show();
			Engine.Run(0.25f);
			// The click comes 0.25 s in, before the fade has finished, so it must not close the
			// dialog; by 0.55 s the dialog is fully shown and takes input.
			close.OnPointerClick(null);
			Assert.False(group.interactable);
			Engine.Run(0.3f);
			Assert.True(group.interactable && group.blocksRaycasts && dialog.gameObject.activeSelf);
			Assert.True(group.alpha == 1 && text.text == "No room" && icon.sprite == sprites[1]);

			// Closing drops interactable at once, then fades out within 0.6 s before the dialog
			// deactivates.
			close.OnPointerClick(null);
			Assert.False(group.interactable);
			Engine.Run(0.6f);
			Assert.True(!dialog.gameObject.activeSelf && group.alpha == 0);
		}

		[Fact]
		public void TextEntryWindowEditsAndRestoresTheName() {
			Transform root = Root();
			var menu = Make<CanvasGroup>("Menu", root);
			var caller = new GameObject("NameButton");
			var window = Make<ModalTextEntryWindow>("Window", root);
			var help = Make<Text>("Help", window.transform);
			var box = Make<Text>("Box", window.transform);
			var field = Make<Text>("Field", box.transform);
			var ok = Make<Button>("OK", window.transform);
			var cancel = Make<Button>("Cancel", window.transform);
			Set(window, "helpText", help, "okButton", ok, "cancelButton", cancel, "textInputField", field, "menuCanvasGroup", menu, "textFieldBox", box.gameObject);
			window.gameObject.SetActive(false);
			root.gameObject.SetActive(true);
			Engine.Step();
			string got = null;
			bool? okPressed = null;
			// Feeds typed characters and gives them one frame to be read; \n and \r act as Enter
			// and \b as Backspace.
			Action<string> type = s => { Input.TypeString(s); Engine.Step(); };

			// The help key is looked up and gives the text Hat. The 5 caps the name length, and
			// caller is selected again when the window closes.
			window.Show("local_mp_customise_hat", "New Player", 5, caller, s => got = s);
			Assert.Equal("Hat New Player", help.text + " " + window.CurrentValue);
			Assert.False(menu.interactable);
			// OK starts selected, and the menu behind the window is made non-interactable.
			Assert.Same(ok.gameObject, EventSystem.current.currentSelectedGameObject);
			// Enter right after Show is ignored because the window is still fading in, so nothing
			// is returned yet.
			type("\n");
			Assert.True(window.IsShowing && got == null);
			Engine.Run(0.3f);
			// Typing replaces the starting name. The 5-character cap turns abcdefg into abcde, and
			// the backspace leaves abcd.
			type("abcdefg\b");
			Assert.Equal("abcd", window.CurrentValue);
			// Submitting hands the value to the callback, closes the window, gives the menu back
			// its input and selects caller again.
			type("\r");
			Assert.Equal("abcd", got);
			Assert.True(!window.IsShowing && menu.interactable);
			Assert.Same(caller, EventSystem.current.currentSelectedGameObject);

			window.Show("x", "Bob", 5, caller, s => got = s);
			Engine.Run(0.3f);
			// Deleting all of Bob and submitting the empty field hands back the original name.
			type("\b\b\b\n");
			Assert.Equal("Bob", got);
			window.Show("x", "Bob", 5, caller, s => got = s);
			Engine.Run(0.3f);
			type("x");
			// Cancel also reports the original value and discards the typed x.
			cancel.OnPointerClick(null);
			Assert.Equal("Bob", got);

			// Without a text field, the box is hidden and Cancel, not OK, is selected first. The
			// callback gets false for Cancel and true for OK.
			window.ShowNoTextField("x", caller, b => okPressed = b);
			Assert.False(box.gameObject.activeSelf);
			Assert.Same(cancel.gameObject, EventSystem.current.currentSelectedGameObject);
			Engine.Run(0.3f);
			cancel.OnPointerClick(null);
			Assert.False(okPressed);
			window.ShowNoTextField("x", caller, b => okPressed = b);
			Engine.Run(0.3f);
			ok.OnPointerClick(null);
			Assert.True(okPressed);
		}

		/// <summary>
		/// Title is just the enum name; the challenge, multiplayer and state values are the rules
		/// ShowTutorial is tested against below.
		/// </summary>
		static TutorialSystem.TutorialConfig Entry(Tut type, bool challenge, bool multiplayer, params State[] states) =>
			new TutorialSystem.TutorialConfig { Type = type, Title = type.ToString(), TextString = "Text", ChallengeMode = challenge, Multiplayer = multiplayer, ValidStates = states };

		// A new run of the game: the history is read again from Tutorials.xml.
		static TutorialSystem Tutorials(params TutorialSystem.TutorialConfig[] configs) {
			// Nulling the static history through reflection makes the next TutorialSystem load it
			// again instead of keeping the previous test's counts.
			typeof(TutorialSystem).GetField("tutorialHistory", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			Scenes.MakeController<GameController>();
			Scenes.MakeScreenWipe();
			Transform root = Root();
			var panel = Make<TutorialPanel>("Panel", root);
			Set(panel, "titleText", Make<Text>("Title", panel.transform), "bodyText", Make<Text>("Body", panel.transform), "image", Make<Image>("Image", panel.transform));
			panel.gameObject.SetActive(false);
			// Only the inactive template panel exists at first, so Shown() lists just the panels
			// the system has brought up.
			var system = Set(root.gameObject.AddComponent<TutorialSystem>(), "panelTemplate", panel, "tutorials", configs);
			root.gameObject.SetActive(true);
			// Two 1/60 s frames let the system start before a test calls it.
			Engine.Run(2f / 60);
			return system;
		}

		/// <summary>
		/// Names the tutorial that each TutorialPanel found is showing.
		/// </summary>
		static string[] Shown() => Array.ConvertAll(UnityEngine.Object.FindObjectsOfType<TutorialPanel>(), p => p.ShowingTutorialType.ToString());

		static string HistoryFile => Path.Combine(Application.persistentDataPath, "Tutorials.xml");

		[Fact]
		public void MarkersShowOnePanelAtATimeForEightSeconds() {
			var system = Tutorials(Entry(Tut.Goal, false, true, State.CharacterGame), Entry(Tut.TrapBomb, false, true));
			var goal = new GameObject("Goal").AddComponent<TutorialMarker>();
			goal.Tutorial = Tut.Goal;
			var bomb = new GameObject("Bomb").AddComponent<TutorialMarker>();
			bomb.Tutorial = Tut.TrapBomb;
			GameController.Instance.EnterState(State.CharacterGame);
			// The first marker's panel comes up between 2.8 and 3.1 s after entering the game
			// state, and that marker then turns itself off.
			Engine.Run(2.8f);
			Assert.Empty(Shown());
			Engine.Run(0.3f);
			Assert.Equal(new[] { "Goal" }, Shown());
			Assert.True(!goal.enabled && bomb.enabled);
			// Eight seconds later Goal's panel is gone and the bomb's is up, so one panel is shown
			// at a time.
			Engine.Run(8f);
			Assert.Equal(new[] { "TrapBomb" }, Shown());

			// Destroying the system writes the history file; one frame lets that happen.
			UnityEngine.Object.Destroy(system.gameObject);
			Engine.Step();
			using (var file = File.OpenRead(HistoryFile)) {
				var saved = (TutorialHistory)new XmlSerializer(typeof(TutorialHistory)).Deserialize(file);
				// Goal ran its full 8 s and counts 1. TrapBomb had been up for well under a second
				// when the system was destroyed, so it counts 0, as the under-a-second rule tested
				// next expects.
				Assert.Equal(1, saved.ViewedTutorials[(int)Tut.Goal]);
				Assert.Equal(0, saved.ViewedTutorials[(int)Tut.TrapBomb]);
			}
		}

		[Fact]
		public void TutorialsShowOnlyWhenTheRulesAllow() {
			var system = Tutorials(Entry(Tut.Goal, false, true, State.CharacterGame), Entry(Tut.Coin, true, false), Entry(Tut.TrapBomb, false, true));
			// Goal is tied to CharacterGame, which has not been entered yet; Coin is
			// challenge-only, and this is not a challenge game.
			Assert.False(system.ShowTutorial(Tut.Goal));
			Assert.False(system.ShowTutorial(Tut.Coin));
			GameController.Instance.EnterState(State.CharacterGame);
			// Turning tutorials off in the user settings blocks Goal even in its valid state.
			Config.User.Misc.TutorialsEnabled = false;
			Assert.False(system.ShowTutorial(Tut.Goal));
			Config.User.Misc.TutorialsEnabled = true;

			// Shown under a second: not counted, so it may show again at once; longer: not again within 3 minutes.
			Assert.True(system.ShowTutorial(Tut.Goal));
			Engine.Run(0.5f);
			system.HideTutorialMarker(Tut.Goal);
			Assert.True(system.ShowTutorial(Tut.Goal));
			Engine.Run(1.5f);
			system.HideTutorialMarker(Tut.Goal);
			Assert.False(system.ShowTutorial(Tut.Goal));

			// MoveNext runs the room coroutine's first step, which is enough for the checks that
			// follow to see a challenge game.
			TIADPhotonManager.Instance.CreateRoom(new TIADPhotonManager.CreateGamePacket { GameName = "c", MaxPlayers = 1, ChallengeMode = true }).MoveNext();
			// TrapBomb is not allowed in challenge mode, while Coin, a challenge entry, now is.
			Assert.False(system.ShowTutorial(Tut.TrapBomb));
			Assert.True(system.ShowTutorial(Tut.Coin));
		}

		[Fact]
		public void ViewCountsLoadFromShortOrBrokenFiles() {
			// The stored counts are a short list read by enum index. The test expects Goal's
			// stored count to block it, while the other two can still show.
			File.WriteAllText(HistoryFile, "<TutorialHistory><ViewedTutorials><int>0</int><int>3</int><int>0</int><int>0</int><int>2</int></ViewedTutorials></TutorialHistory>");
			var system = Tutorials(Entry(Tut.Goal, false, true), Entry(Tut.TrapBomb, false, true), Entry(Tut.TrapHammer, false, true));
			Assert.False(system.ShowTutorial(Tut.Goal));
			Assert.True(system.ShowTutorial(Tut.TrapBomb));
			Assert.True(system.ShowTutorial(Tut.TrapHammer));

			// The first system is cleared away before a second is built from the unreadable file.
			Engine.Reset();
			// Unreadable XML leaves a fresh history rather than an error, so Goal shows.
			File.WriteAllText(HistoryFile, "not xml");
			Assert.True(Tutorials(Entry(Tut.Goal, false, true)).ShowTutorial(Tut.Goal));
		}

		[Fact]
		public void HelpVideoShowsSubtitlesAndFinishesOnce() {
			Transform root = Root();
			var video = Make<PlayVideo>("Video", root);
			var image = Make<RawImage>("Image", video.transform);
			var title = Make<Text>("Title", video.transform);
			Set(video, "image", image, "titleText", title, "looping", false);
			video.gameObject.SetActive(false);
			root.gameObject.SetActive(true);
			var clip = new MovieTexture { duration = 3, audioClip = new AudioClip { length = 3 } };
			Resources.Register("Video/Jump", clip);
			int finished = 0;
			// Counts OnFinished calls, which must happen once per full playback.
			video.OnFinished = () => finished++;
			video.SetTitles(new List<HelpPageData.VideoTitle> {
				new HelpPageData.VideoTitle { StartTime = 0.2f, EndTime = 1f, Text = "challenge_group_basics" },
				new HelpPageData.VideoTitle { StartTime = 0.5f, EndTime = 1.5f, Text = "challenge_group_hot" } });

			// Play loads Video/Jump into the RawImage; the 2 is the round length the subtitle
			// times repeat on.
			video.Play("Jump", 2f);
			Assert.Same(clip, image.texture);
			// At 0.1, 0.4, 0.8, 1.7 and 2.3 s (0.3 s into the second round).
			Assert.Equal(new[] { "", "Basics", "Hot Stuff", "", "Basics" }, Array.ConvertAll(new[] { 0.1f, 0.3f, 0.4f, 0.9f, 0.6f }, t => { Engine.Run(t); return title.text; }));
			// By 3.8 s in all, OnFinished has fired exactly once.
			Engine.Run(1.5f);
			Assert.Equal(1, finished);

			video.Play("Jump", 2f);
			Engine.Run(0.4f);
			Assert.Equal("Basics", title.text);
			// Deactivating mid-play stops the movie and its audio and clears the title; it does
			// not count as finishing.
			video.gameObject.SetActive(false);
			Assert.False(clip.isPlaying || video.GetComponent<AudioSource>().isPlaying);
			Assert.True(title.text == "" && finished == 1);

			// A missing video still gives the image a texture, named after the request.
			video.Play("Missing", 1f);
			Assert.Equal("Missing", image.texture.name);
			// Still images come from the Images folder rather than Video.
			video.ShowImage("Still");
			Assert.Same(Resources.Load<Texture>("Images/Still"), image.texture);
		}

		/// <summary>
		/// Builds a networked player whose body and hat values are set through the customise
		/// requests; the card reads its name and colours from it.
		/// </summary>
		static GameObject Player(string name, int body, int hat) {
			var player = new GameObject(name);
			player.AddComponent<PhotonView>();
			var look = player.AddComponent<CharacterCustomise>();
			look.CmdRequestBodyValueChange(body);
			look.CmdRequestHatColourChange(hat);
			return player;
		}

		/// <summary>
		/// Builds a card whose name, portrait and background are wired by field name.
		/// </summary>
		static WaitingForGamePlayerInfo Card(Transform root) {
			var card = Make<WaitingForGamePlayerInfo>("Card", root);
			return Set(card, "playerNameText", Make<Text>("Name", card.transform), "playerPortrait", Make<RawImage>("Portrait", card.transform), "backgroundImage", Make<Image>("Background", card.transform));
		}

		[Fact]
		public void WaitingCardShowsThePlayerAndBorrowsAPortrait() {
			Transform root = Root();
			var pool = Make<CharacterPortraitManager>("Portraits", root);
			var portrait = Make<CharacterPortrait>("Portrait", pool.transform);
			// The pool holds a single portrait, so the two cards compete for it.
			WaitingForGamePlayerInfo card = Card(root), other = Card(root);
			root.gameObject.SetActive(true);
			GameObject ann = Player("Ann", 2, 3), bob = Player("Bob", 4, 5);
			// A card counts as pictured when its RawImage, looked up even if inactive, is active.
			Func<WaitingForGamePlayerInfo, bool> pictured = c => c.GetComponentInChildren<RawImage>(true).gameObject.activeSelf;

			card.SetDetails(ann);
			var name = card.GetComponentInChildren<Text>();
			Assert.Equal("Ann", name.text);
			// The name takes the accessory colour of body value 2, and the background takes that
			// of hat value 3.
			Assert.Equal(CustomisationOptions.Values.GetAccessoryColour(2), name.color);
			Assert.Equal(CustomisationOptions.Values.GetAccessoryColour(3), card.GetComponentInChildren<Image>().color);
			Assert.True(pictured(card) && portrait.IsRendering && portrait.BodyColor == 2);
			// The single portrait is already taken by the first card, so the second card shows no
			// picture.
			other.SetDetails(bob);
			Assert.False(pictured(other));
			// Setting the first card again keeps its portrait and re-renders it with the second
			// player's body value 4.
			card.SetDetails(bob);
			Assert.True(pictured(card) && portrait.BodyColor == 4);

			// Destroying the card returns its portrait to the pool, which stops it rendering. The
			// other card then gets a picture on its next SetDetails.
			UnityEngine.Object.Destroy(card.gameObject);
			Engine.Step();
			Assert.False(portrait.IsRendering);
			other.SetDetails(bob);
			Assert.True(pictured(other));
		}
	}
}
