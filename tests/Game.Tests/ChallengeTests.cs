/*
 * Tests the challenge menu and the awards page by building their UI hierarchies from plain
 * objects, wiring private fields through Wiring.Set, and driving them with pointer clicks and
 * submit events sent through ExecuteEvents. Progress is written to the user settings and read back
 * from disk, and workshop levels are written as XML files in the custom-level folder, so each test
 * sets its state before it calls BuildMenu. The checks render the UI to strings: one for which
 * page and star group are active, one for each listed button's texts and star colours, and one for
 * the award on show. The later tests follow a challenge start into the game scene and check the
 * awards' seen state across settings reloads.
 */
using System;
using System.IO;
using System.Linq;
using com.lordelix.TIAD.Example;
using com.lordelix.TIAD.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace com.lordelix.TIAD.Tests;

public class ChallengeTests : EngineTest
{
    /// <summary>
    /// The colours wired as completed and uncompleted. Stars maps them to "*" and "-", and any
    /// other colour to "?".
    /// </summary>
    static readonly Color Done = new Color(1f, 0.8f, 0f), Grey = new Color(0.5f, 0.5f, 0.5f);

    // The challenge menu as the menu scene holds it, opened first by the menu manager.
    class MenuScene
    {
        public ChallengeMenu Menu; public OptionSelector Selector; public Transform Buttons, Rows;
        public GameObject List, Page, NormalStars, WorkshopStars; public Button Start, Back;
        public Text Label, Total, Group, Workshop, Name, Author, Coins, Time, Best, Wipe;
        public Image[] Stars; public LevelPreviewButton Preview;
    }

    static T Make<T>(Transform parent, string name = "") where T : Component => Wiring.Make<T>(name, parent);

    /// <summary>
    /// A bare object under parent, optionally created inactive as the scene's templates and closed
    /// pages are.
    /// </summary>
    static GameObject Obj(string name, Transform parent, bool active = true) => Wiring.Make<Transform>(name, parent, active).gameObject;

    static MenuScene BuildMenu()
    {
        var s = new MenuScene();
        var canvas = Root();
        // The screen wipe's text is what the start test reads for the loading message.
        s.Wipe = Scenes.MakeScreenWipe(canvas).GetComponentInChildren<Text>();

        var menu = Obj("ChallengeMenu", canvas, false);
        menu.AddComponent<RectTransform>();
        s.Menu = menu.AddComponent<ChallengeMenu>();
        var list = (s.List = Obj("LevelSelect", menu.transform)).transform;
        s.Selector = Make<OptionSelector>(list);
        Wiring.Set(s.Selector, "text", s.Label = Make<Text>(s.Selector.transform));
        s.NormalStars = Obj("Stars", list);
        s.Total = Make<Text>(s.NormalStars.transform);
        s.Group = Make<Text>(s.NormalStars.transform);
        s.WorkshopStars = Obj("WorkshopStars", list);
        s.Workshop = Make<Text>(s.WorkshopStars.transform);
        s.Buttons = Obj("Buttons", list).transform;
        // The level button template starts inactive, as it is in the scene.
        var b = Obj("LevelButton", s.Buttons, false).transform;
        b.gameObject.AddComponent<Button>();
        GameObject lockPanel;
        // Wiring.Set takes name and value pairs, so each field is followed by the object it gets.
        var template = Wiring.Set(b.gameObject.AddComponent<ChallengeLevelSelectButton>(), "buttonText", Make<Text>(b),
            "levelNumberText", Make<Text>(b), "trophyStar", Make<Image>(b), "coinStar", Make<Image>(b), "timeStar", Make<Image>(b),
            "completedColour", Done, "uncompletedColour", Grey, "infoCanvasGroup", Make<CanvasGroup>(b),
            "lockPanel", lockPanel = Obj("Lock", b, false), "starCountRequiredText", Make<Text>(lockPanel.transform));

        // The details page starts inactive; the list page is shown first.
        var p = (s.Page = Obj("Details", menu.transform, false)).transform;
        s.Start = Make<Button>(p);
        s.Back = Make<Button>(p);
        s.Preview = Wiring.Set(Make<LevelPreviewButton>(p), "previewImage", Make<RawImage>(p));
        s.Rows = Obj("Traps", p).transform;
        var row = Obj("TrapRow", s.Rows, false).transform;
        var rowTemplate = Wiring.Set(row.gameObject.AddComponent<ChallengeTrapInfo>(), "trapIcon", Make<Image>(row), "trapInfo", Make<Text>(row));
        s.Stars = new[] { Make<Image>(p), Make<Image>(p), Make<Image>(p) };
        var details = Wiring.Set(s.Page.AddComponent<ChallengeLevelDetails>(), "levelNameText", s.Name = Make<Text>(p),
            "authorText", s.Author = Make<Text>(p), "coinsObjectiveText", s.Coins = Make<Text>(p), "timeText", s.Time = Make<Text>(p),
            "personalBestText", s.Best = Make<Text>(p), "finishedStar", s.Stars[0], "coinsStar", s.Stars[1], "timeStar", s.Stars[2],
            "startButton", s.Start, "levelPreview", s.Preview, "trapInfoTemplate", rowTemplate,
            "completedStarColour", Done, "uncompletedStarColour", Grey);

        Wiring.Set(s.Menu, "levelSelectMenu", s.List, "levelDetailsMenu", s.Page, "levelDetails", details, "backButton", s.Back,
            "levelButtonTemplate", template, "typeSelector", s.Selector, "totalStarText", s.Total, "currentGroupStarText", s.Group,
            "normalStarGroup", s.NormalStars, "workshopStarGroup", s.WorkshopStars, "totalWorkshopStarCount", s.Workshop);
        // The menu manager opens s.Menu as its starting menu. The 0.5 s run after the canvas is
        // activated lets that opening finish before any test checks it.
        Wiring.Set(Make<MenuManager>(canvas), "startingMenu", s.Menu);
        canvas.gameObject.SetActive(true);
        Engine.Run(0.5f);
        return s;
    }

