using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

/// <summary>
/// Jobs 21-25: riding, coins, paying, touch controls and steeds, played from a new game with the
/// keyboard and touches the host gives.
/// </summary>
public class RulerTests
{
    /// <summary>A new game with the intro skipped as a player skips it: holding the pay key.</summary>
    private static Player Play()
    {
        GameBoot.Play();
        return Managers.kingdom.player;
    }

    private static void Wait(float seconds)
    {
        GameBoot.RunUntil(() => false, seconds);
    }

    /// <summary>Holds the key until the condition holds (or the seconds run out), then lets go.</summary>
    private static bool HoldUntil(KeyCode key, Func<bool> condition, float seconds = 20f)
    {
        EngineHost.SetKey(key, true);
        bool done = GameBoot.RunUntil(condition, seconds);
        EngineHost.SetKey(key, false);
        EngineHost.Step();
        return done;
    }

    /// <summary>A double press of the key, held down the second time: the ruler gallops.</summary>
    private static void DoublePress(KeyCode key)
    {
        EngineHost.SetKey(key, false);
        EngineHost.Step();
        EngineHost.SetKey(key, true);
        EngineHost.Step();
        EngineHost.SetKey(key, false);
        EngineHost.Step();
        EngineHost.SetKey(key, true);
        EngineHost.Step();
    }

    /// <summary>The soil of the nearest grown grass right of the ruler and out of the forests, once there is one.</summary>
    private static Collider2D GrownGrassAhead(Player player)
    {
        Func<Collider2D> grown = () => Object.FindObjectsOfType<Grass>()
            .Where(g => g.stage > 0 && g.transform.position.x > player.transform.position.x)
            .Select(g => g.GetComponentInChildren<Collider2D>())
            .Where(soil => !Managers.world.forests.Any(f => f.GetRegion().xMax > soil.bounds.min.x && f.GetRegion().xMin < soil.bounds.max.x))
            .OrderBy(soil => soil.bounds.center.x).FirstOrDefault();
        Assert.True(GameBoot.RunUntil(() => grown() != null, 30f));
        return grown();
    }

    /// <summary>Rides to within half a unit of the object: galloping while it is far, then walking.</summary>
    private static void RideTo(Player player, Transform target)
    {
        var key = target.position.x > player.transform.position.x ? KeyCode.RightArrow : KeyCode.LeftArrow;
        Func<float> distance = () => Mathf.Abs(player.transform.position.x - target.position.x);
        if (distance() > 10f)
        {
            DoublePress(key);
            Assert.True(GameBoot.RunUntil(() => distance() < 8f || !player.isRunning, 30f));
            EngineHost.SetKey(key, false);
            Wait(1f);
        }
        Assert.True(HoldUntil(key, () => distance() < 0.5f, 60f));
    }

    /// <summary>The steed standing at the steed spawn of the steeds' block.</summary>
    private static Steed SpawnedSteed(Player player)
    {
        var spawn = Object.FindObjectsOfType<SteedSpawn>().Single(s => s.name.StartsWith(RulerContent.steedSpawn.name));
        return Object.FindObjectsOfType<Steed>().Where(s => s != player.steed)
            .OrderBy(s => Mathf.Abs(s.transform.position.x - spawn.transform.position.x)).First();
    }

