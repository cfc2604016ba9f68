/*
 * Unit tests that build only a Director and a World, or only a Credits object, on a reset engine,
 * with the test moving the clock by hand. The World tests use two-day season changes, so RunDays
 * can walk a change to its midpoint and end, and the save test sends the IPersistent data through
 * JsonUtility into a new World. The Credits tests drive Play and Abort and count OnCreditsDone
 * calls through a closure.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The World's season weights as a change runs its days on the Director's clock, the World's
/// save data taken back through IPersistent the way a load does, and the credits roll ending by
/// time and by Abort. Each test starts a fresh engine and makes only the classes it drives.
/// </summary>
public class WorldTests
{
    /// <summary>A stopped Director whose clock the test moves, and a World reading it.</summary>
    static World NewWorld(out Director director)
    {
        // The engine is reset, and the Director is registered in Managers before the World is
        // made, so the World finds the clock there.
        EngineHost.Reset(0);
        director = SceneKit.Make("Director", (Transform)null, typeof(Director)).GetComponent<Director>();
        director.Init();
        Managers.director = director;
        return MakeWorld();
    }

    static World MakeWorld()
    {
        var world = SceneKit.Make("World", (Transform)null, typeof(World)).GetComponent<World>();
        world.Init();
        // Set after Init, so the weights below follow a two-day change.
        world.seasonChangeDays = 2f;
        Managers.world = world;
        EngineHost.Step();
        return world;
    }

    /// <summary>Runs the clock for the days, half an in-game hour a frame.</summary>
    static void RunDays(Director director, float days, Action eachFrame = null)
    {
        // 48 frames of half an hour make 24 hours a day; 1.5 days rounds to 72 frames.
        for (int i = 0; i < Mathf.RoundToInt(days * 48f); i++)
        {
            director.AdvanceTime(0.5f);
            EngineHost.Step();
            eachFrame?.Invoke();
        }
    }

    static void AssertWeights(World world, float summer, float autumn, float winter)
    {
        Assert.Equal(summer, world.summerness, 3);
        Assert.Equal(autumn, world.autumnness, 3);
        Assert.Equal(winter, world.winterness, 3);
    }

    [Fact]
    public void SeasonWeightsAddUpToOneAndMoveWithTheClockOverTheSeasonChangeDays()
    {
        var world = NewWorld(out var director);
        AssertWeights(world, 1f, 0f, 0f);

        world.GoToSeason(Season.Autumn);
        RunDays(director, 1f, () =>
        {
            // During the change the three weights must sum to 1 in every frame, and winter stays
            // 0.
            Assert.Equal(1f, world.summerness + world.autumnness + world.winterness, 4);
            Assert.Equal(0f, world.winterness);
        });
        // One of the two change days leaves the weight split 0.5 and 0.5.
        AssertWeights(world, 0.5f, 0.5f, 0f);
        RunDays(director, 1f);
        AssertWeights(world, 0f, 1f, 0f);

        world.GoToSeason(Season.Winter);
        RunDays(director, 1f, () => Assert.Equal(0f, world.summerness));
        AssertWeights(world, 0f, 0.5f, 0.5f);

        // Real time with the clock standing still does not move the weights.
        EngineHost.Run(2f);
        AssertWeights(world, 0f, 0.5f, 0.5f);

        // A single 48-hour jump moves the weights by only 1/48, not to the end of the change.
        director.AdvanceTime(48f);
        EngineHost.Step();
        AssertWeights(world, 0f, 0.5f - 1f / 48f, 0.5f + 1f / 48f);
    }

    [Fact]
    public void TheWorldsSaveDataRestoresTheSeasonAndItsTargetWithoutTheClocksJump()
    {
        var saved = NewWorld(out var director);
        saved.GoToSeason(Season.Winter);
        RunDays(director, 1.5f);
        // Winter asked for from summer first shifts weight into autumn: at 1.5 of 2 days that
        // gives 0.25 and 0.75.
        AssertWeights(saved, 0.25f, 0.75f, 0f);
        object data = ((IPersistent)saved).RetrieveData();
        string json = JsonUtility.ToJson(data);
        Type type = data.GetType();
        UnityEngine.Object.Destroy(saved.gameObject);

        var loaded = MakeWorld();
        EngineHost.Run(0.5f);
        // The 40-hour jump just before ApplyData must leave the restored weights as saved after a
        // step.
        director.AdvanceTime(40f);
        ((IPersistent)loaded).ApplyData(JsonUtility.FromJson(json, type));
        EngineHost.Step();
        AssertWeights(loaded, 0.25f, 0.75f, 0f);

        RunDays(director, 1f);
        // One more day keeps the change heading for the saved winter target: summer is empty and a
        // quarter has moved to winter.
        AssertWeights(loaded, 0f, 0.75f, 0.25f);
    }

    static Credits NewCredits(out Transform roll, out Func<int> done)
    {
        EngineHost.Reset(0);
        var credits = SceneKit.Make("Credits", (Transform)null, typeof(Credits)).GetComponent<Credits>();
        roll = SceneKit.Make("Roll", credits.gameObject).transform;
        credits.roll = roll;
        int count = 0;
        credits.OnCreditsDone += () => count++;
        done = () => count;
        return credits;
    }

    [Fact]
    public void TheCreditsEndOnceAfterTheirDurationInRealTimeWithTheRollAtTheirSpeed()
    {
        var credits = NewCredits(out var roll, out var done);
        // A time scale of 0 shows that the credits run on real time.
        Time.timeScale = 0f;

        credits.Play(2f, 0.5f);
        Assert.Equal(credits.startY, roll.localPosition.y);
        EngineHost.Run(1f);
        Assert.True(credits.playing);
        // After 1 of 2 seconds at speed 0.5, the roll is a quarter of the way from startY to endY,
        // and it stops halfway at the end.
        Assert.Equal(Mathf.Lerp(credits.startY, credits.endY, 0.25f), roll.localPosition.y, 0);

        EngineHost.Run(1.1f);
        Assert.False(credits.playing);
        Assert.Equal(1, done());
        Assert.Equal(Mathf.Lerp(credits.startY, credits.endY, 0.5f), roll.localPosition.y, 3);
        // Abort after the end does not raise OnCreditsDone again.
        credits.Abort();
        Assert.Equal(1, done());
    }

    [Fact]
    public void AbortEndsTheCreditsOnceAndStopsTheRoll()
    {
        var credits = NewCredits(out var roll, out var done);

        credits.Play(2f, 1f);
        EngineHost.Run(0.5f);
        credits.Abort();
        Assert.False(credits.playing);
        Assert.Equal(1, done());
        float y = roll.localPosition.y;
        // Halfway through at speed 1, the roll sits at least a unit inside both ends; it stays
        // there afterwards, and a second Abort does not fire the event.
        Assert.InRange(y, credits.startY + 1f, credits.endY - 1f);

        EngineHost.Run(2f);
        credits.Abort();
        Assert.Equal(1, done());
        Assert.Equal(y, roll.localPosition.y);
    }
}