    static void Click(Component c)
    {
        // Sends the click and then steps once, so the handlers' effects are visible to the next
        // assertion.
        ExecuteEvents.Execute<IPointerClickHandler>(c.gameObject, new PointerEventData(EventSystem.current), (h, d) => h.OnPointerClick((PointerEventData)d));
        Engine.Step();
    }

    // A pad's submit on the group selector: the next option.
    static string NextGroup(MenuScene s)
    {
        // Submits with null event data and then returns the label the selector now shows.
        ExecuteEvents.Execute<ISubmitHandler>(s.Selector.gameObject, null, (h, d) => h.OnSubmit(d));
        Engine.Step();
        return s.Label.text;
    }

    static void Reopen(MenuScene s)
    {
        // Disabling and re-enabling makes the menu run its enable path again, which is how the
        // cheat and jump tests see their changes take effect.
        s.Menu.gameObject.SetActive(false);
        s.Menu.gameObject.SetActive(true);
        Engine.Step();
    }

    static string Stars(params Image[] stars) => string.Concat(stars.Select(i => i.color == Done ? "*" : i.color == Grey ? "-" : "?"));

    // The listed buttons as shown: name, number, the stars needed when locked, then the three stars.
    static string[] Shown(MenuScene s) => s.Buttons.GetComponentsInChildren<ChallengeLevelSelectButton>().Select(b =>
        string.Join(" ", b.GetComponentsInChildren<Text>().Select(t => t.text)) + " " + Stars(b.GetComponentsInChildren<Image>())).ToArray();

    // Which of the two pages is shown, and which star group.
    static string Page(MenuScene s) => (s.List.activeSelf ? "list" : "") + (s.Page.activeSelf ? "details" : "") + (s.NormalStars.activeSelf ? " stars" : "") + (s.WorkshopStars.activeSelf ? " workshop" : "");

    static ChallengeLevelSelectButton Button(MenuScene s, int i) => s.Buttons.GetComponentsInChildren<ChallengeLevelSelectButton>()[i];

    static string[] Rows(MenuScene s) => s.Rows.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();