    [Fact]
    public void RidingWalksGallopsSlowsInTheForestTiresRearsAndEatsOnGrass_TheTorchLightsOnlyAtNight()
    {
        var player = Play();
        var steed = player.steed;
        Forest forest = Managers.world.forests.OrderByDescending(f => f.GetRegion().xMax).First(f => f.GetRegion().xMax < player.transform.position.x);
        float edge = forest.GetRegion().xMax;
        var torch = (player.model == Player.Model.King ? steed.king : steed.queen).transform.Find("Torch").gameObject;
        Assert.True(torch.activeSelf);
        Managers.director.AdvanceTime(10f - Managers.director.currentTime);
        Assert.True(GameBoot.RunUntil(() => !torch.activeSelf, 15f));

        float start = player.transform.position.x;
        HoldUntil(KeyCode.LeftArrow, () => false, 2f);
        Assert.InRange(start - player.transform.position.x, 2f, 3.5f);

        DoublePress(KeyCode.LeftArrow);
        Assert.True(player.isRunning);
        float from = player.transform.position.x;
        Wait(1f);
        Assert.InRange(from - player.transform.position.x, 4f, 5.5f);
        Assert.True(GameBoot.RunUntil(() => !player.isRunning, 10f));
        Assert.True(steed.tiredTimer > 0f);
        Assert.True(steed.brakeDust.activeSelf);
        Assert.True(Managers.stats.GetBool(Stat.Galloped));

        DoublePress(KeyCode.LeftArrow);
        Wait(0.5f);
        Assert.False(player.isMoving);

        // Walking on into the forest: a slower pace among the trees.
        Assert.True(HoldUntil(KeyCode.LeftArrow, () => player.transform.position.x < edge - 1f, 40f));
        EngineHost.SetKey(KeyCode.LeftArrow, true);
        from = player.transform.position.x;
        Wait(1f);
        EngineHost.SetKey(KeyCode.LeftArrow, false);
        Assert.InRange(from - player.transform.position.x, 0.8f, 1.2f);

        // Grown grass outside the forest: standing on it, the steed eats and is fed.
        var grass = GrownGrassAhead(player);
        Assert.True(HoldUntil(KeyCode.RightArrow, () => player.transform.position.x + 0.5f > grass.bounds.center.x - 0.3f));
        Assert.True(GameBoot.RunUntil(() => steed.wellFedTimer > 0f, 5f));
        Assert.Equal(1f, steed.stamina);
        Assert.True(steed.tiredTimer <= 0f);
    }

    [Fact]
    public void CoinsGoIntoTheWalletAndBag_ThePayKeyDropsOne_CitizensPayTaxesToTheStandingRuler()
    {
        var player = Play();
        var bag = Object.FindObjectOfType<CoinBag>();
        var lying = Object.FindObjectsOfType<Coin>();

        Assert.True(HoldUntil(KeyCode.LeftArrow, () => player.coins == lying.Length));
        Assert.True(GameBoot.RunUntil(() => lying.All(c => !c.gameObject.activeInHierarchy), 3f));
        Assert.True(GameBoot.RunUntil(() => bag.GetComponentsInChildren<BagCoin>().Length == lying.Length, 5f));

        Assert.Equal(lying.Length, player.coins);
        GameBoot.Press(KeyCode.DownArrow);
        Assert.Equal(lying.Length - 1, player.coins);
        var dropped = Object.FindObjectsOfType<Coin>().Single();
        Assert.True(dropped.droppedByPlayer);
        Assert.True(GameBoot.RunUntil(() => bag.GetComponentsInChildren<BagCoin>().Length == player.coins, 3f));

        // A beggar takes the dropped coin and becomes a citizen; the ruler stands in its way and
        // drops it another coin: with two, it throws one to the ruler.
        Assert.True(GameBoot.RunUntil(() => Object.FindObjectOfType<Peasant>() != null, 10f));
        var peasant = Object.FindObjectOfType<Peasant>().GetComponent<Wallet>();
        Assert.True(HoldUntil(KeyCode.RightArrow, () => player.transform.position.x > peasant.transform.position.x + 1f));
        Wait(0.5f);
        GameBoot.Press(KeyCode.DownArrow);
        int before = player.coins;
        Assert.True(GameBoot.RunUntil(() => Object.FindObjectsOfType<Coin>().Any(c => c.dropper == peasant.gameObject), 5f));
        Assert.True(GameBoot.RunUntil(() => player.coins == before + 1, 5f));
        Assert.Equal(peasant.payTaxesAbove, peasant.coins);
    }

