/*
 * Drives Damageable, Scanner and EnemyManager directly on objects made in a reset engine host,
 * with no level loaded. The last test is the exception: it boots the game because it needs a level
 * config. Each test builds what it needs through small helpers and checks only outcomes the code
 * exposes: hit points and event order, sorted scanner names, and enemy counts by type. Positions
 * and curve values are picked so that every expected count can be traced by hand.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Hits and deaths (Damageable), what a Scanner sees around its origin, and how many enemies a
/// wave gives for a day (EnemyManager with its Wave curves).
/// </summary>
public class CombatTests
{
    /// <summary>A fresh engine and an object with a Damageable, enabled as a spawn is, once its inspector values are set.</summary>
    static Damageable NewDamageable(int hitPoints, params DamageSource[] immuneTo)
    {
        // Reset first, so the new object lives in a fresh engine and nothing from an earlier test
        // is in the scene.
        EngineHost.Reset(0);
        var go = new GameObject("Target");
        // Inactive while its fields are set, so turning it on at the end starts the Damageable
        // from initialHitPoints and immuneTo; the first test shows a later off-and-on cycle
        // restoring both.
        go.SetActive(false);
        var damageable = go.AddComponent<Damageable>();
        damageable.initialHitPoints = hitPoints;
        // Copied into a new list; with no sources given the list is empty and every source can
        // hurt the target.
        damageable.immuneTo = new List<DamageSource>(immuneTo);
        go.SetActive(true);
        return damageable;
    }

    [Fact]
    public void AHitCountsOnlyFromASourceNotImmuneToAndNotWhileInvulnerable_ASpawnBringsBackTheInspectorsImmunities()
    {
        // Trace with 10 hit points and Arrow immunity: Arrow 3 leaves 10, Troll 3 gives 7, an
        // invulnerable Troll hit leaves 7; after the swap Troll 2 leaves 7 and Arrow 2 gives 5.
        var target = NewDamageable(10, DamageSource.Arrow);
        var attacker = new GameObject("Attacker");
        int hits = 0;
        // Counts only hits that land: the final 2 shows that ignored and invulnerable hits raise
        // no OnReceiveDamage.
        target.OnReceiveDamage += (damage, damager, source) => hits++;

        target.ReceiveDamage(3, attacker, DamageSource.Arrow);
        Assert.Equal(10, target.hitPoints);
        target.ReceiveDamage(3, attacker, DamageSource.Troll);
        Assert.Equal(7, target.hitPoints);

        target.invulnerable = true;
        target.ReceiveDamage(3, attacker, DamageSource.Troll);
        Assert.Equal(7, target.hitPoints);
        target.invulnerable = false;

        // Runtime changes to the immunities, which the reactivation below throws away.
        target.DisableDamagedBy(DamageSource.Troll);
        target.EnableDamagedBy(DamageSource.Arrow);
        target.ReceiveDamage(2, attacker, DamageSource.Troll);
        Assert.Equal(7, target.hitPoints);
        target.ReceiveDamage(2, attacker, DamageSource.Arrow);
        Assert.Equal(5, target.hitPoints);
        Assert.Equal(2, hits);

        // Back from the pool: full hit points, and the inspector's immunities instead of the changed ones.
        target.gameObject.SetActive(false);
        target.gameObject.SetActive(true);
        Assert.Equal(10, target.hitPoints);
        // Arrow is ignored again and Troll lands (10 to 9), so the inspector's list is back in
        // force.
        target.ReceiveDamage(1, attacker, DamageSource.Arrow);
        Assert.Equal(10, target.hitPoints);
        target.ReceiveDamage(1, attacker, DamageSource.Troll);
        Assert.Equal(9, target.hitPoints);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void TheHitThatEndsTheHitPointsRaisesOnDeathOnceWithItsDamager_AfterOnReceiveDamage()
    {
        // Trace with 5 hit points: First hits for 3 (2 left), Killer hits for 10 and hit points
        // stop at 0 rather than going negative, and Late's hit adds nothing to the log.
        var target = NewDamageable(5);
        var first = new GameObject("First");
        var killer = new GameObject("Killer");
        var late = new GameObject("Late");
        var events = new List<string>();
        // Reads hitPoints when the event is raised, so each entry shows the value after the hit
        // has been applied.
        target.OnReceiveDamage += (damage, damager, source) => events.Add("hit " + damager.name + " " + target.hitPoints);
        target.OnDeath += dead => events.Add("death " + dead.name);

        target.ReceiveDamage(3, first, DamageSource.Troll);
        Assert.False(target.isDead);
        target.ReceiveDamage(10, killer, DamageSource.Troll);
        target.ReceiveDamage(10, late, DamageSource.Troll);

        Assert.True(target.isDead);
        Assert.Equal(0, target.hitPoints);
        // The order shows the killing hit is reported before the death, and the death entry names
        // Killer, so OnDeath passes the damager, not the target.
        Assert.Equal(new[] { "hit First 2", "hit Killer 0", "death Killer" }, events);
    }

    /// <summary>A body on the layer with a small box collider at x.</summary>
    static GameObject Body(string name, float x, int layer, string tag = "Untagged", Transform parent = null)
    {
        var go = new GameObject(name);
        go.layer = layer;
        go.tag = tag;
        // With a null parent the body stays at the root; position is the world position and is set
        // after parenting, so x holds wherever the parent is.
        go.transform.SetParent(parent, false);
        go.transform.position = new Vector3(x, 0f, 0f);
        // The box reaches 0.1 either side of x; the scanner tests place bodies so this margin
        // never moves one across a range edge.
        go.AddComponent<BoxCollider2D>().size = new Vector2(0.2f, 0.2f);
        return go;
    }

    static string[] Names(Scanner scanner)
    {
        // Sorted, so the assertions do not depend on the order GetAll returns.
        return scanner.GetAll().Select(g => g.name).OrderBy(n => n).ToArray();
    }

    [Fact]
    public void AScannerSeesItsRangeInFrontAndItsRangeBehindOnTheSideItFaces()
    {
        EngineHost.Reset(0);
        const int layer = 9;
        var origin = new GameObject("Origin");
        // A negative x scale makes the origin face toward negative x, as the first assertion
        // shows.
        origin.transform.localScale = new Vector3(-1f, 1f, 1f);
        // Facing left with 3 ahead and 1 behind, the seen x runs from -3 to 1. NearLeft (-2.8) and
        // NearRight (0.8) are in, while FarLeft (-3.3) and FarRight (1.3) are out. OtherLayer
        // fails the layer mask, and High, two units up, is not seen.
        Body("FarLeft", -3.3f, layer);
        Body("NearLeft", -2.8f, layer);
        Body("NearRight", 0.8f, layer);
        Body("FarRight", 1.3f, layer);
        Body("OtherLayer", -1f, layer + 1);
        Body("High", -1f, layer).transform.position = new Vector3(-1f, 2f, 0f);
        // 1 << layer is a mask with only layer 9, so OtherLayer on 10 is never seen; 3 is the
        // range in front.
        var scanner = new Scanner(origin.transform, 1 << layer, 3f);
        scanner.rangeBehind = 1f;

        Assert.Equal(new[] { "NearLeft", "NearRight" }, Names(scanner));

        // Facing right the window is -1 to 3, which takes NearRight and FarRight; the bodies at -1
        // are excluded by layer and height, and NearLeft lies beyond 1 behind.
        origin.transform.localScale = Vector3.one;
        Assert.Equal(new[] { "FarRight", "NearRight" }, Names(scanner));

        // A negative range behind moves the near edge 1 unit ahead of the origin, so NearRight at
        // 0.8 drops out and only FarRight at 1.3 stays.
        scanner.rangeBehind = -1f;
        Assert.Equal(new[] { "FarRight" }, Names(scanner));
    }

    [Fact]
    public void AScannerWithTagsFindsOnlyTaggedBodiesOrTaggedPartsAndNeverItsOrigin()
    {
        EngineHost.Reset(0);
        const int layer = 9;
        // The origin is itself on the layer, in range and tagged Troll, yet no result below
        // includes it.
        var origin = Body("Origin", 0f, layer, Tags.Troll);
        var troll = Body("Troll", 1f, layer, Tags.Troll);
        Body("TrollArm", 1.2f, layer, "Untagged", troll.transform);
        Body("Deer", -1f, layer);
        var cart = Body("Cart", 2f, layer);
        Body("Rider", 2f, layer, Tags.Troll, cart.transform);
        var scanner = new Scanner(origin.transform, 1 << layer, 3f);

        // Untagged, only top-level bodies are named: the children TrollArm and Rider do not appear
        // under their own names.
        Assert.Equal(new[] { "Cart", "Deer", "Troll" }, Names(scanner));

        scanner.SetTags(Tags.Troll, Tags.Ogre);
        // With tags, the tagged child Rider is found though its parent Cart is not, Troll is found
        // once, and the untagged Deer drops out; Ogre matches nothing here.
        Assert.Equal(new[] { "Rider", "Troll" }, Names(scanner));

        // SetTags with no arguments goes back to the untagged result of three bodies.
        scanner.SetTags();
        Assert.Equal(3, scanner.GetAll().Count);
    }

    static AnimationCurve Flat(float value)
    {
        // Constant from time 0 to 1; the tests evaluate it at later days and expect the same
        // value.
        return AnimationCurve.Linear(0f, value, 1f, value);
    }

    static int Count(ICollection<EnemyBlueprint> enemies, params EnemyType[] types)
    {
        return enemies.Count(e => types.Contains(e.type));
    }

    [Fact]
    public void AWaveGivesTheRoundedCountsItsCurvesGiveForTheDay_AsOneNewWaveOfItsType()
    {
        EngineHost.Reset(0);
        var manager = new GameObject("Enemies").AddComponent<EnemyManager>();
        var wave = ScriptableObject.CreateInstance<Wave>();
        // Day 1 and day 8 traces: trolls (2 + day) give 3 and 10; tough trolls 1.4 round to 1;
        // squids give -2.4 (none) and 1.8 (2); bosses give 0.2 (none) and 1.6 (2).
        wave.numTrolls = AnimationCurve.Linear(0f, 2f, 10f, 12f);
        wave.numToughTrolls = Flat(1.4f);
        wave.numSquids = AnimationCurve.Linear(0f, -3f, 10f, 3f);
        wave.numBosses = AnimationCurve.Linear(0f, 0f, 10f, 2f);
        // A null curve gives no killer bosses rather than an error, as the zero count on day 8
        // shows.
        wave.numKillerBosses = null;
        wave.bossWave = true;

        // false leaves out the level's timed multiplier, so the counts come straight from the
        // curves.
        var early = manager.GetEnemies(wave, 1, false);
        var late = manager.GetEnemies(wave, 8, false);

        Assert.Equal(3, Count(early, EnemyType.TrollWeak, EnemyType.TrollMedium));
        Assert.Equal(1, Count(early, EnemyType.ToughTroll));
        Assert.Equal(0, Count(early, EnemyType.Squid));
        Assert.Equal(0, Count(early, EnemyType.Boss));
        // Day 1 totals 3 trolls plus 1 tough troll, making 4; day 8 totals 10 + 1 + 2 + 2, making
        // 15.
        Assert.Equal(4, early.Count);

        Assert.Equal(10, Count(late, EnemyType.TrollWeak, EnemyType.TrollMedium));
        Assert.Equal(1, Count(late, EnemyType.ToughTroll));
        Assert.Equal(2, Count(late, EnemyType.Squid));
        Assert.Equal(2, Count(late, EnemyType.Boss));
        Assert.Equal(0, Count(late, EnemyType.KillerBoss));
        Assert.Equal(15, late.Count);

        // bossWave marks every blueprint as BossWave; one call shares a single waveID, and a
        // second call gets a new one.
        Assert.All(late, e => Assert.Equal(WaveType.BossWave, e.waveType));
        Assert.Single(late.Select(e => e.waveID).Distinct());
        Assert.NotEqual(early.First().waveID, late.First().waveID);
        // A null wave gives an empty collection, not an exception.
        Assert.Empty(manager.GetEnemies(null, 8, false));
    }

    [Fact]
    public void TheLevelsTimedMultiplierRampsOverItsDaysAndScalesEveryCountButTheBosses()
    {
        GameBoot.Start();
        // RunUntil returns false if the condition never holds, so Assert.True turns a stall into a
        // failure.
        Assert.True(GameBoot.RunUntil(() => Managers.game != null && Managers.game.state == Game.State.Intro));
        var config = Managers.game.currentLevelConfig;
        config.waveTimedMultiplier = 3f;
        // Multiplier 3 is reached over days 4 to 8. For trolls from Flat(2): day 4 gives 2 (x1),
        // day 6 gives 4 (x2, halfway), day 20 gives 6 (x3, held past 8), and unscaled gives 2.
        // Squids likewise go 1, 2, 3, 1.
        config.waveMultiplierTimeframe = new IntRange(4, 8);
        config.waveBoatMultiplier = 5f;
        // With no boat, the boat multiplier of 5 shows in none of the counts below.
        Assert.Null(Managers.kingdom.boat);
        var wave = ScriptableObject.CreateInstance<Wave>();
        wave.numTrolls = Flat(2f);
        wave.numSquids = Flat(1f);
        wave.numBosses = Flat(1f);
        wave.numKillerBosses = Flat(1f);

        var before = Managers.enemies.GetEnemies(wave, 4, true);
        var midway = Managers.enemies.GetEnemies(wave, 6, true);
        var after = Managers.enemies.GetEnemies(wave, 20, true);
        var unscaled = Managers.enemies.GetEnemies(wave, 20, false);

        Assert.Equal(new[] { 2, 4, 6, 2 }, new[] { before, midway, after, unscaled }.Select(w => Count(w, EnemyType.TrollWeak, EnemyType.TrollMedium)));
        Assert.Equal(new[] { 1, 2, 3, 1 }, new[] { before, midway, after, unscaled }.Select(w => Count(w, EnemyType.Squid)));
        // Bosses and killer bosses stay at 1 in every case, so the multiplier leaves them out.
        Assert.All(new[] { before, midway, after, unscaled }, w => Assert.Equal(1, Count(w, EnemyType.Boss)));
        Assert.All(new[] { before, midway, after, unscaled }, w => Assert.Equal(1, Count(w, EnemyType.KillerBoss)));
    }
}
