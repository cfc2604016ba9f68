using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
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
        ResetStatics();
        GameScenes.Register();
        EngineHost.LoadScene(GameScenes.Loader);
        return dataPath;
    }

    /// <summary>
    /// A new process starts with the game's static fields as their initializers leave them (no
    /// handlers on its events, no queued land, no loaded preferences); an earlier boot in this
    /// process must not leave them otherwise.
    /// </summary>
    static void ResetStatics()
    {
        foreach (Type type in typeof(Game).Assembly.GetTypes())
        {
            if (type.ContainsGenericParameters || type.Name.StartsWith("<"))
                continue;
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!field.IsLiteral && !field.IsInitOnly)
                    field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            if (type.TypeInitializer != null)
                RunInitializer(type);
        }
    }

    /// <summary>Runs the static initializers of the type again (reflection's Invoke skips one that has run).</summary>
    static void RunInitializer(Type type)
    {
        var method = new DynamicMethod("Initialize" + type.Name, null, Type.EmptyTypes, type, true);
        ILGenerator il = method.GetILGenerator();
        il.Emit(OpCodes.Call, type.TypeInitializer);
        il.Emit(OpCodes.Ret);
        method.Invoke(null, null);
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

    /// <summary>
    /// A new game (or the save in dir) with the intro skipped as a player skips it, the pay key held
    /// until the game is in play. What the previous boot's objects threw is not this boot's.
    /// </summary>
    public static string Play(string dir = null)
    {
        dir = Start(0, dir);
        EngineHost.Exceptions.Clear();
        Assert.True(RunUntil(() => Managers.game != null && (Managers.game.state == Game.State.Intro || InPlay())));
        EngineHost.SetKey(KeyCode.DownArrow, true);
        bool inPlay = RunUntil(InPlay, 30f);
        EngineHost.SetKey(KeyCode.DownArrow, false);
        EngineHost.Step();
        Assert.True(inPlay);
        return dir;
    }

    public static void Press(KeyCode key)
    {
        EngineHost.SetKey(key, true);
        EngineHost.Step();
        EngineHost.SetKey(key, false);
        EngineHost.Step();
    }

    public static void Hold(KeyCode key, float seconds)
    {
        EngineHost.SetKey(key, true);
        EngineHost.Run(seconds);
        EngineHost.SetKey(key, false);
        EngineHost.Step();
    }
}