    // Saved progress (best time 12.5), read back from the user's settings file.
    static void Progress(params (string name, bool done, bool coins, bool time)[] levels)
    {
        foreach (var l in levels)
        {
            // Replaces any saved entry with the same name. The save and reload that follow make
            // the menu read the progress from disk, with every best time set to 12.5.
            Config.User.ChallengeLevels.Levels.RemoveAll(x => x.Name == l.name);
            Config.User.ChallengeLevels.Levels.Add(new Config.LevelCompletionData { Name = l.name, Completed = l.done, CoinsChallenge = l.coins, TimeChallenge = l.time, BestTime = 12.5f });
        }
        ConfigLoader.SaveUserSettings();
        ConfigLoader.LoadUserSettings();
    }

    // A level file in the user's custom-level folder, made from the first shipped challenge.
    static void CustomLevel(string file, string name, string time = "30", string type = "Challenge", string playable = "true")
    {
        // Copies the shipped First Steps level and swaps in the name, type, playable flag and 30 s
        // time limit given.
        string xml = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Levels", "Challenge1.xml")).Replace("First Steps", name)
            .Replace("<Type>Challenge", "<Type>" + type).Replace("<Playable>true", "<Playable>" + playable).Replace(">30<", ">" + time + "<");
        Directory.CreateDirectory(LevelManager.CustomLevelFolder);
        File.WriteAllText(Path.Combine(LevelManager.CustomLevelFolder, file + ".xml"), xml);
    }

    [Fact]
    public void ChallengeMenuListsGroupsStarsAndOpensALevel()
    {
        Progress(("First Steps", true, true, false));
        var s = BuildMenu();

        // First Steps done with its coins is 2 stars. The totals read 2 of 9 overall and 2 of 6
        // for Basics, three stars a level.
        Assert.Equal(("Basics", "2 / 9", "2 / 6"), (s.Label.text, s.Total.text, s.Group.text));
        Assert.Equal("list stars", Page(s));
        Assert.Equal(new[] { "First Steps 1 **-", "Coin Rush 2 ---" }, Shown(s));

        var coinRush = Button(s, 1);
        Click(coinRush);
        Assert.Equal(("details stars", "Coin Rush"), (Page(s), s.Name.text));
        Click(s.Back);
        Assert.Equal("list stars", Page(s));
        // After Back, the selection returns to the button that opened the details.
        Assert.Same(coinRush.gameObject, EventSystem.current.currentSelectedGameObject);

        // No custom levels: no workshop option after the two groups.
        Assert.Equal("Hot Stuff", NextGroup(s));
        Assert.Equal("0 / 3", s.Group.text);
        Assert.Equal(new[] { "Hot Floor 11 4 ---" }, Shown(s));
        Assert.Equal("Basics", NextGroup(s));
    }

    [Fact]
    public void LevelsLockBelowTheirStarRequirementUnlessTheCheatIsOn()
    {
        // A level outside the groups (a workshop one) adds no stars.
        Progress(("First Steps", true, false, false), ("Mine", true, true, true));
        var s = BuildMenu();
        // With only 1 star, Coin Rush shows its requirement of 2, fades its info to 0.15 alpha and
        // ignores clicks. The three stars from Mine do not count.
        Assert.Equal(new[] { "First Steps 1 *--", "Coin Rush 2 2 ---" }, Shown(s));
        Assert.Equal(0.15f, Button(s, 1).GetComponentInChildren<CanvasGroup>().alpha);
        Click(Button(s, 1));
        Assert.Equal("list stars", Page(s));

        // Cheats are process-wide, so the finally block turns this one off even if an assertion
        // fails.
        Cheats.SetCheatEnabled(Cheats.Type.UnlockAllLevels, true);
        try
        {
            Reopen(s);
            // With the cheat on, the requirement text is gone and the click opens the details.
            Assert.Equal("Coin Rush 2 ---", Shown(s)[1]);
            Click(Button(s, 1));
            Assert.Equal("details stars", Page(s));
        }
        finally
        {
            Cheats.SetCheatEnabled(Cheats.Type.UnlockAllLevels, false);
        }
    }

