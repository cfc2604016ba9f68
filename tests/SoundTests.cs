/*
 * Each test builds its own minimal scene with NewEngine and makes sound prefabs with Sound, whose
 * single clip is silence of a chosen length. Clip length alone therefore decides when an instance
 * stops, and Sounding checks for a live instance by name.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The sound rules the jobs rest on, without a boot: AudioPool's retrigger time and simultaneous
/// cap as AudioEmitter.Play meets them, and AudioManager starting a queued track once the current
/// one has ended. Each test starts a fresh engine with the world layer and listener AudioPool
/// needs, and cleans the pool as a level load does.
/// </summary>
public class SoundTests
{
    static void NewEngine()
    {
        EngineHost.Reset(0);
        // The static manager references are cleared so objects left by an earlier test are not
        // reached through them.
        Managers.director = null;
        Managers.audioManager = null;
        var world = SceneKit.Make("World", (Transform)null, typeof(World)).GetComponent<World>();
        world.gameLayer = SceneKit.Make("Game Layer", (Transform)null).transform;
        Managers.world = world;
        var camera = SceneKit.Make("Main Camera", (Transform)null, typeof(Camera));
        // The MainCamera tag lets Camera.main resolve to this camera, which carries the listener.
        camera.tag = "MainCamera";
        SceneKit.Make("Listener", camera, typeof(AudioListener));
        AudioPool.Clean();
    }

    static AudioEmitter Sound(string name, float seconds)
    {
        var emitter = SceneKit.Prefab(name, typeof(AudioSource)).AddComponent<AudioEmitter>();
        emitter.clips = new[] { SceneKit.Silence(name, seconds) };
        return emitter;
    }

    static bool Sounding(AudioEmitter prefab)
    {
        // Matches by name prefix, so instances whose names extend the prefab's name count too, and
        // only while they are playing.
        return Object.FindObjectsOfType<AudioEmitter>().Any(a => a.name.StartsWith(prefab.name) && a.isPlaying);
    }

    [Fact]
    public void ASoundPlayedAgainWithinItsRetriggerTimeIsRefused()
    {
        NewEngine();
        var sound = Sound("Coin", 0.1f);
        sound.minRetriggerTime = 0.5f;
        EngineHost.Run(1f);

        // With a 0.5 s retrigger time, the first Play succeeds and an immediate second is refused.
        // One 0.4 s later is still inside the window, and one 0.55 s after the first is past it
        // and allowed. The 0.1 s clip has long ended, so only the retrigger time does the
        // refusing.
        Assert.NotNull(sound.Play(Vector3.zero));
        Assert.Null(sound.Play(Vector3.zero));
        EngineHost.Run(0.4f);
        Assert.Null(sound.Play(Vector3.zero));
        EngineHost.Run(0.15f);
        Assert.NotNull(sound.Play(Vector3.zero));
    }

    [Fact]
    public void ASoundAtItsSimultaneousCapIsRefusedUntilAnInstanceEnds()
    {
        NewEngine();
        var sound = Sound("Hammer", 1f);
        // With a cap of 2 and one-second clips, a third Play is refused at once and still at 0.5
        // s. After 1.1 s both have ended, and the next Play reuses one of the two existing
        // instances instead of making a third.
        sound.maxSimultaneous = 2;

        var first = sound.Play(Vector3.zero);
        var second = sound.Play(Vector3.zero);
        Assert.NotNull(first);
        Assert.NotNull(second);
        Assert.NotSame(first, second);
        Assert.Null(sound.Play(Vector3.zero));
        EngineHost.Run(0.5f);
        Assert.Null(sound.Play(Vector3.zero));

        EngineHost.Run(0.6f);
        var again = sound.Play(Vector3.zero);
        Assert.Contains(again, new[] { first, second });
        Assert.True(again.isPlaying);
    }

    [Fact]
    public void AQueuedTrackStartsWhenTheCurrentOneEndsAndANewerQueuedTrackReplacesIt()
    {
        NewEngine();
        var manager = SceneKit.Make("Audio Manager", (Transform)null, typeof(AudioManager)).GetComponent<AudioManager>();
        Managers.audioManager = manager;
        var current = Sound("Day Theme", 2f);
        var replaced = Sound("Night Theme", 2f);
        var queued = Sound("Boss Theme", 2f);

        // Nothing is playing, so the first queued track starts at once. The two later ones wait,
        // and the newer replaces the older in the queue.
        manager.QueueTrack(current);
        Assert.True(Sounding(current));
        manager.QueueTrack(replaced);
        manager.QueueTrack(queued);
        // At 1.9 s the two-second current track is still playing. Within 0.2 s more it ends and
        // the queued track starts, while the replaced one never plays, even 2.5 s later.
        EngineHost.Run(1.9f);
        Assert.True(Sounding(current));
        Assert.False(Sounding(queued));

        Assert.True(GameBoot.RunUntil(() => Sounding(queued), 0.2f));
        Assert.False(Sounding(current));
        Assert.False(Sounding(replaced));
        EngineHost.Run(2.5f);
        Assert.False(Sounding(replaced));
    }
}
