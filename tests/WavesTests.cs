/*
 * Integration tests that boot a full game with GameBoot.Play, then drive it by jumping the
 * Director's clock, stepping the engine and polling with GameBoot.RunUntil under a limit in
 * seconds. They cover the day and night cycle, season weights, enemy waves and portals, enemy
 * moves fired by animation events, the camera, music and ambient blender states, and the debug
 * panel by mouse and by keyboard. All shared game state is reached through the Managers statics.
 * Two helpers read the current weather blend and whether a night-only fire is showing.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Jobs 41-46: days and nights, seasons, enemy waves, the camera, music and ambience, the debug
/// panel. Each test starts a new game, skips the intro with the pay key held, and shortens the
/// waits by moving the Director's clock forward.
/// </summary>
public class WavesTests
{
    /// <summary>
    /// Takes the last Weather-category entry on the blender's stack, which the tests treat as the
    /// weather now in effect; Last throws if no weather state is on the stack at all.
    /// </summary>
    static BlenderState Weather()
    {
        return Managers.blender.stack.Last(f => f.state.category == BlenderState.Category.Weather).state;
    }

    /// <summary>
    /// True once any Fire flagged to burn only at night has its child sprite renderer switched on;
    /// a matching fire with no SpriteRenderer in its children makes this throw.
    /// </summary>
    static bool NightFireBurning()
    {
        return Object.FindObjectsOfType<Fire>().Any(f => f.burnsAtNightOnly && f.GetComponentInChildren<SpriteRenderer>().enabled);
    }

    [Fact]
    public void DaysFollowTheDayAssetsWithTheirLightAndFiresBurnAtNight()
    {
        GameBoot.Play();
        var director = Managers.director;
        // Reads the track names of the PlayTrack events the Director queued at boot, so the themes
        // are checked as scheduled rather than heard.
        var tracks = director.events.Where(e => e.type == DirectorEvent.Type.PlayTrack).Select(e => e.trackName).ToList();
        Assert.Contains("First Day Theme", tracks);
        Assert.Contains("Boss Theme", tracks);
        Assert.Contains("Calm Theme", tracks);

        // Moving the clock to 19.5 lets night fall inside the 20-second poll instead of after a
        // whole day of real frames.
        director.AdvanceTimeTo(19.5f);
        Assert.True(GameBoot.RunUntil(() => !Managers.kingdom.isDaytime, 20f));
        Assert.True(GameBoot.RunUntil(() => Weather().partOfDay == BlenderState.PartOfDay.Night, 30f));
        Assert.True(GameBoot.RunUntil(NightFireBurning, 10f));
        // Nightfall does not raise the kingdom's day count; it is still 1 here.
        Assert.Equal(1, Managers.kingdom.day);
        var sky = Camera.main.transform.Find("Sky");
        Assert.True(sky.Find("Moon").position.y > sky.Find("Sun").position.y);

        // Going from 19.5 to 5.9 crosses midnight; the asserts show the Director's currentDay
        // becomes 1 while the kingdom's day, the Day stat and the counter text all read 2.
        director.AdvanceTimeTo(5.9f);
        Assert.True(GameBoot.RunUntil(() => Managers.kingdom.isDaytime, 20f));
        Assert.Equal(1, director.currentDay);
        Assert.Equal(2, Managers.kingdom.day);
        Assert.Equal(2, Managers.stats.GetInt(Stat.Day));
        Assert.Equal("ii", Managers.game.interfaceOverlay.dayCounter.text);
        Assert.True(GameBoot.RunUntil(() => Weather().partOfDay == BlenderState.PartOfDay.Day, 40f));
        Assert.False(NightFireBurning());
        Assert.True(sky.Find("Sun").position.y > sky.Find("Moon").position.y);
        Assert.True(GameBoot.RunUntil(() => !Object.FindObjectOfType<Stars>().on, 10f));
        // A summer day rain state from the holder, added at weight 1, must make the single rain
        // Precipitation start emitting within 5 seconds.
        var rain = Managers.holder.GetBlenderWeatherState(BlenderState.Weather.Precipitation, Season.Summer, BlenderState.PartOfDay.Day);
        Managers.blender.AddState(rain, 1f);
        Assert.True(GameBoot.RunUntil(() => Object.FindObjectsOfType<Precipitation>().Single(p => p.type == Precipitation.Type.Rain).GetComponent<ParticlePlayground.PlaygroundParticlesC>().emit, 5f));
        // The same rain state is added again with 2f, 0f, 0f and then once more with defaults;
        // after one step the fader from the first of these must still read weight exactly 1.
        var fader = Managers.blender.AddState(rain, 2f, 0f, 0f);
        Managers.blender.AddState(rain);
        EngineHost.Step();
        Assert.Equal(1f, fader.weight);
        // Only exceptions whose stack trace mentions the Director or the Blender fail the test;
        // others raised during the run are tolerated.
        Assert.DoesNotContain(EngineHost.Exceptions, e => e.StackTrace.Contains("Director") || e.StackTrace.Contains("Blender"));
    }

    [Fact]
    public void SummerTurnsToAutumnAndWinterOnTheLevelConfigsDays()
    {
        GameBoot.Play();
        var director = Managers.director;
        var config = Managers.game.currentLevelConfig;
        // A new game starts fully in summer.
        Assert.Equal(1f, Managers.world.summerness);

        // One in-game hour per frame, capped at day 40, so a season change that never finishes
        // ends the loop and fails the assert below instead of hanging.
        while (Managers.world.autumnness < 1f && director.currentDay < 40) {
            director.AdvanceTime(1f);
            EngineHost.Step();
        }
        Assert.Equal(1f, Managers.world.autumnness);
        // The window runs from one day after the config's earliest autumn start to twelve days
        // after its latest, leaving room for the change to take several days.
        Assert.InRange(director.currentDay, config.autumnStart.min + 1, config.autumnStart.max + 12);
        Assert.True(GameBoot.RunUntil(() => Weather().season == Season.Autumn, 10f));

        while (Managers.world.winterness < 1f && director.currentDay < 60) {
            director.AdvanceTime(1f);
            EngineHost.Step();
        }
        Assert.Equal(1f, Managers.world.winterness);
        Assert.InRange(director.currentDay, config.winterStart.min + 1, config.winterStart.max + 12);
        Assert.True(GameBoot.RunUntil(() => Weather().season == Season.Winter, 10f));
        Assert.NotNull(Managers.blender.FindState(DayContent.winterForestState));

        // With doExpoRun set, the first 24-hour jump must queue a StartSeason event and the second
        // must not, so a season start is not queued on every day.
        director.doExpoRun = true;
        foreach (bool expo in new[] { true, false }) {
            // Clearing first means each pass only sees what its own 24-hour jump scheduled.
            director.ClearAllEvents();
            director.AdvanceTime(24f);
            EngineHost.Step();
            Assert.Equal(expo, director.events.Any(e => e.type == DirectorEvent.Type.StartSeason));
        }
        Assert.DoesNotContain(EngineHost.Exceptions, e => e.StackTrace.Contains("Director") || e.StackTrace.Contains("World"));
    }

    [Fact]
    public void WavesComeThroughOpenPortalsAtNightAndRetreatAtDawn()
    {
        GameBoot.Play();
        var director = Managers.director;
        // The first SpawnWave event is for day 0; the clock stops just short of its start time so
        // the portal opening can be caught.
        var spawn = director.events.First(e => e.type == DirectorEvent.Type.SpawnWave);
        Assert.Equal(0, spawn.startDay);
        director.AdvanceTimeTo(spawn.startTime - 0.1f);
        // A portal must be open within a second while no troll exists yet, so portals open ahead
        // of the wave.
        Assert.True(GameBoot.RunUntil(() => Object.FindObjectsOfType<Portal>().Any(p => p.state == Portal.State.Open), 1f));
        Assert.Empty(Object.FindObjectsOfType<Troll>());
        Assert.True(GameBoot.RunUntil(() => Object.FindObjectsOfType<Troll>().Length > 0, 10f));
        Assert.True(Managers.enemies.isDangerous);
        // The expected count is taken from the wave asset through GetEnemies with 0 and true; the
        // poll then waits until exactly that many trolls are in the scene.
        int trolls = Managers.enemies.GetEnemies(Managers.holder.GetWave(spawn.waveName), 0, true).Count;
        Assert.True(GameBoot.RunUntil(() => Object.FindObjectsOfType<Troll>().Length == trolls, 20f));

        director.AdvanceTimeTo(20.5f);
        Assert.True(GameBoot.RunUntil(() => !Managers.kingdom.isDaytime, 10f));
        Assert.False(Managers.kingdom.isSafe);
        // One troll takes damage equal to its full hit points from the ruler, leaving the others
        // to retreat at dawn.
        var dead = Object.FindObjectOfType<Troll>().GetComponent<Damageable>();
        dead.ReceiveDamage(dead.hitPoints, Managers.kingdom.player.gameObject, DamageSource.Arrow);

        director.AdvanceTimeTo(5.9f);
        Assert.True(GameBoot.RunUntil(() => Managers.kingdom.isDaytime, 10f));
        Assert.True(GameBoot.RunUntil(() => Managers.kingdom.isSafe, 10f));
        Assert.False(Managers.enemies.isDangerous);
        // Every troll must leave within 200 seconds of dawn, and the Trolls stat must then read 0.
        Assert.True(GameBoot.RunUntil(() => Object.FindObjectsOfType<Troll>().Length == 0, 200f));
        Assert.True(Managers.stats.GetStat(Stat.Trolls) == 0);

        // Scheduling the regular wave today on both sides must never place a SpawnWave start
        // before the kingdom's dayStart.
        foreach (var side in new[] { Side.Left, Side.Right }) {
            director.ScheduleWaveToday(director.regularWave, side, director.waveAtCastle);
        }
        Assert.All(director.events.Where(e => e.type == DirectorEvent.Type.SpawnWave), e => Assert.True(e.startTime > Managers.kingdom.dayStart));
    }

    [Fact]
    public void HittingAPortalEnoughCrumblesItIntoARiftOrARebuildAndQueuesARetaliation()
    {
        GameBoot.Play();
        // The leftmost regular portal and the first cliff portal each take one point of damage per
        // initial hit point, with the ruler as the source.
        var portal = Object.FindObjectsOfType<Portal>().Where(p => p.type == Portal.Type.Regular).OrderBy(p => p.transform.position.x).First();
        var cliff = Object.FindObjectsOfType<Portal>().First(p => p.type == Portal.Type.Cliff);
        var ruler = Managers.kingdom.player.gameObject;
        foreach (var damageable in new[] { portal.GetComponent<Damageable>(), cliff.GetComponent<Damageable>() }) {
            for (int i = 0; i < damageable.initialHitPoints; i++) {
                damageable.ReceiveDamage(1, ruler, DamageSource.Arrow);
            }
        }
        // A destroyed cliff portal goes to Rebuilding while a regular one goes to Crumbled; both
        // count toward DestroyedPortals, and the crumbled one is no longer the closest portal on
        // the left.
        Assert.Equal(Portal.State.Rebuilding, cliff.state);
        Assert.Equal(Portal.State.Crumbled, portal.state);
        Assert.Equal(2, Managers.stats.GetInt(Stat.DestroyedPortals));
        Assert.NotEqual(portal, Managers.kingdom.closestPortal.left);
        // Unity's overloaded equality makes portal == null true once the object is destroyed,
        // after which exactly one TeleporterRift is in the scene.
        Assert.True(GameBoot.RunUntil(() => portal == null, 12f));
        Assert.Single(Object.FindObjectsOfType<TeleporterRift>());

        // Enemies must appear within the retaliation delay plus five seconds, from the retaliation
        // the destruction queued.
        Assert.True(GameBoot.RunUntil(() => Object.FindObjectsOfType<Enemy>().Length > 0, Managers.enemies.retaliationDelay + 5f));
    }

    [Fact]
    public void TheBossBashesTheRulerInFrontOfItThroughItsAnimationEvent()
    {
        GameBoot.Play();
        var player = Managers.kingdom.player;
        var wallet = player.GetComponent<Wallet>();
        // Five coins give the bash a count to lower; the boss spawns 2.5 units to the ruler's
        // left, and its hit must cost coins while the crown stays.
        wallet.coins = 5;
        var boss = Pool.Spawn(Managers.enemies.GetPrefab(EnemyType.Boss), player.transform.position + new Vector3(-2.5f, 0.5f, 0f), Quaternion.identity, Managers.world.gameLayer);
        Assert.True(GameBoot.RunUntil(() => wallet.coins < 5, 10f));
        Assert.True(player.hasCrown);
    }

    [Fact]
    public void ATrollTakesACoinItMeetsAndCarriesItHome()
    {
        GameBoot.Play();
        var coin = Object.FindObjectsOfType<Coin>().OrderBy(c => c.transform.position.x).First();
        // The troll spawns 3 units left of the leftmost coin; taking it reparents the coin under
        // the troll, after which the troll stops attacking and faces the other way, seen as a
        // negative x scale.
        var troll = Pool.Spawn(Managers.enemies.GetPrefab(EnemyType.TrollWeak), coin.transform.position + new Vector3(-3f, 0.5f, 0f), Quaternion.identity, Managers.world.gameLayer);
        Assert.True(GameBoot.RunUntil(() => coin.transform.parent == troll.transform, 10f));
        Assert.True(GameBoot.RunUntil(() => !troll.GetComponent<Enemy>().isAttacking, 6f));
        Assert.True(GameBoot.RunUntil(() => troll.transform.localScale.x < 0f, 2f));
    }

    [Fact]
    public void TheSquidCarriesOffACitizenThroughItsAnimationEvent()
    {
        GameBoot.Play();
        // Both spawn 30 units left of the ruler, the squid half a unit higher; a grab puts the
        // peasant under a child whose name starts with Carry and whose parent is the squid.
        var x = Managers.kingdom.player.transform.position.x - 30f;
        var peasant = Pool.Spawn(Managers.holder.peasantPrefab, new Vector3(x, 0.5f, 0f), Quaternion.identity, Managers.world.gameLayer);
        var squid = Pool.Spawn(Managers.enemies.GetPrefab(EnemyType.Squid), new Vector3(x, 1f, 0f), Quaternion.identity, Managers.world.gameLayer);
        Assert.True(GameBoot.RunUntil(() => peasant.transform.parent != null && peasant.transform.parent.name.StartsWith("Carry"), 10f));
        Assert.True(peasant.isGrabbed);
        Assert.Same(squid.transform, peasant.transform.parent.parent);
    }

    [Fact]
    public void TheCameraFollowsTheRulerWithItsLeadAndTheScreenSize()
    {
        GameBoot.Play();
        var camera = Camera.main.GetComponent<MainCamera>();
        var player = Managers.kingdom.player;
        Assert.Same(player.gameObject, camera.cameraTarget);
        // Holding the right arrow for 3 seconds must leave the camera between 1 and 3.1 units
        // ahead of the ruler in x.
        EngineHost.SetKey(KeyCode.RightArrow, true);
        EngineHost.Run(3f);
        Assert.InRange(camera.transform.position.x - player.transform.position.x, 1f, 3.1f);
        EngineHost.SetKey(KeyCode.RightArrow, false);

        // Raising the zoom by one must set the orthographic size to renderHeight / 64 at once,
        // with no frame stepped.
        float size = Camera.main.orthographicSize;
        Managers.screen.zoom = Managers.screen.zoom + 1;
        Assert.Equal(Managers.screen.renderHeight / 64f, Camera.main.orthographicSize);
        Assert.NotEqual(size, Camera.main.orthographicSize);
    }

    [Fact]
    public void DayTracksPlayAndTheAmbientRegionsFollowTheCamera()
    {
        GameBoot.Play();
        // The first day's theme must be playing on an AudioEmitter within 20 seconds of boot.
        Assert.True(GameBoot.RunUntil(() => Object.FindObjectsOfType<AudioEmitter>().Any(a => a.name.StartsWith("First Day Theme") && a.isPlaying), 20f));

        var forest = Managers.blender.FindState(DayContent.forestState);
        var portal = Object.FindObjectsOfType<Portal>().First();
        // Pointing the camera at a portal must lift the forest state above half weight within 2
        // seconds and keep it there a second later.
        Camera.main.GetComponent<MainCamera>().SetTarget(portal.transform.position.x, true);
        Assert.True(GameBoot.RunUntil(() => forest.weight > 0.5f, 2f));
        EngineHost.Run(1f);
        Assert.True(forest.weight > 0.5f);
        // After GoToSeason(Winter, true) and 11 seconds, the winter forest state must be above
        // half weight.
        Managers.world.GoToSeason(Season.Winter, true);
        EngineHost.Run(11f);
        Assert.True(Managers.blender.FindState(DayContent.winterForestState).weight > 0.5f);
    }

    [Fact]
    public void SevenDebugPressesOpenThePanelAndItsButtonsWork()
    {
        // Play returns the folder in which the save slot files are looked for below.
        var dataPath = GameBoot.Play();
        var tools = Object.FindObjectOfType<DebugTools>();
        // A camera key before the panel was ever opened does nothing.
        GameBoot.Press(KeyCode.Alpha1);
        Assert.Empty(EngineHost.Exceptions);
        // Seven F1 presses open the main controls; one more step lets the panel show before the
        // check.
        for (int i = 0; i < 7; i++) {
            GameBoot.Press(KeyCode.F1);
        }
        EngineHost.Step();
        Assert.True(tools.mainControls.activeInHierarchy);

        // Finds a panel button by its name plus the " Button" suffix, inactive ones included.
        Button Find(string name) => tools.GetComponentsInChildren<Button>(true).First(b => b.name == name + " Button");
        var wallet = Managers.kingdom.player.GetComponent<Wallet>();
        int coins = wallet.coins;
        // Give Coins adds exactly 10 to the wallet without a frame being stepped.
        Find("Give Coins").onClick.Invoke();
        Assert.Equal(coins + 10, wallet.coins);

        Find("Spawn Wave").onClick.Invoke();
        // Spawn Wave must yield five enemies, one of them a Boss; Retreat Enemies must then end
        // the danger within 40 seconds.
        Assert.True(GameBoot.RunUntil(() => Object.FindObjectsOfType<Enemy>().Length == 5, 20f));
        Assert.Single(Object.FindObjectsOfType<Boss>());
        Find("Retreat Enemies").onClick.Invoke();
        Assert.True(GameBoot.RunUntil(() => !Managers.enemies.isDangerous, 40f));

        int day = Managers.director.currentDay;
        // Skip Day moves the Director's day on by one after a single step.
        Find("Skip Day").onClick.Invoke();
        EngineHost.Step();
        Assert.Equal(day + 1, Managers.director.currentDay);

        Find("Start Winter").onClick.Invoke();
        Assert.Contains(Managers.director.events, e => e.type == DirectorEvent.Type.StartSeason && e.season == Season.Winter);

        // Timescale sets 2; P then pauses to 0, and a second P restores 1, not the 2 set just
        // before.
        Find("Timescale").onClick.Invoke();
        Assert.Equal(2f, Time.timeScale);
        GameBoot.Press(KeyCode.P);
        Assert.Equal(0f, Time.timeScale);
        GameBoot.Press(KeyCode.P);
        Assert.Equal(1f, Time.timeScale);

        // Saves opens the slot panel; slot 1 must write its file under the data path within 5
        // seconds.
        Find("Saves").onClick.Invoke();
        tools.savesPanel.GetComponentsInChildren<Button>().First(b => b.name == "SAVE SLOT1").onClick.Invoke();
        Assert.True(GameBoot.RunUntil(() => File.Exists(Path.Combine(dataPath, "storage_v34_SLOT1.dat")), 5f));

        // Once the panel has been opened, Alpha1 moves the camera to x 0 and U clears the camera's
        // target.
        GameBoot.Press(KeyCode.Alpha1);
        Assert.Equal(0f, Camera.main.transform.position.x);
        GameBoot.Press(KeyCode.U);
        Assert.Null(Camera.main.GetComponent<MainCamera>().cameraTarget);

        Find("Control Last Spawn").onClick.Invoke();
        Find("Actions").onClick.Invoke();
        int boats = Object.FindObjectsOfType<Boat>().Length;
        // The ruler must land at the beach position plus 9 times the beach's x scale, to one
        // decimal; every portal then reads Cliff, and one more Boat must appear within 3 seconds.
        Find("Teleport To Beach").onClick.Invoke();
        EngineHost.Step();
        var beach = Object.FindObjectOfType<Beach>();
        Assert.Equal(beach.transform.position.x + 9f * beach.transform.localScale.x, Managers.kingdom.player.transform.position.x, 1);
        Assert.All(Object.FindObjectsOfType<Portal>(), p => Assert.Equal(Portal.Type.Cliff, p.type));
        Assert.True(GameBoot.RunUntil(() => Object.FindObjectsOfType<Boat>().Length == boats + 1, 3f));

        // An empty slot in the spawn list gets no button and stops no panel.
        tools.spawnablePrefabs.Add(null);
        // Instantiating a copy of the tools runs its setup again with the null entry in the spawn
        // list.
        Object.Instantiate(tools);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void TheArrowKeysReachEveryEntryOfTheDebugPanelsListsAndReturnTakesIt()
    {
        var dataPath = GameBoot.Play();
        for (int i = 0; i < 7; i++) {
            GameBoot.Press(KeyCode.F1);
        }
        // From the first action left to the panel buttons, up to Spawn; its second entry.
        foreach (var key in new[] { KeyCode.LeftArrow, KeyCode.UpArrow, KeyCode.Return, KeyCode.DownArrow, KeyCode.Return }) {
            GameBoot.Press(key);
        }
        // The second entry of the spawn list must have spawned the Ogre boss.
        Assert.Contains(Object.FindObjectsOfType<Boss>(), b => b.name == "Ogre(Clone)");

        // Left to the panel buttons, up to Blender; its second weather.
        foreach (var key in new[] { KeyCode.LeftArrow, KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.Return, KeyCode.DownArrow, KeyCode.Return }) {
            GameBoot.Press(key);
        }
        // The second entry of the blender list must have made Autumn Clear Day the current
        // weather.
        Assert.Equal("Autumn Clear Day", Weather().name);

        // Left to the panel buttons, up to Saves; SAVE SLOT2.
        foreach (var key in new[] { KeyCode.LeftArrow, KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.Return, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return }) {
            GameBoot.Press(key);
        }
        // Two steps down in the saves list must have written the slot 2 file.
        Assert.True(GameBoot.RunUntil(() => File.Exists(Path.Combine(dataPath, "storage_v34_SLOT2.dat")), 5f));
    }
}