    [Fact]
    public void WorkshopOptionListsOnlyPlayableChallengeLevelsFirstFileOfANameWinning()
    {
        // Files a and b both name Mine. File a wins, so the details show 30 s, not 99. File c is
        // not playable and d is a Normal level, so neither is listed.
        CustomLevel("a", "Mine");
        CustomLevel("b", "Mine", time: "99");
        CustomLevel("c", "Draft", playable: "false");
        CustomLevel("d", "Race", type: "Normal");
        Progress(("Mine", true, false, true));
        var s = BuildMenu();

        NextGroup(s);
        Assert.Equal("Workshop", NextGroup(s));
        // Mine is done with its time challenge: 2 of the 3 workshop stars.
        Assert.Equal(("list workshop", "2 / 3"), (Page(s), s.Workshop.text));
        Assert.Equal(new[] { "Mine 1 *-*" }, Shown(s));
        Click(Button(s, 0));
        Assert.Equal("Finish in time (30.00)", s.Time.text);
    }

    [Fact]
    public void JumpToChallengeLevelOpensItsGroupOnce()
    {
        // The jump opens the level's group, Hot Stuff, and is cleared once it has been used, so
        // reopening goes back to Basics.
        MenuManager.JumpToChallengeLevel = Config.ChallengeLevels.Groups[1].Levels[0];
        var s = BuildMenu();
        Assert.Equal("Hot Stuff", s.Label.text);
        Assert.Equal(new[] { "Hot Floor 11 4 ---" }, Shown(s));
        Assert.Null(MenuManager.JumpToChallengeLevel);

        Reopen(s);
        Assert.Equal("Basics", s.Label.text);
        Assert.Equal(2, Shown(s).Length);
    }

    [Fact]
    public void LevelDetailsShowTheLevelAndStartTheChallengeOnce()
    {
        Progress(("First Steps", true, true, false), ("Coin Rush", true, false, true));
        Config.User.Server.LocalPlay = true;
        // Cleared first so that the wait loop below can tell when the started challenge has set
        // its traps.
        CurrentChallengeData.SetTraps(null);
        CurrentChallengeData.SetTimelimit(0f);
        Scenes.Register();
        var s = BuildMenu();
        Click(Button(s, 1));

        // The time limit is shown with two decimals, and the author line is built from the level's
        // author.
        Assert.Equal(new[] { "Coin Rush", "A level by Ada", "Collect every coin (3)", "Finish in time (25.00)" }, new[] { s.Name, s.Author, s.Coins, s.Time }.Select(t => t.text));
        string preview = UnityEngine.Object.FindObjectOfType<RawImage>().texture.name;
        Assert.Equal("Preview 8x5", preview);
        Assert.Equal(("*-*", "12.50"), (Stars(s.Stars), s.Best.text));
        Assert.Equal(new[] { "Speed x2", "Slow" }, Rows(s));

        // Clicking Start twice must still start only one challenge.
        Click(s.Start);
        Click(s.Start);
        Engine.Run(0.4f);
        // After 0.4 s the menu no longer takes input, has slid to x = -100 and shows the loading
        // wipe.
        Assert.False(s.Menu.GetComponent<CanvasGroup>().interactable);
        Assert.Equal(-100f, ((RectTransform)s.Menu.transform).anchoredPosition.x);
        Assert.Equal("Loading challenge", s.Wipe.text);
        // Until the game scene's level generation state has loaded the level (its coins spawn 0.1 s later).
        for (int i = 0; i < 60 && CurrentChallengeData.Traps == null; i++)
        {
            Engine.Step();
        }
        // Starting the challenge turns local play off and opens a one-player room named
        // Singleplayer.
        Assert.False(Config.User.Server.LocalPlay);
        Assert.Equal(("Singleplayer", (byte)1), (PhotonNetwork.room.Name, PhotonNetwork.room.MaxPlayers));
        Assert.Equal(GameController.GameState.LevelGeneration, GameController.Instance.GetActiveState());
        Assert.True(GameController.Instance.IsChallengeMode);
        // The preview texture name encodes the level grid as columns x rows: GetLength(1) by
        // GetLength(0) of the loaded bytes.
        Assert.Equal(preview, "Preview " + LevelGeneration.LoadedLevelBytes.GetLength(1) + "x" + LevelGeneration.LoadedLevelBytes.GetLength(0));
        // "Speed x2" becomes two Speed entries followed by one Slow.
        Assert.Equal(new[] { TrapDefines.TrapType.Speed, TrapDefines.TrapType.Speed, TrapDefines.TrapType.Slow }, CurrentChallengeData.Traps);
        Assert.Equal(25f, CurrentChallengeData.TimeLimit);
    }

