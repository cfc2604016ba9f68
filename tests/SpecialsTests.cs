using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 34–40: statues, hermits, income, the dog, the catapult, teleporters and the seasonal
/// content, played from a new game with the keyboard.
/// </summary>
public class SpecialsTests
{
    static Player Ruler { get { return Managers.kingdom.player; } }

    /// <summary>A new game, the intro skipped by holding the pay key, in play.</summary>
    static void Boot()
    {
        GameBoot.Play();
        Assert.True(Managers.tutorial.isCompleted);
        EngineHost.Run(1f);
    }

    static void RideTo(float x)
    {
        RideTo(() => x);
    }

    /// <summary>Walks the ruler to a place, which may move, and stops there.</summary>
    static void RideTo(System.Func<float> x)
    {
        for (int i = 0; i < 4; i++)
        {
            var key = Ruler.transform.position.x < x() ? KeyCode.RightArrow : KeyCode.LeftArrow;
            EngineHost.SetKey(key, true);
            // A long way: gallop.
            bool gallop = Mathf.Abs(Ruler.transform.position.x - x()) > 20f;
            EngineHost.Step();
            EngineHost.SetKey(KeyCode.LeftShift, gallop);
            GameBoot.RunUntil(() => key == KeyCode.RightArrow ? Ruler.transform.position.x > x() - (gallop ? 3f : 0.2f) : Ruler.transform.position.x < x() + (gallop ? 3f : 0.2f), 120);
            EngineHost.SetKey(KeyCode.LeftShift, false);
            EngineHost.SetKey(key, false);
            EngineHost.Run(0.5f);
            if (Mathf.Abs(Ruler.transform.position.x - x()) < 0.4f)
                return;
        }
    }

    static void RideTo(Component target)
    {
        RideTo(() => target.transform.position.x);
    }

    /// <summary>Holds the pay key until the condition holds.</summary>
    static bool PayUntil(System.Func<bool> condition, float seconds = 10f)
    {
        EngineHost.SetKey(KeyCode.DownArrow, true);
        bool done = GameBoot.RunUntil(condition, seconds);
        EngineHost.SetKey(KeyCode.DownArrow, false);
        EngineHost.Step();
        return done;
    }

    static DebugTools Tools { get { return Object.FindObjectOfType<DebugTools>(); } }

    /// <summary>The debug tools' "give coins" button: ten coins.</summary>
    static void GiveCoins()
    {
        Tools.OnButtonGiveCoins();
    }

    static T Find<T>(System.Func<T, bool> match = null) where T : Object
    {
        return Object.FindObjectsOfType<T>().FirstOrDefault(t => match == null || match(t));
    }

