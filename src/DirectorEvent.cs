/*
 * Serializable scheduled action for the Director, made of a type, a start day and hour, and the
 * fields that type needs. Asset references are stored as names and looked up through
 * Managers.holder on each access. Execute dispatches on the type to the matching manager call.
 */
using System;
using UnityEngine;

[Serializable] public class DirectorEvent {
    /// <summary>
    /// A ScheduleWave event defers spawn timing to Director.ScheduleWaveToday, which then adds
    /// OpenPortal and SpawnWave events.
    /// </summary>
    public enum Type {
        PlayTrack, PushBlenderState, SpawnWave, OpenPortal, ScheduleWave,
        StartSeason
    }

    #region Fields
    public Type   type;
    public int    startDay;
    public float  startTime; // in the day, in hours
    public float  duration;  // also in hours

    public Side   side;
    public string trackName;
    public string blenderStateName;

    // for spawning waves
    public int    waveTargetDay;
    public string waveName;
    public float  waveArrivalTime; //in the day, measured at castle, in hours

    // for SeasonDayEvent
    public Season season;
    #endregion

    #region Constructors

    /// <summary>
    /// Fields the factory methods don't set keep their defaults, so duration is 0 except for
    /// blender pushes.
    /// </summary>
    public DirectorEvent(DirectorEvent.Type type, int startDay, float startTime) {
        this.type      = type;
        this.startDay  = startDay;
        this.startTime = startTime;
    }

    public static DirectorEvent SpawnWave(int startDay, float startTime, Side side,
    Wave wave, int targetDay) {
        return new DirectorEvent(Type.SpawnWave, startDay, startTime) {
            side = side,
            waveTargetDay = targetDay,
            wave = wave
        };
    }

    public static DirectorEvent ScheduleWave(int startDay, Side side,
    Wave wave, float timeAtCastle) {
        // Hour 0, so it runs as soon as its day begins.
        return new DirectorEvent(Type.ScheduleWave, startDay, 0f) {
            side = side,
            wave = wave,
            waveArrivalTime = timeAtCastle
        };
    }

    public static DirectorEvent OpenPortal(int startDay, float startTime, Side side) {
        return new DirectorEvent(Type.OpenPortal, startDay, startTime) {
            side = side
        };
    }

    public static DirectorEvent PushBlenderState(int startDay,
    float startTime, BlenderState blenderState, float duration) {
        return new DirectorEvent(Type.PushBlenderState, startDay, startTime) {
            blenderState = blenderState,
            duration = duration
        };
    }

    public static DirectorEvent PlayTrack(int startDay, float startTime, AudioEmitter track) {
        return new DirectorEvent(Type.PlayTrack, startDay, startTime) {
            track = track
        };
    }

    public static DirectorEvent StartSeason(int startDay, Season season) {
        return new DirectorEvent(Type.StartSeason, startDay, 0f) {
            season = season
        };
    }
    #endregion

    #region Accessors
    public BlenderState blenderState {
        get => Managers.holder.GetBlenderState(blenderStateName);
        // Only the name is kept, so the getter returns whatever the holder finds under that name
        // at access time.
        set => blenderStateName = value.name;
    }

    public AudioEmitter track {
        get => Managers.holder.GetMusic(trackName);
        set => trackName = value.name;
    }

    public Wave wave {
        get => Managers.holder.GetWave(waveName);
        set => waveName = value.name;
    }

    public float date {
        // Absolute hours: day 2 at 5.5 gives 53.5, the value the Director sorts on and compares
        // with its clock.
        get => startDay * 24 + startTime;
    }
    #endregion

    #region Execution
    public void Execute(float currentSecondsPerInGameHour) {
        if (type == Type.OpenPortal)
            Managers.enemies.OpenPortal(side);
        else if (type == Type.PlayTrack)
            Managers.audioManager.QueueTrack(track);
        else if (type == Type.PushBlenderState) {
            // Hours to seconds: 2.5 hours at 5 seconds per hour gives 12.5.
            float durationInSeconds = duration * currentSecondsPerInGameHour;
            Managers.blender.AddState(blenderState, durationInSeconds);
        }
        else if (type == Type.SpawnWave)
            Managers.enemies.SpawnWave(wave, waveTargetDay, side);
        else if (type == Type.ScheduleWave)
            Managers.director.ScheduleWaveToday(wave, side, waveArrivalTime);
        else if (type == Type.StartSeason)
            Managers.world.GoToSeason(season);
    }
    #endregion

    #region Display
    public override string ToString() {
        string time = Util.TimeToString(startTime);
        // A time range is shown only for events with a duration.
        if (duration > 0f) time += "-" + Util.TimeToString(startTime + duration);

        // Unset name fields print as empty, so the parentheses show whichever asset name is set.
        return string.Format("D{0} {1} {2} ({3}{4}{5}) {6}",
          startDay, time, type, waveName, trackName, blenderStateName, side);
    }
    #endregion
}