    [Fact]
    public void HoldingPayFloatsCoinsIntoAnOpenPayable_ReleasingEarlyReturnsThem_AClosedOneTakesNothing()
    {
        // A new game whose intro ends when the ruler moves: the tutorial opens only its own payables.
        GameBoot.Start();
        Assert.True(GameBoot.RunUntil(() => Managers.game != null && Managers.game.state == Game.State.Intro));
        var player = Managers.kingdom.player;
        var lying = Object.FindObjectsOfType<Coin>();
        Assert.True(HoldUntil(KeyCode.LeftArrow, () => player.coins == lying.Length));

        var foundation = Object.FindObjectsOfType<PayableUpgrade>().Where(p => p.CompareTag("WallFoundation"))
            .OrderBy(p => Mathf.Abs(p.transform.position.x - player.transform.position.x)).First();
        Assert.True(HoldUntil(foundation.transform.position.x > player.transform.position.x ? KeyCode.RightArrow : KeyCode.LeftArrow,
            () => Mathf.Abs(player.transform.position.x - foundation.transform.position.x) < 0.3f));
        HoldUntil(KeyCode.DownArrow, () => false, 1.5f);
        Assert.Null(player.selectedPayable);
        Assert.True(foundation != null);
        Assert.Equal(0, Managers.stats.GetInt(Stat.CoinsSpent));

        var campfire = GameObject.FindGameObjectWithTag("Campfire").GetComponent<PayableUpgrade>();
        Assert.True(HoldUntil(KeyCode.RightArrow, () => player.transform.position.x > campfire.transform.position.x - 0.3f));
        int coins = player.coins;
        EngineHost.SetKey(KeyCode.DownArrow, true);
        Assert.True(GameBoot.RunUntil(() => player.coins == coins - campfire.price, 1f));
        Assert.True(campfire != null);
        Assert.True(GameBoot.RunUntil(() => campfire == null, 1f));
        EngineHost.SetKey(KeyCode.DownArrow, false);
        Assert.NotNull(Object.FindObjectOfType<Castle>());
        Assert.Equal(1, Managers.stats.GetInt(Stat.CoinsSpent));

        // A new game with the intro skipped: a steed costs four; released after two, they come back.
        player = Play();
        var steed = SpawnedSteed(player);
        Assert.True(HoldUntil(KeyCode.LeftArrow, () => player.coins == lying.Length));
        RideTo(player, steed.transform);
        Assert.True(GameBoot.RunUntil(() => player.selectedPayable == steed, 20f));
        Assert.Equal(steed.price, steed.GetComponentsInChildren<SpriteRenderer>().Count(r => r.name.StartsWith("Coin Indicator")));
        coins = player.coins;
        EngineHost.SetKey(KeyCode.DownArrow, true);
        Assert.True(GameBoot.RunUntil(() => player.coins == coins - 2, 2f));
        EngineHost.SetKey(KeyCode.DownArrow, false);
        Assert.True(GameBoot.RunUntil(() => player.coins == coins, 5f));
        Assert.Equal(0, Managers.stats.GetInt(Stat.CoinsSpent));
        Assert.NotSame(steed, player.steed);

        // Paid in full, but gone before the purchase completes: the coins come back.
        EngineHost.SetKey(KeyCode.DownArrow, true);
        Assert.True(GameBoot.RunUntil(() => player.coins == coins - steed.price, 5f));
        EngineHost.SetKey(KeyCode.DownArrow, false);
        Object.Destroy(steed.gameObject);
        Assert.True(GameBoot.RunUntil(() => player.coins == coins, 5f));
    }

    /// <summary>The screen point (pixels from the bottom left) that a touch there lands on in the world.</summary>
    private static Vector2 ToScreen(Vector3 world)
    {
        Vector3 a = Camera.main.ScreenToWorldPoint(Managers.screen.ScreenToCameraPosition(Vector2.zero));
        Vector3 b = Camera.main.ScreenToWorldPoint(Managers.screen.ScreenToCameraPosition(new Vector2(1000f, 1000f)));
        return new Vector2((world.x - a.x) / (b.x - a.x) * 1000f, (world.y - a.y) / (b.y - a.y) * 1000f);
    }

