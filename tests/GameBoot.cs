using System;
using System.IO;
using System.Reflection;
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
        ClearStaticEvents();
        GameScenes.Register();
        EngineHost.LoadScene(GameScenes.Loader);
        return dataPath;
    }

    /// <summary>
    /// A new process starts with no handlers on the game's static events; the objects of an earlier
    /// boot in this process must not get them.
    /// </summary>
    static void ClearStaticEvents()
    {
        foreach (Type type in typeof(Game).Assembly.GetTypes())
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (type.GetEvent(field.Name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic) != null)
                    field.SetValue(null, null);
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
