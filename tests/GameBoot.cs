using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game the way the host does (the project's scenes, then the loader scene) with its
/// files in a fresh folder, and runs frames.
/// </summary>
static class GameBoot
{
    public static string Start(int seed = 0, string dataPath = null)
    {
        dataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "kingdom-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dataPath);
        EngineHost.Reset(seed);
        GameScenes.Register();
        EngineHost.LoadScene(GameScenes.Loader);
        return dataPath;
    }

    /// <summary>Runs frames until the condition holds or the seconds run out; true if it holds.</summary>
    public static bool RunUntil(Func<bool> condition, float seconds = 60f)
    {
        for (float t = 0; t < seconds; t += EngineHost.FrameTime)
        {
            if (condition())
                return true;
            EngineHost.Step();
        }
        return condition();
    }

    public static bool InPlay()
    {
        return Managers.game != null && Managers.game.state == Game.State.Playing;
    }
}
