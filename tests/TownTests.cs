/*
 * Each test boots a new game with Boot and then plays only through keyboard input and the debug
 * panel. RideTo moves the player to an x position, and PayAt and DropCoinAt hold or tap the pay
 * key there. Recruit, Promote and BuildCastle chain these into the steps that turn beggars into
 * peasants, tools into roles and the campfire into a castle. Fixed positions such as the shops at
 * 4 and -4 and the walls at 9 and -9 are ones the generated level provides, as test C checks.
 * SkipHours moves the clock through the debug panel, and each test ends by asserting that no
 * exception was logged.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using Object = UnityEngine.Object;

/// <summary>
/// Jobs 26-33: beggars, tools, the town, workers, the forest, archers, farming and knights, played
/// from a new game with the keyboard (and the debug panel's buttons for coins and skipping the
/// tutorial).
/// </summary>
public class TownTests
{
    readonly ITestOutputHelper _out;
    public TownTests(ITestOutputHelper o) { _out = o; }

    /// <summary>
    /// Player, Tools and X read through the current managers on every access, so they stay valid
    /// after a new boot replaces the objects.
    /// </summary>
    static Player Player { get { return Managers.kingdom.player; } }
    static DebugTools Tools { get { return Object.FindObjectOfType<DebugTools>(); } }
    static float X { get { return Player.transform.position.x; } }

    /// <summary>A new game, the intro ended by riding to the campfire, which starts the clock.</summary>
    static void Boot(bool skipTutorial = true)
    {
        GameBoot.Start();
        Assert.True(GameBoot.RunUntil(() => Managers.game != null && Managers.game.state == Game.State.Intro, 60));
        // Six seconds pass in the intro before the ride, and play must begin within 10 s of
        // arriving.
        EngineHost.Run(6f);
        RideTo(1f);
        Assert.True(GameBoot.RunUntil(GameBoot.InPlay, 10));
        if (skipTutorial)
        {
            // The debug buttons complete the tutorial and give coins twice, so most tests start
            // with money and no tutorial steps.
            Tools.OnButtonCompleteTutorial();
            Tools.OnButtonGiveCoins();
            Tools.OnButtonGiveCoins();
        }
    }

    static void RideTo(float x)
    {
        // Targets more than 8 units away are approached at a gallop with shift held, stopping once
        // within 4 units, then settling for 1.5 s. From x = 20 to x = 0, for example, the gallop
        // ends once X drops below 4.
        if (Mathf.Abs(X - x) > 8f)
        {
            bool right = X < x;
            EngineHost.SetKey(right ? KeyCode.RightArrow : KeyCode.LeftArrow, true);
            EngineHost.SetKey(KeyCode.LeftShift, true);
            GameBoot.RunUntil(() => right ? X > x - 4f : X < x + 4f, 120);
            EngineHost.SetKey(KeyCode.LeftShift, false);
            EngineHost.SetKey(right ? KeyCode.RightArrow : KeyCode.LeftArrow, false);
            EngineHost.Run(1.5f);
        }
        // Up to four walking legs then close the gap to within 0.3 units. Each is released once X
        // comes within 0.15 of the target and is followed by a half-second settle. RunUntil's
        // result is ignored, so a ride that falls short fails at the caller's next assertion, not
        // here.
        for (int i = 0; i < 4 && Mathf.Abs(X - x) > 0.3f; i++)
        {
            bool right = X < x;
            EngineHost.SetKey(right ? KeyCode.RightArrow : KeyCode.LeftArrow, true);
            GameBoot.RunUntil(() => right ? X > x - 0.15f : X < x + 0.15f, 120);
            EngineHost.SetKey(right ? KeyCode.RightArrow : KeyCode.LeftArrow, false);
            EngineHost.Run(0.5f);
        }
    }

    /// <summary>Rides to x and holds the pay key until one price is paid.</summary>
    static void PayAt(float x)
    {
        RideTo(x);
        GameBoot.Hold(KeyCode.DownArrow, 1.5f);
    }

    /// <summary>A tap of the pay key away from payables drops a coin.</summary>
    static void DropCoinAt(float x)
    {
        RideTo(x);
        GameBoot.Hold(KeyCode.DownArrow, 0.1f);
    }

    static T Nearest<T>(float x) where T : Component
    {
        // Sorts by horizontal distance only, and returns null when no object of that type exists.
        return Object.FindObjectsOfType<T>().OrderBy(c => Mathf.Abs(c.transform.position.x - x)).FirstOrDefault();
    }

    static int Count<T>() where T : Component
    {
        return Object.FindObjectsOfType<T>().Length;
    }

    static void SkipHours(int hours)
    {
        for (int i = 0; i < hours; i++)
        {
            Tools.OnButtonSkipHour();
            // Each skipped hour gets 0.2 s of engine time before the next.
            EngineHost.Run(0.2f);
        }
    }

    /// <summary>Drops a coin at the feet of the beggar nearest x until a beggar becomes a peasant.</summary>
    static void Recruit(float x)
    {
        int peasants = Managers.stats.GetInt(Stat.Peasants);
        // Each of up to four attempts drops a coin at the nearest beggar's current x and waits up
        // to 10 s for the peasant count to rise.
        for (int i = 0; i < 4 && Managers.stats.GetInt(Stat.Peasants) == peasants; i++)
        {
            DropCoinAt(Nearest<Beggar>(x).transform.position.x);
            GameBoot.RunUntil(() => Managers.stats.GetInt(Stat.Peasants) > peasants, 10);
        }
        Assert.True(Managers.stats.GetInt(Stat.Peasants) > peasants);
    }

    static void BuildCastle(int level)
    {
        // The castle level's enum value plus one is compared with the requested level. Each
        // payment at x = 0 first waits until there is no castle yet or the castle object is active
        // again, since it is inactive after an upgrade is paid, as test C observes.
        while (Managers.kingdom.castle == null || (int)Managers.kingdom.castle.level + 1 < level)
        {
            Assert.True(GameBoot.RunUntil(() => Managers.kingdom.castle == null || Managers.kingdom.castle.gameObject.activeSelf, 90));
            PayAt(0f);
        }
        // The last upgrade must also finish before returning, so callers see the built castle.
        Assert.True(GameBoot.RunUntil(() => Managers.kingdom.castle.gameObject.activeSelf, 90));
    }

    [Fact]
    public void A_CoinDroppedByABeggarMakesHimAPeasant()
    {
        // The tutorial stays on here. Riding to x = -12 passes over the starting coins, and the
        // test needs at least three before paying at the campfire.
        Boot(skipTutorial: false);
        RideTo(-12f);
        Assert.True(Player.coins >= 3);
        PayAt(0f);
        Assert.True(Managers.stats.GetBool(Stat.LitFire));
        int beggars = Managers.stats.GetInt(Stat.Beggars);

        // A coin dropped at x = -6, near a beggar, turns one beggar into the first peasant, and
        // the beggar count falls by one.
        DropCoinAt(-6f);

        Assert.True(GameBoot.RunUntil(() => Managers.stats.GetInt(Stat.Peasants) == 1, 20));
        Assert.Equal(beggars - 1, Managers.stats.GetInt(Stat.Beggars));
        Assert.Equal(1, Count<Peasant>());
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void B_BoughtToolsPromotePeasantsAndAHitDemotesThem()
    {
        Boot();
        PayAt(0f);
        Recruit(-8f);
        // Paying at x = 4 buys one bow from the bow shop, and the single peasant becomes an
        // archer, leaving no peasants.
        PayAt(4f);
        var shop = Nearest<PayableShop>(4f);
        Assert.Equal(Tags.ShopBow, shop.tag);
        Assert.Equal(1, shop.GetItemCount());
        Assert.Equal(1, Managers.stats.GetInt(Stat.BowsBought));

        Assert.True(GameBoot.RunUntil(() => Count<Archer>() == 1, 60));
        Assert.Equal(0, Count<Peasant>());

        var archer = Object.FindObjectOfType<Archer>();
        // One point of troll damage demotes the archer to a peasant, and his bow lies on the
        // ground, not picked up.
        archer.GetComponent<Damageable>().ReceiveDamage(1, Nearest<Beggar>(0f).gameObject, DamageSource.Troll);
        EngineHost.Run(0.5f);
        Assert.Equal(0, Count<Archer>());
        Assert.Equal(1, Count<Peasant>());
        Assert.Contains(Object.FindObjectsOfType<DroppableTool>(), t => t.CompareTag(Tags.Bow) && !t.pickedUp);
        Assert.Empty(EngineHost.Exceptions);
    }

    static Wall WallAt(float x)
    {
        // FindObjectsOfTypeAll also returns inactive objects, so a wall not yet built is still
        // found. Only walls that have a parent and lie within half a unit of x match.
        return Resources.FindObjectsOfTypeAll<Wall>().FirstOrDefault(w => w.transform.parent != null && Mathf.Abs(w.transform.position.x - x) < 0.5f);
    }

    static bool Built(Wall wall)
    {
        // A wall counts as built once it is active in the hierarchy.
        return wall != null && wall.gameObject.activeInHierarchy;
    }

    [Fact]
    public void C_TheCampfireGrowsIntoACastleAndWorkersBuildWallsThatMoveTheBorder()
    {
        Boot();
        PayAt(0f);
        // The first payment at the campfire makes Castle1, with the bow shop at x = 4 and the
        // hammer shop at x = -4.
        Assert.Equal(Castle.Level.Castle1, Managers.kingdom.castle.level);
        Assert.True(Managers.stats.GetBool(Stat.LitFire));
        Assert.NotNull(Nearest<PayableShop>(4f).CompareTag(Tags.ShopBow) ? Nearest<PayableShop>(4f) : null);
        Assert.True(Nearest<PayableShop>(-4f).CompareTag(Tags.ShopHammer));
        Recruit(-8f);
        // A second payment at x = 0 starts an upgrade, and 10 s later the castle object is
        // inactive; the hammer at -4 then gives a worker.
        PayAt(0f);
        EngineHost.Run(10f);
        Assert.False(Managers.kingdom.castle.gameObject.activeSelf);
        PayAt(-4f);
        Assert.True(GameBoot.RunUntil(() => Count<Worker>() == 1, 60));

        // Castle level 3 adds the scythe shop, builds the free wall and leaves no wall foundation
        // within 12 units of the centre.
        BuildCastle(3);
        Assert.Contains(Object.FindObjectsOfType<PayableShop>(), s => s.CompareTag(Tags.ShopScythe));
        Assert.DoesNotContain(GameObject.FindGameObjectsWithTag(Tags.WallFoundation), f => Mathf.Abs(f.transform.position.x) < 12f);
        Assert.True(Managers.stats.GetBool(Stat.FreeWallBuilt));
        // Level 4 adds two workshops and a banker, level 5 raises the walls at ±9 to level 3, and
        // level 6 adds two shield shops that accept payment.
        BuildCastle(4);
        Assert.Equal(2, Count<PayableWorkshop>());
        Assert.Equal(1, Count<Banker>());
        BuildCastle(5);
        Assert.Equal(3, WallAt(-9f).level);
        Assert.Equal(3, WallAt(9f).level);
        BuildCastle(6);
        var shields = Object.FindObjectsOfType<PayableShield>();
        Assert.Equal(2, shields.Length);
        Assert.All(shields, s => Assert.True(s.CanPay()));

        Assert.True(GameBoot.RunUntil(() => Built(WallAt(-9f)) && Built(WallAt(9f)), 60));
        // Paying at the foundation at x = 17 counts one wall built. Once it stands, the right
        // border is at 17 and its banner 3 units further out, at 20.
        PayAt(17f);
        Assert.Equal(1, Managers.stats.GetInt(Stat.WallsBuilt));
        Assert.True(GameBoot.RunUntil(() => Built(WallAt(17f)), 60));
        Assert.True(GameBoot.RunUntil(() => Managers.kingdom.borderBanner.right != null, 10));
        Assert.Equal(17f, Managers.kingdom.border.right, 1);
        Assert.Equal(20f, Managers.kingdom.borderBanner.right.transform.position.x, 1);
        Assert.Empty(EngineHost.Exceptions);
    }

    /// <summary>Castle 1, a peasant from the beggar nearest beggarX, and a tool from the shop at shopX.</summary>
    void Promote(float beggarX, float shopX)
    {
        Recruit(beggarX);
        PayAt(shopX);
    }

    [Fact]
    public void D_WorkersAreGivenTheWorkBuildAndRepairAndShelterAtNight()
    {
        Boot();
        Recruit(-8f);
        Recruit(-8f);
        // With two peasants recruited, paying at the campfire and at the foundations at -9 and 9
        // counts two walls, and two hammers bought at -4 give two workers.
        PayAt(0f);
        PayAt(-9f);
        PayAt(9f);
        Assert.Equal(2, Managers.stats.GetInt(Stat.WallsBuilt));
        PayAt(-4f);
        PayAt(-4f);
        Assert.True(GameBoot.RunUntil(() => Count<Worker>() == 2, 60));

        Assert.True(GameBoot.RunUntil(() => Built(WallAt(-9f)) && Built(WallAt(9f)), 60));

        // Once the kingdom is safe, a weak troll spawned at x = -14, outside the left wall,
        // damages it. After the troll is removed, the workers repair the wall to its initial hit
        // points.
        Assert.True(GameBoot.RunUntil(() => Managers.kingdom.isSafe, 60));
        var wall = WallAt(-9f).GetComponent<Damageable>();
        var troll = Pool.Spawn(Managers.enemies.GetPrefab(EnemyType.TrollWeak), new Vector3(-14f, 0.5f, 0f), Quaternion.identity, Managers.world.gameLayer);
        Assert.True(GameBoot.RunUntil(() => wall.hitPoints < wall.initialHitPoints, 30));
        Pool.Despawn(troll.gameObject);
        Assert.True(GameBoot.RunUntil(() => wall.hitPoints >= wall.initialHitPoints, 60));

        // Skips enough whole hours to pass 20.5. At currentTime 9.3, ceil(11.2) gives 12 hours,
        // ending at 21.3, which must be night.
        SkipHours(Mathf.CeilToInt(20.5f - Managers.director.currentTime));
        Assert.False(Managers.kingdom.isDaytime);
        EngineHost.Run(10f);
        // At night every worker stays within 3 units of the borders.
        Assert.All(Object.FindObjectsOfType<Worker>(), w => Assert.InRange(w.transform.position.x, Managers.kingdom.border.left - 3f, Managers.kingdom.border.right + 3f));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void E_AWorkerChopsAMarkedTreeForCoinsTheForestShrinksAndGrassGrows()
    {
        Boot();
        PayAt(0f);
        Promote(-8f, -4f);
        Assert.True(GameBoot.RunUntil(() => Count<Worker>() == 1, 60));
        // The tree chosen is the one nearest the closest forest's right edge, and it must lie
        // within 2 units past it.
        float edge = Managers.kingdom.closestForest.right;
        int cleared = Managers.stats.GetInt(Stat.ClearedLand);
        var tree = Nearest<PayableTree>(edge);
        float x = tree.transform.position.x;
        Assert.InRange(x, edge, edge + 2f);

        // Paying at the tree marks it. The player then rides 4 units left, and the tree object
        // must be destroyed within 150 s.
        PayAt(x);
        Assert.True(tree.GetComponent<WorkableTree>().IsMarked());
        RideTo(x - 4f);
        Assert.True(GameBoot.RunUntil(() => tree == null, 150));
        var worker = Object.FindObjectOfType<Worker>();
        // The chopping pays out either into the worker's wallet or as coins dropped within 4 units
        // of the tree.
        Assert.True(worker.GetComponent<Wallet>().coins > 0 || Object.FindObjectsOfType<Coin>().Any(c => Mathf.Abs(c.transform.position.x - x) < 4f));
        // Clearing moves the forest's right edge past its old value, adds to the cleared-land
        // stat, and grass later grows within half a unit of the tree's spot.
        Assert.True(Managers.kingdom.closestForest.right > edge);
        Assert.True(Managers.stats.GetInt(Stat.ClearedLand) > cleared);
        Assert.True(GameBoot.RunUntil(() => Object.FindObjectsOfType<Grass>().Any(g => Mathf.Abs(g.transform.position.x - x) < 0.5f), 40));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void G_AFarmerWorksAPlotAndHarvestsCoins()
    {
        Boot();
        RideTo(-12f);
        PayAt(0f);
        Promote(-8f, -4f);
        Assert.True(GameBoot.RunUntil(() => Count<Worker>() == 1, 60));
        BuildCastle(3);
        // After castle level 3, paying at x = 6.5 turns a second peasant into a farmer, and the
        // level has two farm plots.
        Promote(-8f, 6.5f);
        Assert.True(GameBoot.RunUntil(() => Count<Farmer>() == 1, 60));
        var farmer = Object.FindObjectOfType<Farmer>();
        var plots = Object.FindObjectsOfType<Farmland>();
        Assert.Equal(2, plots.Length);

        int coins = farmer.GetComponent<Wallet>().coins;
        // The farmer's wallet must grow within 90 s, and he must then stand within half a plot
        // width plus half a unit of some plot's centre.
        Assert.True(GameBoot.RunUntil(() => farmer.GetComponent<Wallet>().coins > coins, 90));
        Assert.Contains(plots, p => Mathf.Abs(p.transform.position.x - farmer.transform.position.x) <= p.width / 2f + 0.5f);

        // After the same skip past 20.5 as test D and 15 s more, the farmer is within 3 units of
        // the borders.
        SkipHours(Mathf.CeilToInt(20.5f - Managers.director.currentTime));
        EngineHost.Run(15f);
        Assert.InRange(farmer.transform.position.x, Managers.kingdom.border.left - 3f, Managers.kingdom.border.right + 3f);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void F_ArchersHuntByDayAndGuardTheWallsAndTowersAtNight()
    {
        Boot();
        Recruit(-8f);
        Recruit(-8f);
        // A third peasant comes from the beggar nearest x = 26. Two bows, a hammer and a payment
        // at -11 follow, leaving two archers.
        Recruit(26f);
        PayAt(0f);
        PayAt(4f);
        PayAt(4f);
        PayAt(-4f);
        PayAt(-11f);
        Assert.True(GameBoot.RunUntil(() => Count<Archer>() == 2, 60));
        // Wherever the level put the clearing, a deer comes within the hunters' patrol.
        var deer = Object.FindObjectsOfType<Deer>().First();
        deer.transform.position = new Vector3(Managers.kingdom.border.right + 8f, deer.transform.position.y, deer.transform.position.z);
        // A hunt counts once the deer dies, and the dead deer's object is deactivated within 10 s.
        Assert.True(GameBoot.RunUntil(() => Managers.stats.GetInt(Stat.HuntedDeers) > 0, 120));
        var dead = Object.FindObjectsOfType<Deer>().First(d => d.GetComponent<Damageable>().isDead);
        Assert.True(GameBoot.RunUntil(() => !dead.gameObject.activeSelf, 10));

        // A guard slot must exist before the skip to night. At night one archer stands on it,
        // within 0.1 units, and the other stays within 3.5 units of either border.
        Assert.True(GameBoot.RunUntil(() => Object.FindObjectOfType<GuardSlot>() != null, 90));
        SkipHours(Mathf.CeilToInt(20.5f - Managers.director.currentTime));
        var slot = Object.FindObjectOfType<GuardSlot>();
        Assert.True(GameBoot.RunUntil(() => slot.archer != null && (slot.archer.transform.position - slot.transform.position).magnitude < 0.1f, 60));
        var other = Object.FindObjectsOfType<Archer>().Single(a => a != slot.archer);
        Assert.True(GameBoot.RunUntil(() => Mathf.Abs(other.transform.position.x - Managers.kingdom.border.left) < 3.5f || Mathf.Abs(other.transform.position.x - Managers.kingdom.border.right) < 3.5f, 30));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void H_AShieldMakesAKnightArchersJoinHimAndTheBorderBannerSendsHimToCharge()
    {
        Boot();
        Recruit(-8f);
        Recruit(-8f);
        PayAt(0f);
        PayAt(-4f);
        PayAt(-17f);
        BuildCastle(6);
        // Paying at the shield shop at x = -2.5 fills it. A peasant then takes the shield and
        // becomes a knight on the left side, and the shop reports Taken.
        PayAt(-2.5f);
        var shop = Nearest<PayableShield>(-2.5f);
        Assert.NotEqual(PayableShield.Status.Empty, shop.status);
        Assert.True(GameBoot.RunUntil(() => Count<Knight>() == 1, 60));
        var knight = Object.FindObjectOfType<Knight>();
        Assert.Equal(PayableShield.Status.Taken, shop.status);
        Assert.Equal(Side.Left, knight.side);

        // Two more peasants from near x = 26 buy two bows, and the new archers join the knight.
        Recruit(26f);
        Recruit(26f);
        PayAt(4f);
        PayAt(4f);
        Assert.True(GameBoot.RunUntil(() => knight.numArchers > 0, 60));
        Assert.True(GameBoot.RunUntil(() => Managers.kingdom.borderBanner.left != null, 60));
        var banner = Managers.kingdom.borderBanner.left;
        if (!Managers.kingdom.isDaytime)
            SkipHours(Mathf.CeilToInt(31f - Managers.director.currentTime) % 24);
        Assert.True(GameBoot.RunUntil(() => knight.CanCharge(), 30));
        // Paying at the left border banner orders the charge: the knight holds fire and rides more
        // than 5 units past the banner to the left.
        PayAt(banner.transform.position.x);
        Assert.True(knight.holdFire);
        Assert.True(GameBoot.RunUntil(() => knight.transform.position.x < banner.transform.position.x - 5f, 30));
        Assert.Empty(EngineHost.Exceptions);
    }
}