    [Fact]
    public void DetailsWithoutProgressOrAuthor()
    {
        var s = BuildMenu();
        Click(Button(s, 0));
        Assert.Equal("First Steps", s.Name.text);
        Assert.False(s.Author.gameObject.activeSelf);
        // With no saved progress all three stars are grey and the best time shows as "--.--". A
        // level without an author hides the author line.
        Assert.Equal(("---", "--.--"), (Stars(s.Stars), s.Best.text));
        Assert.Equal(new[] { "Speed" }, Rows(s));
    }

    // The awards page: its modal window is inactive until shown.
    static InfoModalWindow BuildAwards()
    {
        var canvas = Root();
        var w = Obj("InfoWindow", canvas, false).transform;
        // The window starts inactive and is shown only when there is an award to show.
        var window = Wiring.Set(w.gameObject.AddComponent<InfoModalWindow>(), "titleText", Make<Text>(w), "detailText", Make<Text>(w),
            "buttonText", Make<Text>(w), "image", Make<Image>(w), "closeButton", Make<Button>(w));
        // The sprites are named so that Shown can report which award is up.
        Wiring.Set(Make<CongratulationsPageDisplays>(canvas), "infoModalWindow", window, "crownImage", new Sprite { name = "Crown" }, "trophyImage", new Sprite { name = "Trophy" });
        canvas.gameObject.SetActive(true);
        Engine.Step();
        return window;
    }

    // The award shown: its image and title.
    static string Shown(InfoModalWindow window) => window.gameObject.activeSelf ? window.GetComponentInChildren<Image>().sprite.name + " " + window.GetComponentInChildren<Text>().text : "none";

    static void Close(InfoModalWindow window) => Click(window.GetComponentInChildren<Button>());

    [Fact]
    public void AwardsShowTheCrownThenTheTrophy()
    {
        // Every level with every star earns both awards. The crown shows first and the trophy
        // after it is closed.
        Progress(("First Steps", true, true, true), ("Coin Rush", true, true, true), ("Hot Floor", true, true, true));
        var window = BuildAwards();
        Assert.Equal("Crown Congratulations!", Shown(window));
        Close(window);
        Assert.Equal("Trophy All stars!", Shown(window));
        Close(window);
        Assert.Equal("none", Shown(window));
    }

    [Fact]
    public void EachAwardShowsOnceAcrossReloadsAndNeedsEveryLevelOrStar()
    {
        Progress(("First Steps", true, true, true), ("Coin Rush", true, false, true), ("Hot Floor", false, false, false));
        // Hot Floor is not finished and Coin Rush lacks its coins, so neither award is due.
        Assert.Equal("none", Shown(BuildAwards()));

        Progress(("Hot Floor", true, true, true));
        var window = BuildAwards();
        Assert.Equal("Crown Congratulations!", Shown(window));
        // Reloading while the crown is up shows that it was already saved as seen, so a fresh page
        // shows nothing.
        ConfigLoader.LoadUserSettings(); // a restart while it shows: saved as seen already
        Assert.Equal("none", Shown(BuildAwards()));
        Close(window);
        Assert.Equal("none", Shown(window));

        // Coin Rush's coins complete every star, so only the trophy is left to show, and it is
        // also shown just once.
        Progress(("Coin Rush", true, true, true));
        Assert.Equal("Trophy All stars!", Shown(BuildAwards()));
        ConfigLoader.LoadUserSettings();
        Assert.Equal("none", Shown(BuildAwards()));
    }
}
