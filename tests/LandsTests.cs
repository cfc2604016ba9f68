/*
 * Plays whole games end to end. GameBoot boots the game in a save directory, and the tests then
 * move the ruler, press keys and call menu button handlers, with EngineHost.Run advancing time in
 * seconds between steps. Waits on state changes go through GameBoot.RunUntil with a time limit.
 * Each test checks saves, the unlock file and preferences as well as game state. Log writes the
 * collected engine exceptions to the test output before the check that there are none, so a
 * failure shows what was thrown.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;
using Xunit.Abstractions;

public class LandsTests
{
    /// <summary>
    /// xUnit's per-test output, passed to the constructor; Log writes to it.
    /// </summary>
    readonly ITestOutputHelper _out;

    public LandsTests(ITestOutputHelper output)
    {
        _out = output;
    }

    /// <summary>
    /// A land counts as begun in either Intro or Playing, since a new game starts in Intro.
    /// </summary>
    static bool InGame()
    {
        return Managers.game != null && (Managers.game.state == Game.State.Playing || Managers.game.state == Game.State.Intro);
    }

    void Log()
    {
        foreach (var e in EngineHost.Exceptions)
            _out.WriteLine("EX " + e);
    }

    /// <summary>Holds the pay key long enough for one payment of a coin.</summary>
    static void Pay()
    {
        // The release and the extra 0.2 s leave the key up between calls, so three calls in a row
        // are three separate presses.
        EngineHost.SetKey(KeyCode.DownArrow, true);
        EngineHost.Run(1.5f);
        EngineHost.SetKey(KeyCode.DownArrow, false);
        EngineHost.Run(0.2f);
    }

    static void MoveTo(Component target)
    {
        // Only x is copied, and the ruler is put on the ground line at y 0; the 0.2 s run gives
        // the game frames with the ruler there before a payment.
        Managers.kingdom.player.transform.position = new Vector3(target.transform.position.x, 0f, 0f);
        EngineHost.Run(0.2f);
    }

    [Fact]
    public void TheMapStartsANewGameOnAnUnlockedLand()
    {
        // A new directory for each run, so no earlier save or unlock file is found.
        string dir = Path.Combine(Path.GetTempPath(), "kingdom-tests", System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // An unlocks file with land 1, under which the map is expected to offer Land.Two but not
        // Land.Three.
        File.WriteAllText(Path.Combine(dir, "unlocks"), "{\"land\":1}");
        GameBoot.Start(0, dir);
        // Cleared after the boot so that Log shows only what this run throws.
        EngineHost.Exceptions.Clear();
        Assert.True(GameBoot.RunUntil(InGame));
        // Kept so the test can later confirm the new game destroyed it. That check uses ==,
        // because UnityEngine.Object's == treats a destroyed object as null and Assert.Null would
        // not.
        var firstPlayer = Object.FindObjectOfType<Player>();

        GameBoot.Press(KeyCode.Escape);
        var menu = Managers.game.menu;
        menu.OnButtonMap();
        // Gives the map time to appear before its lands are read.
        EngineHost.Run(0.5f);
        // ToDictionary throws on two MapLand entries for one land, so this also checks there is
        // one per land.
        var lands = menu.map.GetComponentsInChildren<MapLand>().ToDictionary(l => l.land);
        Assert.True(lands[Land.Two].selectable);
        Assert.False(lands[Land.Three].selectable);

        menu.map.OnButtonMapLandTwo();
        menu.map.OnButtonAction();
        EngineHost.Run(0.5f);
        // Choosing a land while a game is running first asks to confirm a new game.
        Assert.True(menu.confirmNewGamePanel.gameObject.activeInHierarchy);
        menu.OnButtonNewGameConfirmed();

        Assert.True(GameBoot.RunUntil(() => InGame() && Managers.game.currentLand == Land.Two));
        Log();
        Assert.True(firstPlayer == null);
        // A new game on land two starts with exactly the config's starting coins lying in the
        // scene.
        Assert.Equal(Managers.game.currentLevelConfig.startingCoins, Object.FindObjectsOfType<Coin>().Length);

        // The end map of the game begun from the menu takes the keyboard: its action restarts the land.
        var secondPlayer = Managers.kingdom.player;
        Managers.game.EndGame(Game.Result.Lost);
        // After this wait Down opens the end map, as the next test asserts, and Return presses its
        // action.
        EngineHost.Run(9f);
        GameBoot.Press(KeyCode.DownArrow);
        GameBoot.Press(KeyCode.Return);
        Assert.True(GameBoot.RunUntil(() => InGame() && secondPlayer == null));
        Assert.Equal(Land.Two, Managers.game.currentLand);
    }

    [Fact]
    public void HitsTakeTheCoinsThenTheCrownAndTheSeaEndsTheReign()
    {
        string dir = GameBoot.Play();
        Managers.saves.Save("AUTO");
        // The AUTO slot's file, which the loss below is expected to delete.
        string save = Path.Combine(dir, "storage_v34_AUTO.dat");
        Assert.True(File.Exists(save));

        var player = Managers.kingdom.player;
        var wallet = player.GetComponent<Wallet>();
        // With two coins, the first two hits empty the wallet and only the third takes the crown.
        wallet.coins = 2;
        var beach = Object.FindObjectOfType<Beach>().transform;
        float seaward = -beach.localScale.x;
        // The ruler stands 7 units seaward of the beach and the troll faces seaward; there the
        // dropped crown is expected to be lost and end the reign.
        player.transform.position = beach.position + new Vector3(7f * seaward, 0f, 0f);
        var troll = new GameObject("Troll");
        troll.transform.localScale = new Vector3(seaward, 1f, 1f);
        var hits = player.GetComponent<Damageable>();

        hits.ReceiveDamage(1, troll, DamageSource.Troll);
        hits.ReceiveDamage(1, troll, DamageSource.Troll);
        Assert.Equal(0, wallet.coins);
        Assert.True(player.hasCrown);
        hits.ReceiveDamage(1, troll, DamageSource.Troll);
        Assert.False(player.hasCrown);
        Assert.NotNull(Managers.kingdom.droppedCrown);

        // The loss comes on its own within 5 s, with no further hits.
        Assert.True(GameBoot.RunUntil(() => Managers.game.state == Game.State.Ended, 5f));
        Assert.Equal(Game.Result.Lost, Managers.game.result);
        Assert.False(File.Exists(save));
        // A loss records in the preferences that a previous ruler was stored and which model it
        // was.
        Assert.Equal(1, PrefsStore.GetInt(Game.PPPreviousPlayerStored));
        Assert.Equal((int)player.model, PrefsStore.GetInt(Game.PPPreviousPlayerModel));
        EngineHost.Run(9f);
        // The game-over days text is the current day as a lower-case Roman numeral.
        Assert.Equal(Util.RomanNumeral(Managers.kingdom.day).ToLower(), Managers.game.interfaceOverlay.gameOverDays.text);

        GameBoot.Press(KeyCode.DownArrow);
        var map = Managers.game.menu.map;
        Assert.True(map.gameObject.activeInHierarchy);
        Assert.Equal(Game.MenuState.ModalMap, Managers.game.menuState);
        // The map's action button must carry a localized label.
        Assert.False(string.IsNullOrEmpty(map.actionButton.GetComponentInChildren<LocalizedText>().textComponent.text));
        map.OnButtonAction();
        Assert.True(GameBoot.RunUntil(InGame));
        Assert.Equal(Land.One, Managers.game.currentLand);
        // The restart on land one destroyed the old ruler.
        Assert.True(player == null);
        Log();
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void WorkersBuildTheBoatAndTheRulerSailsAwayWithTheArchers()
    {
        GameBoot.Play();
        var player = Managers.kingdom.player;
        player.GetComponent<Wallet>().coins = 10;
        var wharf = Object.FindObjectOfType<Wharf>();
        for (int i = 0; i < 3; i++)
            Pool.SpawnOrInstantiate(Managers.holder.workerPrefab, wharf.transform.position + new Vector3(i, 1f, 0f), Quaternion.identity, Managers.world.gameLayer);
        // Past its pool's capacity an archer is instantiated instead.
        var archers = Managers.pools.GetComponentsInChildren<Pool>().Single(p => p.prefab == Managers.holder.archerPrefab.gameObject);
        // Capacity is set one above total so the spawns below run past it; each call must still
        // return an archer.
        archers.capacity = archers.total + 1;
        for (int i = 0; i < 3; i++)
            Assert.NotNull(Pool.SpawnOrInstantiate(Managers.holder.archerPrefab, wharf.transform.position + new Vector3(-1f - i, 1f, 0f), Quaternion.identity, Managers.world.gameLayer));
        archers.capacity = 0;

        // The portal between the wharf and the beach falls.
        var beach = Object.FindObjectOfType<Beach>();
        // Selects portals on the beach's side of x = 0 by comparing signs; int.MaxValue damage
        // brings any of them down whatever its hit points.
        foreach (var portal in Object.FindObjectsOfType<Portal>().Where(p => Mathf.Sign(p.transform.position.x) == Mathf.Sign(beach.transform.position.x)))
            portal.GetComponent<Damageable>().ReceiveDamage(int.MaxValue, player.gameObject, DamageSource.Arrow);

        MoveTo(wharf);
        // Three payments at the wharf start its work; the boat appears only after the workers
        // finish, with a fourth payment.
        for (int i = 0; i < 3; i++)
            Pay();
        Assert.True(GameBoot.RunUntil(() => !wharf.WorkAvailable(), 60f));
        Pay();
        var boat = Managers.kingdom.boat;
        Assert.NotNull(boat);
        // The rest of the way is the same pushing: the boat is set down 8 units from the beach.
        Assert.True(GameBoot.RunUntil(() => boat.GetComponentsInChildren<BoatPushPosition>().All(p => p.beingPushed), 10f));
        // For example, with the beach at 50 and the boat at 30, toBeach is 20, so the boat moves
        // 12 to 42, 8 short of the beach; the sign handles the negative side the same way.
        float toBeach = beach.transform.position.x - boat.transform.position.x;
        boat.transform.position += new Vector3(toBeach - 8f * Mathf.Sign(toBeach), 0f, 0f);
        // The boat is then expected to reach the beach by itself and wait with workers aboard.
        Assert.True(GameBoot.RunUntil(() => boat.state == Boat.State.WaitingForPlayer && boat.numWorkers > 0, 30f));

        MoveTo(beach);
        // One payment at the beach boards the ruler; the boat sails and the game ends as won with
        // no Run in between.
        Pay();
        Assert.Equal(Boat.State.Sailing, boat.state);
        Assert.Equal(Game.State.Ended, Managers.game.state);
        Assert.Equal(Game.Result.Won, Managers.game.result);
        // The ruler rides as a child of the boat's transform.
        Assert.True(player.transform.IsChildOf(boat.transform));
        Assert.True(boat.numWorkers > 0);
        Assert.True(boat.numArchers > 0);
        // The fastest-escape stat for land one is the day of the escape.
        Assert.Equal(Managers.kingdom.day, Managers.stats.GetInt(Stat.FastestEscapeLandOne));

        EngineHost.Run(8f);
        Assert.False(string.IsNullOrEmpty(Managers.game.interfaceOverlay.gameOverText.text));
        GameBoot.Press(KeyCode.DownArrow);
        Assert.Equal(Game.MenuState.ModalMap, Managers.game.menuState);
        Assert.True(Managers.game.menu.map.gameObject.activeInHierarchy);
        // Winning land one queues land two.
        Assert.Equal(Land.Two, UnlockManager.queuedLand);
        Log();
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void AWinUnlocksTheNextLandAndCarriesTheRulerThere()
    {
        string dir = GameBoot.Play();
        var player = Managers.kingdom.player;
        // The 5 coins and the steed's Persistent path are checked on the next land to show the
        // ruler carried over.
        player.GetComponent<Wallet>().coins = 5;
        string steed = player.steed.GetComponent<Persistent>().path;
        // A boat holding 2 workers, who reappear as the 2 workers on the next land.
        Object.Instantiate(Resources.Load<Boat>("Prefabs/Objects/Boat")).numWorkers = 2;
        // What the land unlocks is queued by code outside src; the game's own call stands in. Only
        // the scenery unlocks bring a block of their own, so the others are left to the next land.
        var onLand = Managers.unlocks.unlockableOnLand;
        // Indexes follow the Unlockable enum's order; every entry outside Meadow to Sakura
        // inclusive is moved to Land.Two, leaving only that range to the random pick.
        for (int u = 0; u < onLand.Count; u++)
            if (u < (int)Unlockable.Meadow || u > (int)Unlockable.Sakura)
                onLand[u] = Land.Two;
        Managers.unlocks.QueueRandomUnlock();
        // The pause menu is used once: opened, and closed on Continue.
        GameBoot.Press(KeyCode.Escape);
        GameBoot.Press(KeyCode.Return);
        Assert.Equal(Game.MenuState.None, Managers.game.menuState);

        Managers.game.EndGame(Game.Result.Won);
        // Read right after EndGame with no Run between, so the win writes the unlocks file at
        // once.
        var unlocks = JsonUtility.FromJson<UnlockStorage>(File.ReadAllText(Path.Combine(dir, "unlocks")));
        Assert.Equal(Land.Two, unlocks.land);
        Assert.Equal(new[] { Managers.unlocks.recentUnlock }, unlocks.unlocked);
        Assert.Equal(3, unlocks.forceRecentUnlock);

        EngineHost.Run(8f);
        GameBoot.Press(KeyCode.DownArrow);
        var map = Managers.game.menu.map;
        var lands = map.GetComponentsInChildren<MapLand>().ToDictionary(l => l.land);
        Assert.True(lands[Land.Two].selectable);
        // Land.One, just left, is no longer selectable.
        Assert.False(lands[Land.One].selectable);
        // The unveiled land's clouds fade and go, also while the pause key stops game time.
        GameBoot.Press(KeyCode.P);
        Assert.True(GameBoot.RunUntil(() => lands[Land.Two].GetComponentsInChildren<MapCloud>().Length == 0, 10f));
        // Unpauses before Return starts land two.
        GameBoot.Press(KeyCode.P);
        GameBoot.Press(KeyCode.Return);

        Assert.True(GameBoot.RunUntil(() => InGame() && Managers.game.currentLand == Land.Two));
        Assert.True(player == null);
        // The ruler's coins, steed and the boat's workers come along, and the reign count is 1.
        Assert.Equal(5, Managers.kingdom.player.coins);
        Assert.Equal(steed, Managers.kingdom.player.steed.GetComponent<Persistent>().path);
        Assert.Equal(2, Object.FindObjectsOfType<Worker>().Length);
        Assert.Equal(1, Managers.unlocks.reign);
        // The next land must include the recent unlock; an instantiated object is named after its
        // prefab followed by "(Clone)", which is why the check below looks for the name plus "(".
        Assert.Equal(unlocks.recentUnlock, Managers.unlocks.AlwaysIncludeUnlock());
        // The recent unlock's block is forced into the next land.
        Assert.Contains(Object.FindObjectsOfType<SpriteRenderer>(), r => r.name.StartsWith(unlocks.recentUnlock + "("));
        Log();
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void TheCreditsRollFromTheMenuAndAfterTheLastLand()
    {
        GameBoot.Play();
        var credits = Credits.instance;
        GameBoot.Press(KeyCode.Escape);
        // Credits started from the pause menu; Escape stops them and returns to an interactive
        // menu.
        Managers.game.menu.OnButtonCreditsPlay();
        Assert.True(credits.playing);
        Assert.Equal(Game.MenuState.Credits, Managers.game.menuState);
        EngineHost.Run(1f);
        GameBoot.Press(KeyCode.Escape);
        Assert.False(credits.playing);
        Assert.Equal(Game.MenuState.Menu, Managers.game.menuState);
        Assert.True(Managers.game.menu.interactable);

        Managers.game.menu.OnButtonCreditsPlay();
        // Left alone they end within 25 s and return to the menu, which Escape then closes.
        Assert.True(GameBoot.RunUntil(() => !credits.playing, 25f));
        Assert.Equal(Game.MenuState.Menu, Managers.game.menuState);
        GameBoot.Press(KeyCode.Escape);
        Assert.Equal(Game.MenuState.None, Managers.game.menuState);

        // Land Five is the last: winning it rolls the credits within 15 s and marks the game
        // finished, and Down skips to the map with land one queued.
        Managers.game.SetCurrentLand(Land.Five);
        Managers.game.EndGame(Game.Result.Won);
        Assert.True(GameBoot.RunUntil(() => credits.playing, 15f));
        Assert.True(Managers.unlocks.gameFinished);
        GameBoot.Press(KeyCode.DownArrow);
        Assert.False(credits.playing);
        Assert.Equal(Game.MenuState.ModalMap, Managers.game.menuState);
        Assert.Equal(Land.One, UnlockManager.queuedLand);
        Log();
        Assert.Empty(EngineHost.Exceptions);
    }
}
