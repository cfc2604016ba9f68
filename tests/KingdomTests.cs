using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The kingdom's bookkeeping of its people: which farmer works which plot, and which knight a paid
/// border banner sends to charge. Each test starts a new game with the intro skipped and sets the
/// people down from the holder's pools, as the game sets down a promoted citizen.
/// </summary>
public class KingdomTests
{
    /// <summary>A new game with the intro skipped by holding the pay key, its clock moved on to dawn, which makes the kingdom safe.</summary>
    static void Play()
    {
        GameBoot.Play();
        Managers.director.AdvanceTimeTo(5.9f);
        Assert.True(GameBoot.RunUntil(() => Managers.kingdom.isDaytime && Managers.kingdom.isSafe, 10f));
    }

    static T SpawnAt<T>(Character prefab, float x) where T : Component
    {
        return Pool.Spawn(prefab, new Vector3(x, 0f, 0f), Quaternion.identity, Managers.world.gameLayer).GetComponent<T>();
    }

    static bool OnPlot(Farmer farmer, Farmland plot)
    {
        return Mathf.Abs(farmer.transform.position.x - plot.transform.position.x) <= plot.width / 2f;
    }

    [Fact]
    public void FarmersGetOnePlotEachAtTheLeastTotalWalk_AndAPlotLeftFreeGoesToAFarmerWhosePlotIsGone()
    {
        Play();
        var plots = Object.FindObjectsOfType<Farmland>().OrderBy(p => p.transform.position.x).ToArray();
        Assert.Equal(2, plots.Length);
        Farmland far = plots[0], near = plots[1];
        Assert.Equal(-16.5f, far.transform.position.x, 1);
        Assert.Equal(-10.5f, near.transform.position.x, 1);

        // Both stand on the near plot; sending the one a metre closer to the far plot walks least.
        var first = SpawnAt<Farmer>(Managers.holder.farmerPrefab, -10f);
        var second = SpawnAt<Farmer>(Managers.holder.farmerPrefab, -11f);
        Assert.True(GameBoot.RunUntil(() => OnPlot(second, far), 60f));
        EngineHost.Run(5f);
        Assert.True(OnPlot(first, near));
        Assert.True(OnPlot(second, far));

        // The second farmer leaves, then the first one's plot goes: the first takes the free plot.
        Pool.Despawn(second.gameObject);
        Object.Destroy(near.gameObject);
        Assert.True(GameBoot.RunUntil(() => OnPlot(first, far), 60f));
        Assert.Empty(EngineHost.Exceptions);
    }

    /// <summary>A knight at x whose squad has that many archers.</summary>
    static Knight KnightWithArchers(float x, int archers)
    {
        var knight = SpawnAt<Knight>(Managers.holder.knightPrefab, x);
        for (int i = 0; i < archers; i++)
        {
            SpawnAt<Archer>(Managers.holder.archerPrefab, x).SetKnight(knight);
        }
        return knight;
    }

    [Fact]
    public void APaidBorderBannerSendsTheChargeableKnightInItsRangeWithTheMostArchers()
    {
        Play();
        var banner = Object.Instantiate(Managers.kingdom.borderPrefab);
        banner.transform.SetParent(Managers.world.gameLayer);
        banner.transform.position = new Vector3(-20f, 0f, 0f);

        // The knight with the most archers is charging already and the next is out of range; the
        // nearest has the fewest.
        var most = KnightWithArchers(-15f, 2);
        var nearest = KnightWithArchers(-19f, 1);
        var charging = KnightWithArchers(-17f, 4);
        var outOfRange = KnightWithArchers(-20f - banner.knightRange - 5f, 3);
        charging.DoCharge();
        EngineHost.Step();
        Assert.False(charging.CanCharge());
        Assert.True(most.CanCharge() && nearest.CanCharge() && outOfRange.CanCharge());
        Assert.Equal(new[] { 2, 1, 4, 3 }, new[] { most, nearest, charging, outOfRange }.Select(k => k.numArchers));

        banner.Pay();
        EngineHost.Step();

        Assert.True(most.holdFire);
        Assert.False(most.CanCharge());
        Assert.True(nearest.CanCharge() && outOfRange.CanCharge());
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void ARestartAfterHiringArchersUnloadsTheKingdomWithoutAnException()
    {
        Play();
        SpawnAt<Archer>(Managers.holder.archerPrefab, 2f);
        SpawnAt<Archer>(Managers.holder.archerPrefab, 3f);
        EngineHost.Step();
        Managers.game.Restart();
        Assert.True(GameBoot.RunUntil(() => Object.FindObjectOfType<Archer>() == null, 5f));
        Assert.Empty(EngineHost.Exceptions);
    }

    [Fact]
    public void AnExpendablePoolAtCapacityReusesAPersonWhoseDelayedDespawnThenNoLongerHidesHim()
    {
        GameBoot.Play();
        var pool = Managers.pools.GetComponentsInChildren<Pool>().Single(p => p.prefab == Managers.holder.beggarPrefab.gameObject);
        pool.expendable = true;
        pool.capacity = 1;
        pool.Reset();
        var beggar = SpawnAt<Beggar>(Managers.holder.beggarPrefab, 2f).gameObject;
        Pool.Despawn(beggar, 1f);

        Assert.Same(beggar, SpawnAt<Beggar>(Managers.holder.beggarPrefab, 3f).gameObject);
        EngineHost.Run(2f);
        Assert.True(beggar.activeSelf);
    }
}