    [Fact]
    public void AStatueTakesUpToThreeChargesThatDrainOverTheDaysWhileItsBuffIsOn()
    {
        Boot();
        var statue = Find<Statue>(s => s.deity == Statue.Deity.Worker);
        var wall = Object.Instantiate(Managers.holder.wallPrefabs[0]);
        Assert.False(wall.WorkAvailable());
        GiveCoins();
        RideTo(statue);
        int before = Ruler.coins;
        for (int i = 0; i < 3; i++)
        {
            var charge = statue.charges[i];
            Assert.True(PayUntil(() => charge.alpha > 0.99f));
        }
        Assert.False(statue.CanPay());
        Assert.Equal(before - 3 * statue.price, Ruler.coins);
        Assert.True(Managers.kingdom.workerStatueCharged);
        Assert.All(statue.charges, c => Assert.InRange(c.alpha, 0.99f, 1f));
        // Its buff: workers repair a wall above its initial hit points.
        Assert.True(wall.WorkAvailable());
        // An eighth of a day takes an eighth of the last charge.
        EngineHost.Run(Managers.director.secondsPerInGameHour * 3f);
        Assert.InRange(statue.charges[2].alpha, 0.85f, 0.9f);
        Assert.True(Managers.kingdom.workerStatueCharged);
        // The farmer's statue: a plot's harvest gives a coin more.
        var farmer = Find<Statue>(s => s.deity == Statue.Deity.Farmer);
        GiveCoins();
        RideTo(farmer);
        Assert.True(PayUntil(() => Managers.kingdom.farmerStatueCharged));
        var farmland = Find<Farmland>();
        Assert.Equal(farmland.coinsPerHarvest + farmland.statueBonusCoins, Enumerable.Range(0, farmland.workPerHarvest).Sum(i => farmland.Work()));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void AHermitFreedFromHisCabinAndCarriedToASiteBuildsHisBakery()
    {
        Boot();
        var cabin = Find<Cabin>(c => c.hermitPrefab.CompareTag(Tags.HermitBaker));
        GiveCoins();
        var site = Find<PayableUpgrade>(p => p.name.StartsWith("Hermit Site"));
        RideTo(site);
        // Without its hermit the site takes nothing.
        PayUntil(() => site == null, 3f);
        Assert.True(site != null);
        RideTo(cabin);
        Assert.True(PayUntil(() => Find<Hermit>() != null));
        // Saved and continued before he is carried, he is still out.
        Managers.saves.Save();
        EngineHost.Run(1f);
        GameBoot.Start(0, System.Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH"));
        Assert.True(GameBoot.RunUntil(GameBoot.InPlay, 60f));
        var hermit = Find<Hermit>();
        Assert.NotNull(hermit);
        site = Find<PayableUpgrade>(p => p.name.StartsWith("Hermit Site"));
        for (int i = 0; i < 3 && Ruler.passenger != hermit; i++)
        {
            RideTo(hermit);
            PayUntil(() => Ruler.passenger == hermit, 5f);
        }
        Assert.Equal(hermit, Ruler.passenger);
        RideTo(site);
        Assert.True(PayUntil(() => Find<Baker>() != null));
        Assert.Null(Ruler.passenger);
        Assert.True(GameBoot.RunUntil(() => Find<Beggar>(b => b.goingToBaker) != null, 30f));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void TheMerchantTheBankerAndAChestBringIncome()
    {
        Boot();
        GiveCoins();
        GiveCoins();
        float campfire = GameObject.FindGameObjectWithTag(Tags.Campfire).transform.position.x;
        RideTo(campfire);
        Assert.True(PayUntil(() => Managers.kingdom.castleBuilt));

        // The merchant walks in, and drops his cargo by the ruler in the safe kingdom.
        Assert.True(GameBoot.RunUntil(() => Find<Merchant>() != null, 5f));
        var merchant = Find<Merchant>();
        Assert.True(GameBoot.RunUntil(() => Mathf.Abs(merchant.transform.position.x - campfire) < 1.5f, 60f));
        Assert.True(Managers.kingdom.isSafe);
        int before = Ruler.coins + Object.FindObjectsOfType<Coin>().Length;
        Assert.True(GameBoot.RunUntil(() => Ruler.coins + Object.FindObjectsOfType<Coin>().Length >= before + merchant.numCoins, 10f));

        // Paid, he goes back to the spawner to restock.
        int spent = Managers.stats.GetInt(Stat.CoinsSpent);
        for (int i = 0; i < 20 && !merchant.CanPay(); i++)
            RideTo(merchant);
        PayUntil(() => Managers.stats.GetInt(Stat.CoinsSpent) > spent, 5f);
        Assert.Equal(spent + merchant.price, Managers.stats.GetInt(Stat.CoinsSpent));
        var spawner = Find<MerchantSpawner>();
        float distance = Mathf.Abs(merchant.transform.position.x - spawner.transform.position.x);
        EngineHost.Run(3f);
        Assert.True(Mathf.Abs(merchant.transform.position.x - spawner.transform.position.x) < distance - 1f);

        // The fourth castle brings the banker, who stashes the coins above ten.
        BuildCastle(Castle.Level.Castle4);
        var banker = Find<Banker>();
        Assert.NotNull(banker);
        GiveCoins();
        RideTo(banker);
        Assert.True(GameBoot.RunUntil(() => Ruler.coins == banker.keepCoins, 10f));
        int stash = Managers.stats.GetInt(Stat.BiggestStash);
        Assert.True(stash > 0);

        // A chest out in the land spills its coins to the ruler standing in it.
        var chest = Find<Chest>();
        before = Ruler.coins;
        RideTo(chest);
        Assert.True(GameBoot.RunUntil(() => Ruler.coins >= before + 10, 10f));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void TheFreedDogFollowsBarksAtEnemiesBoardsTheBoatAndComesToTheNextLand()
    {
        Boot();
        GiveCoins();
        var cage = Find<DogSpawn>();
        RideTo(cage);
        GameBoot.Press(KeyCode.DownArrow);
        Assert.True(GameBoot.RunUntil(() => Find<Dog>() != null, 5f));
        Assert.True(GameBoot.RunUntil(() => Ruler.dog != null, 20f));
        var dog = Ruler.dog;
        Color color = dog.color;
        RideTo(Ruler.transform.position.x + (Ruler.transform.position.x < 0 ? 20f : -20f));
        Assert.True(GameBoot.RunUntil(() => Mathf.Abs(dog.transform.position.x - Ruler.transform.position.x) < 3f, 15f));

        bool spawned = false;
        Managers.enemies.OnEnemiesSpawned += portal => spawned = true;
        Tools.OnButtonSpawnDebugWave();
        Assert.True(spawned);
        // A bark is two to four sounds from the dog half a second apart; a pant is one.
        Assert.True(GameBoot.RunUntil(() => Object.FindObjectsOfType<AudioEmitter>().Count(a => a.isPlaying && Mathf.Abs(a.transform.position.x - dog.transform.position.x) < 0.1f) >= 2, 20f));

        // The beach's payment sails the boat away; the dog jumps aboard after the ruler.
        var boat = Object.Instantiate(Resources.Load<Boat>("Prefabs/Objects/Boat"));
        boat.transform.position = new Vector3(Ruler.transform.position.x + 3f, 0f, 0f);
        boat.SailAway();
        Assert.True(GameBoot.RunUntil(() => dog.transform.IsChildOf(boat.transform), 15f));
        Managers.game.EndGame(Game.Result.Won);
        EngineHost.Run(8f);
        GameBoot.Press(KeyCode.DownArrow);
        Managers.game.menu.map.OnButtonAction();
        Assert.True(GameBoot.RunUntil(() => Managers.game.currentLand == Land.Two && (Managers.game.state == Game.State.Playing || Managers.game.state == Game.State.Intro), 60f));
        Assert.True(GameBoot.RunUntil(() => Ruler.dog != null, 20f));
        Assert.Equal(color, Ruler.dog.color);
        Assert.Empty(EngineHost.Exceptions);
    }

    static Troll SpawnTroll(float x, EnemyType type = EnemyType.TrollWeak)
    {
        return Pool.Spawn(Managers.enemies.GetPrefab(type), new Vector3(x, 0.5f, 0f), Quaternion.identity, Managers.world.gameLayer).GetComponent<Troll>();
    }

    static void BuildCastle(Castle.Level level)
    {
        RideTo(GameObject.FindGameObjectWithTag(Tags.Campfire).transform.position.x);
        if (!Managers.kingdom.castleBuilt)
            Assert.True(PayUntil(() => Managers.kingdom.castleBuilt));
        // Workers build the upgrades.
        if (level > Castle.Level.Castle1 && !Object.FindObjectsOfType<Worker>().Any())
        {
            HireWorker();
            RideTo(GameObject.FindGameObjectWithTag(Tags.Campfire).transform.position.x);
        }
        while (Managers.kingdom.castle.level < level)
        {
            var current = Managers.kingdom.castle.level;
            Assert.True(GameBoot.RunUntil(() => Managers.kingdom.castle.gameObject.activeSelf && Managers.kingdom.castle.GetComponent<PayableUpgrade>().CanPay(), 90f));
            Assert.True(PayUntil(() => Managers.kingdom.castle.level > current));
        }
    }

    /// <summary>A beggar made a peasant by a coin, and a hammer bought for him.</summary>
    static void HireWorker()
    {
        GiveCoins();
        var hammers = Find<PayableShop>(shop => shop.CompareTag(Tags.ShopHammer));
        Recruit(hammers.transform.position.x - 4f);
        RideTo(hammers);
        int workers = Object.FindObjectsOfType<Worker>().Length;
        PayUntil(() => Object.FindObjectsOfType<DroppableTool>().Any(), 5f);
        Assert.True(GameBoot.RunUntil(() => Object.FindObjectsOfType<Worker>().Length > workers, 60f));
    }

    /// <summary>A coin dropped by the beggar nearest x makes him a peasant.</summary>
    static void Recruit(float x)
    {
        int peasants = Managers.stats.GetInt(Stat.Peasants);
        var beggar = Object.FindObjectsOfType<Beggar>().OrderBy(b => Mathf.Abs(b.transform.position.x - x)).First();
        RideTo(beggar.transform.position.x + (Ruler.transform.position.x < beggar.transform.position.x ? -0.8f : 0.8f));
        GameBoot.Press(KeyCode.DownArrow);
        Assert.True(GameBoot.RunUntil(() => Managers.stats.GetInt(Stat.Peasants) > peasants, 20f));
    }

    [Fact]
    public void TheWorkshopsCatapultIsCrankedByWorkersFiresAtEnemiesAndLeavesAWreck()
    {
        Boot();
        GiveCoins();
        GiveCoins();
        BuildCastle(Castle.Level.Castle4);
        var workshop = Find<PayableWorkshop>(w => w.side == Side.Left);
        Assert.NotNull(workshop);

        // Two workers.
        if (Object.FindObjectsOfType<Worker>().Length < 2)
            HireWorker();

        // The outer wall's foundation puts the border further out, so the catapult has a way to go.
        GiveCoins();
        RideTo(Find<PayableUpgrade>(p => p.CompareTag(Tags.WallFoundation) && p.transform.position.x < -15f));
        Assert.True(PayUntil(() => Managers.kingdom.border[Side.Left] < -15f));

        RideTo(workshop);
        Assert.True(PayUntil(() => Find<Catapult>() != null));
        var catapult = Find<Catapult>();
        Assert.False(workshop.CanPay());
        // Two workers push it toward its border.
        float start = catapult.transform.position.x;
        Assert.True(GameBoot.RunUntil(() => catapult.WorkersNeeded() == 0 && (catapult.transform.position.x - start) * (int)catapult.side > 0.3f, 60f));
        // Cranked by the workers until the arm holds a boulder.
        Assert.True(GameBoot.RunUntil(() => catapult.spoon.GetComponentInChildren<Boulder>() != null, 60f));

        // A troll comes in range: the catapult fires.
        var troll = SpawnTroll(catapult.transform.position.x + 12f * (int)catapult.side);
        Assert.True(GameBoot.RunUntil(() => Object.FindObjectsOfType<Boulder>().Any(b => !b.GetComponent<Rigidbody2D>().isKinematic), 20f));

        // Broken by the enemies, it leaves its wreck and the workshop can build another.
        var damageable = catapult.GetComponent<Damageable>();
        damageable.ReceiveDamage(damageable.hitPoints, troll.gameObject, DamageSource.Troll);
        EngineHost.Step();
        Assert.NotNull(Find<CatapultWreck>());
        Assert.True(catapult == null);
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ARiftFromACrumbledPortalBecomesALinkedTeleporterPairWhoseCooldownIsSaved()
    {
        string dir = null;
        Boot();
        GiveCoins();
        var portal = Find<Portal>(p => p.type == Portal.Type.Regular);
        var damageable = portal.GetComponent<Damageable>();
        damageable.ReceiveDamage(damageable.hitPoints, Ruler.gameObject, DamageSource.Arrow);
        Assert.True(GameBoot.RunUntil(() => Find<TeleporterRift>() != null, 2f));
        var rift = Find<TeleporterRift>();
        RideTo(rift);
        Assert.True(PayUntil(() => Find<PayableTeleporter>() != null));
        var entrance = Find<PayableTeleporter>();

        // Paid, the teleporter sends out an exit, steered toward the town and confirmed.
        // A coin dropped just before: its sounds must not refuse the exit's.
        EngineHost.Run(1f);
        RideTo(entrance);
        GameBoot.Press(KeyCode.DownArrow);
        Assert.True(PayUntil(() => Find<TeleporterExit>() != null));
        var exit = Find<TeleporterExit>();
        Assert.Empty(EngineHost.Exceptions);
        var towardTown = entrance.transform.position.x > 0 ? KeyCode.LeftArrow : KeyCode.RightArrow;
        EngineHost.SetKey(towardTown, true);
        Assert.True(GameBoot.RunUntil(() => Mathf.Abs(exit.transform.position.x - entrance.transform.position.x) > 6f
            && !Object.FindObjectsOfType<Payable>().Any(q => Mathf.Abs(q.transform.position.x - exit.transform.position.x) < 3f), exit.timeout - 1f));
        EngineHost.SetKey(towardTown, false);
        float exitX = exit.transform.position.x;
        GameBoot.Press(KeyCode.DownArrow);
        Assert.InRange(Ruler.transform.position.x, exitX - 0.5f, exitX + 0.5f);
        Assert.True(GameBoot.RunUntil(() => Object.FindObjectsOfType<TeleporterRift>().Length > 0 && exit == null, 3f));
        Assert.Empty(EngineHost.Exceptions);

        // The rift left at the exit becomes the teleporter linked back to the entrance.
        var exitRift = Object.FindObjectsOfType<TeleporterRift>().OrderBy(r => Mathf.Abs(r.transform.position.x - exitX)).First();
        EngineHost.Run(1f);
        RideTo(exitRift);
        int teleporters = Object.FindObjectsOfType<PayableTeleporter>().Length;
        Assert.True(PayUntil(() => Object.FindObjectsOfType<PayableTeleporter>().Length > teleporters));
        var back = Object.FindObjectsOfType<PayableTeleporter>().First(t => t != entrance);
        Assert.False(entrance.CanPay());

        // The linked end carries the ruler back to the entrance; then both cool down.
        EngineHost.Run(1f);
        RideTo(back);
        Assert.True(PayUntil(() => Mathf.Abs(Ruler.transform.position.x - entrance.transform.position.x) < 0.5f));
        Assert.False(back.CanPay());
        Assert.False(entrance.CanPay());

        // The cooldown is kept in the save.
        Managers.saves.Save();
        EngineHost.Run(1f);
        dir = System.Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
        GameBoot.Start(0, dir);
        EngineHost.Exceptions.Clear();
        Assert.True(GameBoot.RunUntil(GameBoot.InPlay, 60f));
        var pair = Object.FindObjectsOfType<PayableTeleporter>();
        Assert.Equal(2, pair.Length);
        Assert.All(pair, t => Assert.False(t.CanPay()));
        Assert.True(GameBoot.RunUntil(() => pair.All(t => t.CanPay()), 60f));
        var near = pair.OrderBy(t => Mathf.Abs(t.transform.position.x - Ruler.transform.position.x)).First();
        var far = pair.First(t => t != near);
        RideTo(near);
        Assert.True(PayUntil(() => Mathf.Abs(Ruler.transform.position.x - far.transform.position.x) < 0.5f));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void TheChristmasTreeCallsTheSleighAndTheXboxLogoCrumblesAndTrollsWearTheirMasks()
    {
        Boot();
        GiveCoins();
        GiveCoins();
        var tree = Find<ChristmasTree>();
        RideTo(tree);
        for (int i = 0; i < 5 && Find<ChristmasSleigh>() == null; i++)
        {
            int spent = Managers.stats.GetInt(Stat.CoinsSpent);
            Assert.True(PayUntil(() => Managers.stats.GetInt(Stat.CoinsSpent) > spent));
        }
        Assert.True(GameBoot.RunUntil(() => Find<ChristmasSleigh>() != null, 2f));
        var sleigh = Find<ChristmasSleigh>();
        Assert.True(GameBoot.RunUntil(() => sleigh.transform.Find("Crate") == null, 10f));

        // Bought, the reindeer carries the ruler, and the sleigh follows it.
        var reindeer = Find<Steed>(d => d.name.Contains("Reindeer"));
        // A free steed is bought while it stands still.
        for (int i = 0; i < 10 && !Ruler.steed.name.Contains("Reindeer"); i++)
        {
            RideTo(reindeer);
            GameBoot.RunUntil(() => reindeer.CanPay() && Ruler.selectedPayable == reindeer, 5f);
            PayUntil(() => Ruler.steed.name.Contains("Reindeer"), 3f);
        }
        Assert.Contains("Reindeer", Ruler.steed.name);
        float towardTown = sleigh.transform.position.x > 0 ? -1f : 1f;
        RideTo(sleigh.transform.position.x + 3f * towardTown);
        EngineHost.Run(5f);
        float start = sleigh.transform.position.x;
        RideTo(start + 10f * towardTown);
        Assert.True(GameBoot.RunUntil(() => (sleigh.transform.position.x - start) * towardTown > 5f, 10f));

        // Under a Santa hat (a saved or carried game's), the sleigh drops presents near citizens.
        Ruler.hat = Player.Hat.Santa;
        RideTo(Object.FindObjectsOfType<Beggar>().OrderBy(b => Mathf.Abs(b.transform.position.x - Ruler.transform.position.x)).First());
        Assert.True(GameBoot.RunUntil(() => Find<ChristmasPresent>() != null, 15f));

        // The Xbox logo glows, crumbles and lets its controller float.
        var xbox = Find<PayableXbox>();
        GiveCoins();
        RideTo(xbox);
        Assert.True(PayUntil(() => !xbox.CanPay()));
        Assert.True(GameBoot.RunUntil(() => xbox.controller.activeSelf, 3f));

        // Trolls wear a mask, a pumpkin on the last days of October.
        var troll = SpawnTroll(Ruler.transform.position.x + 8f, EnemyType.TrollMedium);
        Assert.True(GameBoot.RunUntil(() => troll.mask != null, 2f));
        var now = System.DateTime.Now;
        if (now.Month == 10 && now.Day >= 30)
            Assert.Equal(troll.pumpkinMask, troll.mask.sprite);
        else
            Assert.Contains(troll.mask.sprite, troll.maskSprites.Concat(troll.bigMaskSprites));
        Assert.Empty(EngineHost.Exceptions);
    }
}
