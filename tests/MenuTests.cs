/*
 * Restarts the game several times in one save directory and compares the ruler, kingdom and time
 * before and after. Other tests drive the pause menu through the EventSystem selection with arrow
 * and Return presses. Started is the readiness check after each GameBoot.Start. Hold keeps a key
 * down for a time, and Press taps it.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>
/// Jobs 2-8: continue from the save, re-roll the ruler's look, the intro, the tutorial, the pause
/// menu, the autosave, save and quit.
/// </summary>
public class MenuTests
{
    /// <summary>
    /// The file that Save() with no slot name writes and that Save And Quit writes too; tests look
    /// for it in the directory GameBoot.Play returns.
    /// </summary>
    const string SaveName = "storage_v34_AUTO.dat";

    static bool Started()
    {
        // Before any Game exists both sides are null and compare equal, which is why Managers.game
        // != null is also required; otherwise the Game in the scene must be the one Managers.game
        // holds.
        return Object.FindObjectOfType<Game>() == Managers.game && Managers.game != null
            && (Managers.game.state == Game.State.Intro || Managers.game.state == Game.State.Playing);
    }

    static GameObject Selected()
    {
        // The menu item the arrow keys have moved to.
        return EventSystem.current.currentSelectedGameObject;
    }

    [Fact]
    public void SavedGameIsContinuedAtTheStartAndACorruptOneStartsANewGame()
    {
        var dir = GameBoot.Play();
        // Moving right ends the intro, so the save is taken during play.
        GameBoot.Hold(KeyCode.RightArrow, 1f);
        EngineHost.Run(2f);
        var player = Managers.kingdom.player;
        var model = player.model;
        var skin = player.skinColor;
        var banner = (Color)Managers.kingdom.coatOfArms.primaryColor;
        var coins = Object.FindObjectsOfType<Coin>().Length;
        var time = Managers.director.currentTime;
        Managers.saves.Save();
        Assert.True(File.Exists(Path.Combine(dir, SaveName)));

        GameBoot.Start(0, dir);
        Assert.True(GameBoot.RunUntil(Started, 40f));
        // A found save resumes in Playing with the tutorial done, skipping the intro.
        Assert.Equal(Game.State.Playing, Managers.game.state);
        Assert.True(Managers.tutorial.isCompleted);
        player = Managers.kingdom.player;
        Assert.Equal(model, player.model);
        Assert.Equal(skin, player.skinColor);
        Assert.Equal(banner, (Color)Managers.kingdom.coatOfArms.primaryColor);
        Assert.Equal(coins, Object.FindObjectsOfType<Coin>().Length);
        // The time of day must match within 0.1.
        Assert.Equal(time, Managers.director.currentTime, 0.1f);
        Assert.NotNull(GameObject.FindGameObjectWithTag("Campfire"));
        Assert.Null(GameObject.FindGameObjectWithTag("TriggerGameStart"));

        // A load of the save begun while the menu has paused the game (time scale 0) finishes too.
        GameBoot.Press(KeyCode.Escape);
        Assert.Equal(0f, Time.timeScale);
        // Load(true) is called while the menu holds the time scale at 0, and the load must still
        // finish and restore the saved time.
        Loader.instance.Load(true);
        Assert.True(GameBoot.RunUntil(Started, 40f));
        Assert.Equal(time, Managers.director.currentTime, 0.1f);

        // Text that is not a save in its place: the next start gives up on it and begins a new
        // game in Intro with the starting coins.
        File.WriteAllText(Path.Combine(dir, SaveName), "{ not a save");
        GameBoot.Start(0, dir);
        Assert.True(GameBoot.RunUntil(Started, 40f));
        Assert.Equal(Game.State.Intro, Managers.game.state);
        Assert.Equal(Managers.game.currentLevelConfig.startingCoins, Object.FindObjectsOfType<Coin>().Length);
    }

    [Fact]
    public void PayDuringTheCountdownRerollsTheRulersLook()
    {
        GameBoot.Start();
        var loaderPlayer = Loader.instance.loaderPlayer;
        Assert.True(GameBoot.RunUntil(() => loaderPlayer.GetComponentInChildren<Steed>() != null, 40f));
        // recolorB is the rider's skin colour and recolorA the banner colour, as the assertions
        // after the start show.
        var before = Rider(loaderPlayer).recolorB;
        // Pay gives a new look once the countdown runs.
        Assert.True(GameBoot.RunUntil(() => { GameBoot.Press(KeyCode.DownArrow); return !Rider(loaderPlayer).recolorB.Equals(before); }, 40f));
        var rider = Rider(loaderPlayer);
        Assert.NotEqual(before, rider.recolorB);
        var skin = rider.recolorB;
        var banner = rider.recolorA;
        // The model follows from which rider is active, by its object name.
        var model = rider.name == "King" ? Player.Model.King : Player.Model.Queen;

        Assert.True(GameBoot.RunUntil(Started, 10f));
        Assert.Equal(skin, Managers.kingdom.player.skinColor);
        Assert.Equal(model, Managers.kingdom.player.model);
        Assert.Equal(banner, (Color)Managers.kingdom.coatOfArms.primaryColor);
    }

    /// <summary>
    /// The steed holds both a king and a queen; the active one is the rider shown.
    /// </summary>
    static SpriteFX Rider(LoaderPlayer loaderPlayer)
    {
        var steed = loaderPlayer.GetComponentInChildren<Steed>();
        return (steed.king.activeSelf ? steed.king : steed.queen).GetComponent<SpriteFX>();
    }

    [Fact]
    public void IntroEndsWhenTheRulerMovesAndHoldingPaySkipsItWithTheTutorialDone()
    {
        GameBoot.Start();
        Assert.True(GameBoot.RunUntil(Started, 40f));
        Assert.Equal(Game.State.Intro, Managers.game.state);
        EngineHost.Run(5f);
        // After 5 s the intro has two deer and the director has not begun.
        Assert.Equal(2, Object.FindObjectsOfType<Deer>().Length);
        Assert.False(Managers.director.playing);
        // Holding pay for 1 s does not skip the intro; moving right for 0.5 s ends it.
        GameBoot.Hold(KeyCode.DownArrow, 1f);
        Assert.Equal(Game.State.Intro, Managers.game.state);
        GameBoot.Hold(KeyCode.RightArrow, 0.5f);
        Assert.True(GameBoot.RunUntil(GameBoot.InPlay, 5f));
        Assert.True(Managers.stats.GetBool(Stat.IntroDone));
        // Ending the intro by moving leaves the tutorial still to run.
        Assert.False(Managers.tutorial.isCompleted);
        GameBoot.Hold(KeyCode.RightArrow, 1.5f);
        Assert.True(Managers.director.playing);

        GameBoot.Start();
        Assert.True(GameBoot.RunUntil(Started, 40f));
        // On a second start, 2.5 s of pay skips the intro, completes the tutorial and puts the
        // ruler within 0.5 of the campfire.
        GameBoot.Hold(KeyCode.DownArrow, 2.5f);
        Assert.Equal(Game.State.Playing, Managers.game.state);
        Assert.True(Managers.tutorial.isCompleted);
        Assert.True(Managers.director.playing);
        Assert.Equal(Managers.kingdom.campfirePosition, Managers.kingdom.player.transform.position.x, 0.5f);
    }

    [Fact]
    public void TutorialStepsFollowTheStatsAndEndStoredInThePreferences()
    {
        GameBoot.Start();
        Assert.True(GameBoot.RunUntil(Started, 40f));
        EngineHost.Run(5f);
        GameBoot.Hold(KeyCode.RightArrow, 0.5f);
        Assert.True(GameBoot.RunUntil(GameBoot.InPlay, 5f));
        // Right after the intro only the campfire is payable and the LightFire hint shows.
        Assert.True(HintOf(global::Hint.LightFire).enabled);
        Assert.True(Managers.tutorial.IsPayableEnabled("Campfire"));
        Assert.False(Managers.tutorial.IsPayableEnabled("WallFoundation"));

        var stats = Managers.stats;
        stats.SetBool(Stat.LitFire);
        EngineHost.Run(2f);
        // Once LitFire is set, that hint's object is gone (HintOf gives null) and PromoteBeggar
        // shows instead.
        Assert.Null(HintOf(global::Hint.LightFire));
        Assert.True(HintOf(global::Hint.PromoteBeggar).enabled);
        stats.SetStat(Stat.Peasants, 2);
        stats.SetStat(Stat.BowsBought, 1);
        stats.SetStat(Stat.Archers, 1);
        stats.SetStat(Stat.HammersBought, 1);
        stats.SetStat(Stat.Workers, 1);
        // The wall foundation opens after the peasant, bow, archer, hammer and worker stats; the
        // bow shop opens only after a wall is built.
        Assert.True(Managers.tutorial.IsPayableEnabled("WallFoundation"));
        Assert.False(Managers.tutorial.IsPayableEnabled("ShopBow"));
        stats.SetStat(Stat.WallsBuilt, 1);
        Assert.True(Managers.tutorial.IsPayableEnabled("ShopBow"));
        stats.SetBool(Stat.Galloped);
        Assert.True(Managers.kingdom.player.coins >= 4);
        stats.SetStat(Stat.Peasants, 3);
        stats.SetStat(Stat.Archers, 2);
        Assert.False(Managers.tutorial.isCompleted);
        // The last stats do not finish the tutorial at once; after 16 s it is done and stored in
        // the preferences.
        EngineHost.Run(16f);
        Assert.True(Managers.tutorial.isCompleted);
        Assert.Equal(1, PrefsStore.GetInt(TutorialManager.PPTutorialCompleted));
    }

    static HintText HintOf(global::Hint hint)
    {
        // Gives null when no HintText shows that hint.
        return Object.FindObjectsOfType<HintText>().FirstOrDefault(h => h.hint == hint);
    }

    [Fact]
    public void MenuKeyPausesArrowsAndSubmitWorkItAndCancelBacksOut()
    {
        GameBoot.Play();
        GameBoot.Press(KeyCode.Escape);
        Assert.Equal(Game.MenuState.Menu, Managers.game.menuState);
        Assert.Equal(0f, Time.timeScale);
        // Continue is selected first; four Down presses reach Options, and five reach Save And
        // Quit in a later test.
        Assert.Equal("Continue", Selected().name);

        for (int i = 0; i < 4; i++)
            GameBoot.Press(KeyCode.DownArrow);
        Assert.Equal("Options Button", Selected().name);
        GameBoot.Press(KeyCode.Return);
        EngineHost.Run(0.5f);
        Assert.True(Menu.instance.optionsPanel.gameObject.activeSelf);
        // Opening options moves the selection into the panel; Escape then returns to the top level
        // with Continue selected again.
        Assert.True(Selected().transform.IsChildOf(Menu.instance.optionsPanel.transform));

        GameBoot.Press(KeyCode.Escape);
        Assert.True(Menu.instance.atTopLevel);
        Assert.Equal(Game.MenuState.Menu, Managers.game.menuState);
        Assert.Equal("Continue", Selected().name);

        GameBoot.Press(KeyCode.Return);
        Assert.Equal(Game.MenuState.None, Managers.game.menuState);
        // Continue resumes at time scale 1; the two Escapes open and then close the menu.
        Assert.Equal(1f, Time.timeScale);
        GameBoot.Press(KeyCode.Escape);
        GameBoot.Press(KeyCode.Escape);
        Assert.Equal(Game.MenuState.None, Managers.game.menuState);
    }

    [Fact]
    public void AutosaveAtTheFirstSafeDawnAfterDayZero()
    {
        var dir = GameBoot.Play();
        var file = Path.Combine(dir, SaveName);
        var director = Managers.director;
        // From 19.9, daytime comes within 2 s and night within 10, and the first night passes with
        // no save file.
        director.AdvanceTimeTo(19.9f);
        Assert.True(GameBoot.RunUntil(() => Managers.kingdom.isDaytime, 2f));
        Assert.True(GameBoot.RunUntil(() => !Managers.kingdom.isDaytime, 10f));
        Assert.False(File.Exists(file));

        // From 5.9 the kingdom becomes safe within 30 s on day 1, and the save icon appears before
        // the file is written.
        director.AdvanceTimeTo(5.9f);
        Assert.True(GameBoot.RunUntil(() => Managers.kingdom.isSafe, 30f));
        Assert.Equal(1, director.currentDay);
        Assert.True(GameBoot.RunUntil(() => GameObject.FindGameObjectWithTag("SaveIcon") != null, 1f));
        Assert.True(GameBoot.RunUntil(() => File.Exists(file), 3f));
        // The save lists objects by resource path, including the player prefab's.
        Assert.Contains("Prefabs/Characters/Player", File.ReadAllText(file));
    }

    [Fact]
    public void SaveAndQuitWritesTheSaveQuitsAndTheNextStartContinues()
    {
        var dir = GameBoot.Play();
        GameBoot.Press(KeyCode.Escape);
        for (int i = 0; i < 5; i++)
            GameBoot.Press(KeyCode.DownArrow);
        // Return on Save And Quit writes the file and asks the host to quit; the next start
        // continues in Playing.
        Assert.Equal("Save And Quit", Selected().name);
        GameBoot.Press(KeyCode.Return);
        Assert.True(EngineHost.QuitRequested);
        Assert.True(File.Exists(Path.Combine(dir, SaveName)));

        GameBoot.Start(0, dir);
        Assert.True(GameBoot.RunUntil(Started, 40f));
        Assert.Equal(Game.State.Playing, Managers.game.state);
    }
}