    /// <summary>A finger down and up again a frame later, as the host's tap.</summary>
    private static void Tap(Vector2 screen)
    {
        EngineHost.SetTouches(new Touch { fingerId = 0, position = screen, phase = TouchPhase.Began, tapCount = 1 });
        EngineHost.Step();
        EngineHost.SetTouches(new Touch { fingerId = 0, position = screen, phase = TouchPhase.Ended, tapCount = 1 });
        EngineHost.Step();
        EngineHost.SetTouches();
    }

    /// <summary>A finger put down, moved by the offset and held there until the condition holds, then lifted.</summary>
    private static bool Swipe(Vector2 from, Vector2 offset, Func<bool> until, float seconds = 10f)
    {
        EngineHost.SetTouches(new Touch { fingerId = 0, position = from, phase = TouchPhase.Began, tapCount = 1 });
        EngineHost.Step();
        EngineHost.SetTouches(new Touch { fingerId = 0, position = from + offset, phase = TouchPhase.Moved, tapCount = 1 });
        bool done = GameBoot.RunUntil(until, seconds);
        EngineHost.SetTouches(new Touch { fingerId = 0, position = from + offset, phase = TouchPhase.Ended, tapCount = 1 });
        EngineHost.Step();
        EngineHost.SetTouches();
        EngineHost.Step();
        return done;
    }

    [Fact]
    public void TouchTapsTakeOrBounceCoinsPayAndDropOne_SwipesRideAndPay_TheTopLeftCornerOpensTheMenu()
    {
        GameBoot.Start();
        Tap(new Vector2(960f, 540f));
        Assert.True(GameBoot.RunUntil(() => Managers.game != null && Managers.game.state == Game.State.Intro));
        Assert.True(Managers.touchControls.touchEnabled);
        var player = Managers.kingdom.player;
        var middle = new Vector2(960f, 300f);

        // Swiping down and holding pays: during the intro that skips it.
        Assert.True(Swipe(middle, new Vector2(0f, -60f), GameBoot.InPlay, 5f));

        // Swiping sideways walks, further gallops.
        float start = player.transform.position.x;
        Swipe(middle, new Vector2(40f, 0f), () => false, 2f);
        Assert.InRange(player.transform.position.x - start, 2f, 3.5f);
        Wait(1f);
        Assert.True(Swipe(middle, new Vector2(200f, 0f), () => player.isRunning, 1f));
        Wait(1f);

        // Back to the coins: a tap on one within reach takes it; on one out of reach bounces it.
        var coins = Object.FindObjectsOfType<Coin>();
        Func<Coin> nearest = () => coins.Where(c => c.gameObject.activeInHierarchy)
            .OrderBy(c => Mathf.Abs(c.transform.position.x - player.transform.position.x)).First();
        Assert.True(Swipe(middle, new Vector2(-40f, 0f), () => Mathf.Abs(nearest().transform.position.x - player.transform.position.x) < 2f, 10f));
        Wait(0.5f);
        Assert.Equal(0, player.coins);
        Tap(ToScreen(nearest().transform.position));
        Assert.Equal(1, player.coins);
        Func<Coin[]> outOfReach = () => coins.Where(c => c.gameObject.activeInHierarchy
            && Mathf.Abs(c.transform.position.x - player.transform.position.x) > Managers.touchControls.maxCoinPickupDistance).ToArray();
        Tap(ToScreen(outOfReach().OrderBy(c => Mathf.Abs(c.transform.position.x - player.transform.position.x)).First().transform.position));
        Assert.Contains(outOfReach(), c => c.GetComponent<Rigidbody2D>().velocity.y > 0f);
        Assert.Equal(1, player.coins);

        // Riding over two more, then a short tap on open ground drops one.
        Assert.True(Swipe(middle, new Vector2(-40f, 0f), () => player.coins == 3, 10f));
        Tap(ToScreen(player.transform.position + new Vector3(0f, 3f, 0f)));
        Assert.Equal(2, player.coins);

        // At the campfire, a tap on its coin slot pays the coin in.
        var campfire = GameObject.FindGameObjectWithTag("Campfire").GetComponent<Payable>();
        Assert.True(Swipe(middle, new Vector2(40f, 0f), () => player.transform.position.x > campfire.transform.position.x - 0.5f, 10f));
        Assert.True(GameBoot.RunUntil(() => player.selectedPayable == campfire, 2f));
        int had = player.coins;
        Tap(ToScreen(campfire.transform.TransformPoint(campfire.floatingCoinPosition)));
        Assert.Equal(had - 1, player.coins);
        Assert.True(GameBoot.RunUntil(() => campfire == null, 2f));

        // The top-left corner opens the menu.
        Tap(new Vector2(10f, Screen.height - 10f));
        Assert.Equal(Game.MenuState.Menu, Managers.game.menuState);

        // A riding finger lifted while the app is paused leaves the next swipe free to ride.
        Managers.game.menu.OnButtonContinue();
        int frames = 0;
        Swipe(middle, new Vector2(40f, 0f), () => {
            if (++frames < 30) return false;
            Game.ShowMenuIfInGame();
            return true;
        });
        Managers.game.menu.OnButtonContinue();
        start = player.transform.position.x;
        Swipe(middle, new Vector2(40f, 0f), () => false, 2f);
        Assert.True(player.transform.position.x > start + 1f);
    }

