/*
 * Drives the meta features end to end: each test boots the game through GameBoot, advances the
 * engine with EngineHost, and acts only through the menu's real buttons or the game's public
 * classes. It then checks the texts, files and statics those actions change. Named and Click find
 * menu controls by object name, inactive ones included, so a button can be pressed while its panel
 * is hidden. OpenOptions starts from Managers.game and so must follow a boot. Several tests boot a
 * second time over the folder GameBoot.Play returned, which is how persistence across starts is
 * checked. Static hooks such as the user-data platform and the achievement event are undone in
 * finally blocks even when an assertion fails.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Jobs 14-20: language, input prompts, options, blazon, sign-in, platform files, stats and
/// achievements, run from the start through the menu's buttons and the game's own classes.
/// </summary>
public class MetaTests
{
    static T Named<T>(string name) where T : Component
    {
        // Searches all of the menu's children, inactive ones too, and returns the first whose
        // object name matches exactly. First throws when no control has that name, so a renamed
        // control fails the test at the lookup rather than at a later assertion.
        return Menu.instance.GetComponentsInChildren<T>(true).First(c => c.name == name);
    }

    static void Click(string button)
    {
        Named<Button>(button).onClick.Invoke();
        // One engine step after the click lets components act on it in their next update before
        // the caller asserts.
        EngineHost.Step();
    }

    static void OpenOptions()
    {
        // The options button sits in the pause menu, so the menu is shown first and given half a
        // second of engine time before the click, and the options panel another half second after
        // it.
        Managers.game.ShowMenu();
        EngineHost.Run(0.5f);
        Click("Options Button");
        EngineHost.Run(0.5f);
    }

    [Fact]
    public void LanguageButtonsSwitchEveryTextAndTheChoiceIsKeptForTheNextStart()
    {
        // Play boots a game and returns the folder its files go to; the second boot below reuses
        // that folder.
        string dir = GameBoot.Play();
        Assert.Equal("English", Language.current.languageName);

        OpenOptions();
        Text name = Named<Text>("Language Name");
        Assert.Equal("English", name.text);
        // Next Language steps from English to French, and the change reaches labels elsewhere in
        // the options panel, not just the name field.
        Click("Next Language");
        Assert.Equal("Français", name.text);
        Assert.Equal("Son", Named<Text>("Sound Label").text);
        // The French game-over line differs for king and queen, so the expected text depends on
        // the ruler model the new game gave the player.
        bool king = Managers.kingdom.player.model == Player.Model.King;
        Assert.Equal(king ? "Le roi est tombé." : "La reine est tombée.", Language.Get("gameOver"));
        // The choice is written at once to the preferences file in the returned folder, under the
        // name French rather than the display name.
        Assert.Contains("French", File.ReadAllText(Path.Combine(dir, "preferences")));

        // Booting again over the same folder shows the language is read back at start.
        GameBoot.Play(dir);
        Assert.Equal("Français", Language.current.languageName);
        OpenOptions();
        // Previous Language steps back from French to English, so the two are neighbours in both
        // directions.
        Click("Previous Language");
        Assert.Equal("English", Named<Text>("Language Name").text);
    }

    [Fact]
    public void HintsFollowTouchWhereSupportedThenTheKeyboardWhenTheArrowKeysAreUsed()
    {
        GameBoot.Start();
        // A single held touch switches the touch controls on once they exist. The touches are
        // cleared as soon as that happens, and the game is then left to reach the intro or play.
        EngineHost.SetTouches(new Touch { fingerId = 0, position = new Vector2(960, 540), phase = TouchPhase.Stationary });
        Assert.True(GameBoot.RunUntil(() => Managers.touchControls != null && Managers.touchControls.touchEnabled));
        EngineHost.SetTouches();
        Assert.True(GameBoot.RunUntil(() => Managers.game.state == Game.State.Intro || Managers.game.state == Game.State.Playing));
        Assert.Equal(ControlScheme.Touch, Language.controlScheme);
        // With touch active the skip hint uses its touch wording, and every tutorial hint must
        // still resolve to non-empty text under this scheme.
        Assert.Equal("Triple tap to skip", Language.Get("hintSkipIntro"));
        Assert.All(new[] { "hintLightCampfire", "hintBuyBow", "hintBuyHammer", "hintBuildWall" }, id => Assert.False(string.IsNullOrEmpty(Language.Get(id))));

        // Holding the right arrow for 0.2 s counts as keyboard use and switches the scheme away
        // from touch.
        EngineHost.SetKey(KeyCode.RightArrow, true);
        EngineHost.Run(0.2f);
        EngineHost.SetKey(KeyCode.RightArrow, false);

        Assert.Equal(ControlScheme.Keyboard, Language.controlScheme);
        // Under the keyboard scheme the skip hint equals the default text held in the languages
        // setup asset.
        Assert.Equal(Resources.Load<LanguageSetup>("Languages/_SETUP").defaultTexts.hintSkipIntro, Language.Get("hintSkipIntro"));

        // A joystick with this fixed identifier selects the PS scheme, with no further engine step
        // needed.
        EngineHost.ConnectJoystick(new System.Guid("71dfe6c8-9e81-428f-a58e-c7e664b7fbed"));
        Assert.Equal(ControlScheme.PS, Language.controlScheme);

        // A second boot gives a new game, and there a freshly generated, unknown identifier leads
        // to the Xbox scheme.
        GameBoot.Start();
        Assert.True(GameBoot.RunUntil(() => Managers.game != null));
        EngineHost.ConnectJoystick(System.Guid.NewGuid());
        Assert.Equal(ControlScheme.Xbox, Language.controlScheme);
    }

    [Fact]
    public void OptionsSetTheVolumesTheZoomAndFullScreen()
    {
        GameBoot.Play();
        OpenOptions();

        // The menu shows each volume times ten, so 0.8 reads as 8 and 0.9 as 9.
        Click("Sound Down");
        Click("Sound Down");
        Click("Music Up");
        Click("Music Down");
        Assert.Equal(0.8f, Managers.audioManager.soundVolume, 3);
        Assert.Equal(0.9f, Managers.audioManager.musicVolume, 3);
        Assert.Equal("8", Menu.instance.soundVolume.text);
        Assert.Equal("9", Menu.instance.musicVolume.text);

        Camera camera = Camera.main;
        int zoom = Managers.screen.zoom;
        // Five clicks must be enough to reach maxZoom from the default. The label shows the zoom
        // followed by x, for example 3x.
        for (int i = 0; i < 5; i++)
            Click("Zoom Right");
        Assert.Equal(Managers.screen.maxZoom, Managers.screen.zoom);
        Assert.True(Managers.screen.zoom > zoom);
        Assert.Equal(Managers.screen.zoom + "x", Menu.instance.zoom.text);
        // The camera's orthographic size follows the zoom. With a 1080-pixel-high screen and zoom
        // 3, 1080 / 3 / 32 / 2 gives 5.625.
        Assert.Equal(Screen.height / (float)Managers.screen.zoom / 32f / 2f, camera.orthographicSize, 3);
        for (int i = 0; i < 5; i++)
            Click("Zoom Left");
        Assert.Equal(Managers.screen.minZoom, Managers.screen.zoom);
        Assert.Equal(Screen.height / (float)Managers.screen.zoom / 32f / 2f, camera.orthographicSize, 3);

        Toggle fullScreen = Menu.instance.fullScreenToggle;
        fullScreen.isOn = !fullScreen.isOn;
        Assert.False(Screen.fullScreen);
    }

    [Fact]
    public void ATypedBlazonBecomesTheCoatOfArmsAndRecoloursTheMenuShield()
    {
        GameBoot.Play();
        OpenOptions();

        // The change handler is called directly once the text is set, before Set Blazon applies
        // the parsed arms.
        Menu.instance.blazonInput.text = "Quarterly gules and or an eagle sable";
        Menu.instance.OnInputBlazonChanged();
        Click("Set Blazon");

        CoatOfArms arms = Managers.kingdom.coatOfArms;
        // Quarterly maps to pattern 2 and the eagle to emblem 1. Gules and or become the primary
        // and secondary colours, and sable the emblem colour, as the hex values below show.
        Assert.Equal(2, arms.patternIndex);
        Assert.Equal(1, arms.emblemIndex);
        Assert.Equal(ColorFunctions.HexToColor("DD0000"), (Color)arms.primaryColor);
        Assert.Equal(ColorFunctions.HexToColor("FFE400"), (Color)arms.secondaryColor);
        Assert.Equal(ColorFunctions.HexToColor("202020"), Menu.instance.emblem.color);
        // The menu's shield preview is redrawn with the sprites the holder lists at those same
        // indices.
        Assert.Equal(Managers.holder.patterns[2].sprite, Menu.instance.pattern.sprite);
        Assert.Equal(Managers.holder.emblems[1].sprite, Menu.instance.emblem.sprite);
    }

    [Fact]
    public void FilesGoToLocalStorageUnlessARegisteredPlatformHasUserData()
    {
        string dir = GameBoot.Play();
        // The autosave slot's file in the boot folder; whether it exists after each save shows
        // whether local storage was used.
        string save = Path.Combine(dir, "storage_v34_AUTO.dat");
        try
        {
            // Registering the Xbox or Xbox Live manager as the user-data platform still leaves
            // saves in local storage. Each file is deleted so the next check starts from nothing.
            Filer.RegisterUserDataPlatform(new GameObject("Xbox").AddComponent<XboxManager>());
            Managers.saves.Save("AUTO");
            Assert.True(File.Exists(save));
            File.Delete(save);

            Filer.RegisterUserDataPlatform(new GameObject("Xbox Live").AddComponent<XboxLiveManager>());
            Managers.saves.Save("AUTO");
            Assert.True(File.Exists(save));
            File.Delete(save);

            // An Android manager added beside Engagement is given a second to start, and it too
            // leaves the save local.
            Engagement.instance.gameObject.AddComponent<AndroidManager>();
            EngineHost.Run(1f);
            Managers.game.HideMenu();
            Managers.saves.Save("AUTO");
            Assert.True(File.Exists(save));
            File.Delete(save);

            // Only with the Apple manager registered does the save skip the local folder, and
            // reading preferences through Filer then reports no file.
            Filer.RegisterUserDataPlatform(new GameObject("Apple").AddComponent<AppleManager>());
            Managers.saves.Save("AUTO");
            Assert.False(File.Exists(save));
            bool found = true;
            // found starts true, so the assertion below passes only if the callback ran before
            // Read returned and reported false.
            Filer.Read("preferences", (exists, stream) => found = exists);
            Assert.False(found);
        }
        finally
        {
            // The registration is static, so it is cleared even on failure, which sends later
            // tests back to local files.
            Filer.RegisterUserDataPlatform(null);
        }
    }

    [Fact]
    public void PlayChangesTheStatsAndAchievementsUnlockWhenTheirRequirementsHold()
    {
        var unlocked = new List<Achievement>();
        // The listener is added only after Play. The achievement completed during boot is
        // therefore not recorded, but the one unlocked later is.
        System.Action<Achievement> listen = a => unlocked.Add(a);
        string dir = GameBoot.Play();
        AchievementManager.OnAchievementUnlocked += listen;
        try
        {
            Achievement[] achievements = Object.FindObjectOfType<AchievementManager>().achievements;
            Assert.Equal(1, Managers.stats.GetInt(Stat.NumberOfGamesStarted));
            // Starting a game completes the first achievement during boot and writes an unlocked
            // line to the manager's log text.
            Assert.True(achievements[0].completed);
            Assert.StartsWith("Unlocked \"", Object.FindObjectOfType<AchievementManager>().logText.text);
            Assert.False(achievements[1].completed);

            // A short tap, a 0.1 s release and then a 2 s hold on the right arrow is the input
            // this test uses to set Galloped and unlock the second achievement.
            EngineHost.SetKey(KeyCode.RightArrow, true);
            EngineHost.Step();
            EngineHost.SetKey(KeyCode.RightArrow, false);
            EngineHost.Run(0.1f);
            EngineHost.SetKey(KeyCode.RightArrow, true);
            EngineHost.Run(2f);
            EngineHost.SetKey(KeyCode.RightArrow, false);
            EngineHost.Run(0.5f);
            Assert.True(Managers.stats.GetBool(Stat.Galloped));
            Assert.True(achievements[1].completed);
            Assert.Contains(achievements[1], unlocked);

            // After an autosave, a second boot over the same folder counts another game started
            // and keeps Galloped, so stats travel with the files.
            Managers.saves.Save("AUTO");
            GameBoot.Play(dir);
            Assert.Equal(2, Managers.stats.GetInt(Stat.NumberOfGamesStarted));
            Assert.True(Managers.stats.GetBool(Stat.Galloped));
        }
        finally
        {
            // The event is static, and removing the listener keeps it from collecting into later
            // tests.
            AchievementManager.OnAchievementUnlocked -= listen;
        }
    }

    [Fact]
    public void TheMockProfileSignsInItsNameShowsInTheMenuAndSwitchingUserReloadsTheSave()
    {
        GameBoot.Play();
        // The mock profile signs in by itself at boot. The menu then shows the user panel with the
        // name, plus the achievements and leaderboards buttons.
        Assert.Equal("User A", Engagement.instance.GetUsername());
        Assert.True(Menu.instance.userPanel.gameObject.activeSelf);
        Assert.Equal("User A", Menu.instance.usernameText.textComponent.text);
        Assert.True(Menu.instance.achievementsButton.gameObject.activeSelf);
        Assert.True(Menu.instance.leaderboardsButton.gameObject.activeSelf);
        // This position is what the later reload must restore. Riding right for two seconds then
        // moves the player more than one unit away from it.
        Managers.saves.Save("AUTO");
        float saved = Managers.kingdom.player.transform.position.x;
        EngineHost.SetKey(KeyCode.RightArrow, true);
        EngineHost.Run(2f);
        EngineHost.SetKey(KeyCode.RightArrow, false);
        Assert.True(Managers.kingdom.player.transform.position.x > saved + 1f);
        var shown = new List<string>();
        // Log messages are collected so the mock's replies to the achievements and leaderboards
        // buttons can be checked.
        Application.logMessageReceived += (message, trace, type) => shown.Add(message);

        Managers.game.ShowMenu();
        EngineHost.Run(0.5f);
        Menu.instance.achievementsButton.onClick.Invoke();
        Menu.instance.leaderboardsButton.onClick.Invoke();
        // Switching player and signing in another user replaces the Game instance; the wait ends
        // once a new one is in play.
        Menu.instance.switchPlayerButton.onClick.Invoke();
        Object.FindObjectOfType<MockUserProfile>().Login("User B");
        Game before = Managers.game;
        Assert.True(GameBoot.RunUntil(() => Managers.game != before && GameBoot.InPlay()));

        Assert.Contains("Showing user achievements...", shown);
        Assert.Contains("Showing user profile...", shown);
        Assert.Equal("User B", Menu.instance.usernameText.textComponent.text);
        // The player is back at the saved x, to one decimal place, so the switch reloaded the
        // autosave rather than keeping the moved state.
        Assert.Equal(saved, Managers.kingdom.player.transform.position.x, 1);

        var profile = Object.FindObjectOfType<MockUserProfile>();
        // After logout no username is reported, and the profile no longer asks for an achievements
        // button.
        profile.Logout();
        Assert.Null(Engagement.instance.GetUsername());
        Assert.False(profile.NeedsAchievementsButton());
    }

    [Fact]
    public void WhenNobodySignsInTheNoUserPanelOffersToPlayWithoutAUser()
    {
        GameBoot.Start();
        var profile = Object.FindObjectOfType<MockUserProfile>();
        // Auto sign-in is turned off, and a second passes before Login(null) reports a failed
        // sign-in, which brings up the no-user panel.
        profile.autoSignIn = false;
        EngineHost.Run(1f);
        profile.Login(null);
        EngineHost.Run(0.5f);
        CanvasGroup panel = Engagement.instance.noUserPanel;
        Assert.True(panel.gameObject.activeSelf);
        Assert.Equal("No user logged in. Progress will only be saved locally.", Engagement.instance.noUserPanelMessage.textComponent.text);

        // Answering No hides the panel without starting a game.
        panel.transform.Find("No").GetComponent<Button>().onClick.Invoke();
        EngineHost.Run(0.5f);
        Assert.False(panel.gameObject.activeSelf);
        Assert.True(Managers.game == null);

        // A second failed sign-in shows the panel again. Yes then starts a game with no user, and
        // the menu reports that nobody is logged in.
        profile.Login(null);
        EngineHost.Run(0.5f);
        panel.transform.Find("Yes").GetComponent<Button>().onClick.Invoke();
        Assert.True(GameBoot.RunUntil(() => Managers.game != null && Managers.game.state != Game.State.Loading));
        Assert.Null(Engagement.instance.GetUsername());
        Assert.Equal("Not logged in.", Menu.instance.usernameText.textComponent.text);
    }
}