    /// <summary>
    /// Rides up to the free steed and holds the pay key until the ruler is on it; held again if the
    /// steed stirred meanwhile (a free steed that sets off to wander cannot be bought, and the coins
    /// come back).
    /// </summary>
    private static void Buy(Player player, Steed steed)
    {
        RideTo(player, steed.transform);
        for (int tries = 0; tries < 3 && player.steed != steed; tries++)
        {
            Assert.True(GameBoot.RunUntil(() => player.selectedPayable == steed, 20f));
            HoldUntil(KeyCode.DownArrow, () => player.steed == steed, 3f);
            Wait(1f);
        }
        Assert.Same(steed, player.steed);
    }

    [Fact]
    public void PayingAFreeSteedFromItsSpawnMountsTheRulerAndFreesTheOldSteed()
    {
        var player = Play();
        var horse = player.steed;
        var lying = Object.FindObjectsOfType<Coin>();
        Assert.True(HoldUntil(KeyCode.LeftArrow, () => player.coins == lying.Length));
        var steed = SpawnedSteed(player);

        Buy(player, steed);

        Assert.Equal(steed.price, Managers.stats.GetInt(Stat.CoinsSpent));
        Assert.Equal(lying.Length - steed.price, player.coins);
        Assert.Same(player.transform, steed.transform.parent);
        Assert.True(steed.king.activeSelf || steed.queen.activeSelf);
        Assert.NotSame(player.transform, horse.transform.parent);
        Assert.False(horse.king.activeSelf || horse.queen.activeSelf);
        Assert.True(GameBoot.RunUntil(() => horse.CanPay(), 20f));
    }

    [Theory]
    [InlineData("Charger")]
    [InlineData("Stag")]
    [InlineData("Gold Horse")]
    [InlineData("Bright Horse")]
    public void ASpecialSteedsAbilityWorksForItsRider(string name)
    {
        var player = Play();
        var lying = Object.FindObjectsOfType<Coin>();
        Assert.True(HoldUntil(KeyCode.LeftArrow, () => player.coins == lying.Length));

        // Set down free next to the ruler, as a steed spawn sets down its steed.
        var steed = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Steeds/" + name)).GetComponent<Steed>();
        steed.transform.SetParent(Managers.world.gameLayer);
        steed.transform.position = player.transform.position + new Vector3(2f, 0f, 0f);
        steed.SetMode(Steed.Mode.Free);
        Buy(player, steed);

        if (steed.attacksWhileRunning)
        {
            // Galloping at a deer: the gallop's animation event swings at it.
            var deer = Object.FindObjectsOfType<Deer>().OrderBy(d => Mathf.Abs(d.transform.position.x - player.transform.position.x)).First();
            var hurt = deer.GetComponent<Damageable>();
            DoublePress(deer.transform.position.x > player.transform.position.x ? KeyCode.RightArrow : KeyCode.LeftArrow);
            Assert.True(GameBoot.RunUntil(() => hurt.isDead || hurt.hitPoints < hurt.initialHitPoints, 20f));
            Assert.True(steed.stamina < 1f);
        }
        else if (steed.attractsDeer)
        {
            // Walking past deer: they follow the ruler instead of running off.
            var deer = Object.FindObjectsOfType<Deer>().OrderBy(d => Mathf.Abs(d.transform.position.x - player.transform.position.x)).First();
            var key = deer.transform.position.x > player.transform.position.x ? KeyCode.RightArrow : KeyCode.LeftArrow;
            Assert.True(HoldUntil(key, () => Mathf.Abs(deer.transform.position.x - player.transform.position.x) < 2f, 40f));
            Wait(2f);
            HoldUntil(key, () => false, 4f);
            Wait(3f);
            Assert.InRange(Mathf.Abs(deer.transform.position.x - player.transform.position.x), 0f, 4f);
            // Galloping off: the deer stops following and stays behind.
            DoublePress(key);
            Assert.True(GameBoot.RunUntil(() => !player.isRunning, 10f));
            EngineHost.SetKey(key, false);
            Wait(10f);
            Assert.True(Mathf.Abs(deer.transform.position.x - player.transform.position.x) > 4f);
        }
        else if (steed.poopCoinsWhenEating > 0)
        {
            // A coin the ruler drops goes back to the pool once taken; pooped out again, it is not the ruler's.
            GameBoot.Press(KeyCode.DownArrow);
            var dropped = Object.FindObjectsOfType<Coin>().Single(c => c.droppedByPlayer);
            Assert.True(GameBoot.RunUntil(() => !dropped.gameObject.activeInHierarchy, 20f));
            // Eating on grass once the ability is ready: coins fall behind, and the ruler takes them.
            var grass = GrownGrassAhead(player);
            Wait(steed.abilityCooldown);
            int coins = player.coins;
            Assert.True(HoldUntil(KeyCode.RightArrow, () => player.transform.position.x + 0.5f > grass.bounds.center.x - 0.3f, 30f));
            Func<int> pooped = () => Object.FindObjectsOfType<Coin>().Count(c => c.friendlyClaimer == player.gameObject);
            Assert.True(GameBoot.RunUntil(() => pooped() == steed.poopCoinsWhenEating, 8f));
            Assert.DoesNotContain(Object.FindObjectsOfType<Coin>(), c => c.friendlyClaimer == player.gameObject && c.droppedByPlayer);
            // Eating on while the ability cools down drops no more.
            Wait(10f);
            Assert.Equal(coins + steed.poopCoinsWhenEating, player.coins + pooped());
            Assert.True(HoldUntil(KeyCode.LeftArrow, () => player.coins == coins + steed.poopCoinsWhenEating, 5f));
        }
        else if (steed.inspireCitizens)
        {
            // A beggar takes a dropped coin and becomes a citizen; galloping off beside it inspires it.
            GameBoot.Press(KeyCode.DownArrow);
            Assert.True(GameBoot.RunUntil(() => Object.FindObjectOfType<Peasant>() != null, 15f));
            var citizen = Object.FindObjectOfType<Peasant>().GetComponent<SpriteFX>();
            Wait(steed.abilityCooldown);
            Assert.True(HoldUntil(citizen.transform.position.x > player.transform.position.x ? KeyCode.RightArrow : KeyCode.LeftArrow,
                () => Mathf.Abs(citizen.transform.position.x - player.transform.position.x) < 1f, 20f));
            DoublePress(KeyCode.RightArrow);
            Wait(0.5f);
            EngineHost.SetKey(KeyCode.RightArrow, false);
            Assert.True(citizen.overlayAlpha > 0.3f);
        }
        else
        {
            Assert.Fail(name + " has no ability");
        }
    }
}
