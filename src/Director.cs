/*
 * Runs the game clock and a date-sorted queue of DirectorEvents that drives lighting changes,
 * music, enemy waves and season changes. Update turns real time into in-game hours. Whenever the
 * current day passes the last scheduled day, it appends a cycle of days, each adding its
 * transitions, waves and tracks for _lastDayAdded. Adding an event only flags the list; Update
 * sorts it and runs at most the earliest due event per frame. The clock stands still until
 * OnLevelLoaded sets the hours-per-second rate and turns playing on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

/// <summary>
/// Serializable snapshot of the director's clock and schedule, used for saving and loading.
/// </summary>
[Serializable] class DirectorData {
  public float clockSpeedModifier = 1f;
  public float secondsPerInGameHour = 5f;
  public int currentDay;
  public float currentTime;
  public int lastDayAdded;
  public int beginAutumn;
  public int beginWinter;
  public bool expoCycleAdded;
  public Season addingForSeason;
  public DirectorEvent[] events;
}

public class Director : Manager, IPersistent {
  public float clockSpeedModifier = 1f;
  public float secondsPerInGameHour;

  [Header("Days")]
  [FormerlySerializedAs("startDay")]
  public Day firstDay;
  public Day firstAutumnDay;
  public Day firstWinterDay;
  public List<Day> regularDays;
  public List<Day> bossDays;
  public List<Day> recoveryDays;

  [Header("Waves")]
  public Wave regularWave;
  public Wave bossWave;
  public Wave recoveryWave;
  public Wave expoWave;
  public Wave expoBossWave;
  [TimeOfDay]
  public float waveAtCastle;

  [Header("Special Build Settings")]
  public bool doExpoRun;
  public bool startGameInAutumn;
  public bool overrideBlenderStatesToWinter;

  // Currently scheduled event state
  private int _currentDay;
  private float _currentTime;
  /// <summary>
  /// At 5 seconds per hour this is 0.2, so a full day takes 120 real seconds at speed 1.
  /// </summary>
  private float _gameHoursPerSecond;

  // Currently scheduled events
  private int _lastDayAdded;
  private int _beginAutumn;
  private int _beginWinter;
  private bool _expoCycleAdded;
  /// <summary>
  /// Season used to filter day options and choose lighting for the days being appended, which can
  /// run ahead of the season the world shows.
  /// </summary>
  private Season _addingForSeason = Season.Summer;

  private List<DirectorEvent> _events;
  /// <summary>
  /// Set by AddEvent; Update sorts before reading the head of the list.
  /// </summary>
  private bool _needsSort;

  #region Properties
  public bool playing { get; set; }

  public string nextEventName {
    // Index 0 is the earliest event only once any pending sort has run.
    get => _events.Count > 0 ? _events[0].ToString() : "None";
  }

  public List<DirectorEvent> events { get => _events; }

  public float currentTime { get => _currentTime; }
  public int currentDay { get => _currentDay; }

  /// <summary>
  /// The same test Update uses to append the next cycle.
  /// </summary>
  public bool needToAddDay { get => _currentDay > _lastDayAdded; }
  #endregion

  #region Initialization

  public IntRange numRegularDays = new IntRange(3, 4);

  [TimeOfDay] public float startTime = 4f;

  [Header("Transition Times")]
  [TimeOfDay] public float dawnStart = 5f;
  [TimeOfDay] public float dawnEnd = 7.5f;
  [TimeOfDay] public float dayStart = 8f;
  [TimeOfDay] public float dayEnd = 13f;
  [TimeOfDay] public float eveningStart = 16f;
  [TimeOfDay] public float eveningEnd = 19f;
  [TimeOfDay] public float nightStart = 21.25f;
  [TimeOfDay] public float nightEnd = 23.5f;

  public override void Init() {
    _events = new List<DirectorEvent>();

    _currentDay = 0;
    _currentTime = startTime;

    // -1 means nothing is scheduled yet, so the first AddCycle puts firstDay at day 0.
    _lastDayAdded = -1;

    _addingForSeason = Season.Summer;
    if (startGameInAutumn) {
      // Schedules the season start and firstAutumnDay as day 0, so the next cycle is appended when
      // day 1 begins and doesn't add firstDay.
      AddFirstDayOfSeason(Season.Autumn, regularWave);
      Managers.world.GoToSeason(Season.Autumn, true);
    }
  }

  public override void OnLevelLoaded() {
    _beginAutumn = Managers.game.currentLevelConfig.autumnStart.Random();
    _beginWinter = Managers.game.currentLevelConfig.winterStart.Random();
    playing = true;
    _gameHoursPerSecond = 1f / secondsPerInGameHour;
  }
  #endregion

  #region Scheduling
  private void AddCycle() {
    Day excludeDay = null;

    // First day must be day 0
    if (_lastDayAdded == -1) {
      AddDay(firstDay, regularWave);
      // Kept out of the regular picks so the opening day doesn't repeat at once, unless it is the
      // only option.
      excludeDay = firstDay;
    }

    // Add regular days
    Day[] days = PickDays(regularDays, numRegularDays.Random(), excludeDay);
    foreach (Day day in days) AddDay(day, regularWave);

    // Add boss day
    AddDay(PickDays(bossDays, 1)[0], bossWave);

    // Add recovery day
    Day recoveryDay = PickDays(recoveryDays, 1)[0];
    AddDay(recoveryDay, recoveryWave);

    // Start a new season after a number of days have passed.
    if (_addingForSeason == Season.Summer && _lastDayAdded >= _beginAutumn) {
      AddFirstDayOfSeason(Season.Autumn, regularWave);
    } else if (_addingForSeason == Season.Autumn && _lastDayAdded >= _beginWinter) {
      AddFirstDayOfSeason(Season.Winter, regularWave);
    }
  }

  /// <summary>
  /// A fixed six-day sequence added once, covering all three seasons and ending on a boss day;
  /// after it, Update adds normal cycles.
  /// </summary>
  private void AddExpoCycle() {
    AddDay(firstDay, expoWave);
    AddDay(PickDays(regularDays, 1)[0], expoWave);
    AddFirstDayOfSeason(Season.Autumn, expoWave);
    AddDay(PickDays(regularDays, 1)[0], expoWave);
    AddFirstDayOfSeason(Season.Winter, expoWave);
    AddDay(PickDays(bossDays, 1)[0], expoBossWave);
    _expoCycleAdded = true;
  }

  private void AddDay(Day day, Wave wave) {
    // Incremented first, so every event below targets the new day.
    _lastDayAdded++;

    // Add visual transitions
    BlenderState.Weather weather = day.GetRandomWeatherOption();
    AddTransitionEvent(weather, BlenderState.PartOfDay.Dawn,
    dawnStart, dawnEnd);
    AddTransitionEvent(weather, BlenderState.PartOfDay.Day,
    dayStart, dayEnd);
    AddTransitionEvent(weather, BlenderState.PartOfDay.Evening,
    eveningStart, eveningEnd);
    AddTransitionEvent(weather, BlenderState.PartOfDay.Night,
    nightStart, nightEnd);

    // Add waves
    if (wave != null) AddWaveEvents(wave, waveAtCastle);

    // Add tracks
    foreach (var t in day.tracks) AddTrackEvent(t);
  }

  public void AddFirstDayOfSeason(Season season, Wave wave) {
    AddSeasonStartEvent(season);

    _addingForSeason = season;
    if (season == Season.Autumn) {
      AddDay(firstAutumnDay, wave);
    } else if (season == Season.Winter) {
      AddDay(firstWinterDay, wave);
    }
  }

  private void AddTransitionEvent(BlenderState.Weather weather,
  BlenderState.PartOfDay partOfDay, float startTime, float endTime) {
    Season season = overrideBlenderStatesToWinter ? Season.Winter : _addingForSeason;
    BlenderState blenderState = Managers.holder.GetBlenderWeatherState(
      weather, season, partOfDay);
    // The duration is the transition length in hours: dawn from 5 to 7.5 gives 2.5.
    AddEvent(DirectorEvent.PushBlenderState(_lastDayAdded,
    startTime, blenderState, endTime - startTime));
  }

  private void AddWaveEvents(Wave wave, float timeAtCastle) {
    // Both sides, or exactly one picked on a coin flip. Only the scheduling event is added here;
    // the spawn time is computed when it runs at the start of its day.
    bool spawnLeft, spawnRight;
    if (wave.spawnOnBothSides) {
      spawnLeft = spawnRight = true;
    } else {
      spawnLeft = Random.value < 0.5f;
      spawnRight = !spawnLeft;
    }

    if (spawnLeft) {
      var scheduleEvent = DirectorEvent.ScheduleWave(
        _lastDayAdded, Side.Left, wave,
        timeAtCastle
      );
      AddEvent(scheduleEvent);
    }

    if (spawnRight) {
      var scheduleEvent = DirectorEvent.ScheduleWave(
        _lastDayAdded, Side.Right, wave,
        timeAtCastle
      );
      AddEvent(scheduleEvent);
    }
  }

  private void AddTrackEvent(Day.TrackPlay track) {
    // Starts the track that far ahead of anchorTime and moves it to the previous day when
    // negative: at 5 seconds per hour a 30 second anchor is 6 hours, so anchorTime 3 gives -3,
    // dayDiff -1 and start hour 21.
    float trackAnchorInHours = track.trackAnchorInSeconds / secondsPerInGameHour;
    float timeBeforeTimeAnchor = track.anchorTime - trackAnchorInHours;
    int dayDiff = Mathf.FloorToInt(timeBeforeTimeAnchor / 24f);
    if (timeBeforeTimeAnchor < 0f) timeBeforeTimeAnchor += 24f;
    AddEvent(DirectorEvent.PlayTrack(_lastDayAdded + dayDiff,
    Util.Time24(timeBeforeTimeAnchor), track.soundTrack));
  }

  private void AddSeasonStartEvent(Season season) {
    // Dated hour 0 of the day after the last scheduled one, which is the day AddFirstDayOfSeason
    // is about to add, so the season changes before that day's first transition.
    AddEvent(DirectorEvent.StartSeason(_lastDayAdded + 1, season));
  }

  /// <summary>
  /// Draws without replacement and refills the pool once it runs out, so repeats come only after
  /// every allowed option has been used: from A, B and C with amount 4, the first three picks are
  /// distinct.
  /// </summary>
  private Day[] PickDays(List<Day> options, int amount, Day excludeDay = null) {
    Day[] days = new Day[amount];
    List<Day> pickList = null;
    for (int i = 0; i < amount; i++) {
      // Refill pickList when empty
      if (pickList is null || pickList.Count == 0) {
        pickList = new List<Day>(options);
        // seasonOptions is a flag set; days that share no bit with the season being filled are
        // dropped.
        pickList.RemoveAll(d => (d.seasonOptions & _addingForSeason) == 0);
        if (excludeDay != null && pickList.Count > 1) {
          pickList.Remove(excludeDay);
        }
      }
      // Pick
      int index = Random.Range(0, pickList.Count);
      days[i] = pickList[index];
      pickList.RemoveAt(index);
    }
    return days;
  }
  #endregion

  #region Updating
  private void Update() {
    if (!playing) return;
    // clockSpeedModifier scales game time; 2 doubles the clock rate.
    float deltaTime = Time.deltaTime * clockSpeedModifier;
    _currentTime += deltaTime * _gameHoursPerSecond;
    // At most 24 hours roll over per frame.
    if (_currentTime >= 24f) {
      _currentDay++;
      _currentTime -= 24f;
    }

    if (_currentDay > _lastDayAdded) {
      if (doExpoRun && !_expoCycleAdded) AddExpoCycle();
      else AddCycle();
    }

    if (_needsSort) {
      SortEvents();
    }

    if (_events.Count > 0) {
      DirectorEvent ev = _events[0];
      float eventDate = ev.date;
      // Absolute hours since day 0, the same scale as DirectorEvent.date.
      float currentDate = _currentTime + (_currentDay * 24);
      // Must be strictly later; because only one event runs per frame, several due events drain
      // over consecutive frames.
      if (currentDate > eventDate) {
        // Passes real seconds per in-game hour at the current speed: 5 at modifier 2 gives 2.5.
        ev.Execute(secondsPerInGameHour / clockSpeedModifier);
        _events.RemoveAt(0);
      }
    }
  }

  private void SortEvents() {
    _events.Sort((x, y) => x.date.CompareTo(y.date));
    _needsSort = false;
  }
  #endregion

  #region Utility
  public void ClearAllEvents() {
    /*
     * Remove events that aren't scheduled to start today. Typically used to skip
     * to a specific portion of the day cycle for testing.
     */
    // Prevent new day from accidentally being added and adding more events
    // (slightly unintuitive because currentDay has not reached this number)
    _lastDayAdded = currentDay;

    // Remove the other events
    for (int i = _events.Count - 1; i >= 0; i--) {
      // Walks from the end, where the latest dates sit.
      if (_events[i].startDay > currentDay) {
        _events.RemoveAt(i);
      } else {
        // Since _events is sorted, always stop when we hit an event from today
        break;
      }
    }
  }

  public void AddEvent(DirectorEvent evnt) {
    _events.Add(evnt);
    _needsSort = true;
  }

  /// <summary>
  /// Doesn't roll the day over itself; Update carries anything past 24 into the next day on its
  /// next frame.
  /// </summary>
  public void AdvanceTime(float hours = 1f) { _currentTime += hours; }

  public void AdvanceTimeTo(float newTime) {
    // Always moves forward: going from 22 to 6 targets 30, so the clock advances 8 hours.
    if (newTime < _currentTime) newTime += 24f;
    AdvanceTime(newTime - _currentTime);
  }

  public void ScheduleWaveToday(Wave wave, Side side,
  float waveArrivalTime) {
    //Get distance to the closest portal
    Portal closestPortal = Managers.kingdom.ClosestSpawner(side, true);
    float closestPortalPos = closestPortal.transform.position.x;
    // An arrival time of 12 or earlier means the next morning: 3 becomes 27, still dated today.
    float time = waveArrivalTime > 12f ? waveArrivalTime : waveArrivalTime + 24f;

    /*
     * We do -wave.travelTime AFTER the event because when the wave spawns and
     * makes the NEXT wave, they all have to be at the same day.
     */
    float travelTime = Managers.enemies.GetWaveTravelTime(wave, closestPortalPos,
    currentDay);
    float schedule = time - travelTime;
    string arriveTime = Util.TimeToString(Util.Time24(time));
    string scheduleTime = Util.TimeToString(schedule);

    Debug.LogFormat(
      "Wave ({2}) on day {3} aiming at {0} takes {4} hours; will spawn at {1}.",
      arriveTime, scheduleTime, side, currentDay, travelTime
    );
    // The portal opens six hours before the spawn. Both events stay on currentDay with hours that
    // may run past 24, and date still orders them correctly.
    AddEvent(DirectorEvent.OpenPortal(currentDay, schedule - 6f, side));
    AddEvent(DirectorEvent.SpawnWave(currentDay, schedule, side, wave, currentDay));
  }

  [ContextMenu("Add Regular Days")]
  private void AddRegularDays() {
    var newRegularDays = Resources.LoadAll<Day>("Days");
    foreach (Day day in newRegularDays) {
      if (day != firstDay && day != firstAutumnDay && day != firstWinterDay &&
      !regularDays.Contains(day) && !bossDays.Contains(day) &&
      !recoveryDays.Contains(day))
        regularDays.Add(day);
    }
    regularDays.Sort((a, b) => a.name.CompareTo(b.name));
  }
  #endregion

  #region Saving
  object IPersistent.RetrieveData() {
    // The event list is copied to an array; each event holds asset names, not object references.
    return new DirectorData() {
      clockSpeedModifier = clockSpeedModifier,
      secondsPerInGameHour = secondsPerInGameHour,
      currentDay = _currentDay,
      currentTime = _currentTime,
      lastDayAdded = _lastDayAdded,
      events = _events.ToArray(),
      beginAutumn = _beginAutumn,
      beginWinter = _beginWinter,
      addingForSeason = _addingForSeason,
      expoCycleAdded = _expoCycleAdded
    };
  }

  void IPersistent.ApplyData(object data) {
    {
      _events.Clear();
      var directorData = (DirectorData)data;
      clockSpeedModifier = directorData.clockSpeedModifier;
      secondsPerInGameHour = directorData.secondsPerInGameHour;
      _currentDay = directorData.currentDay;
      _currentTime = directorData.currentTime;
      _lastDayAdded = directorData.lastDayAdded;
      _addingForSeason = directorData.addingForSeason;
      // Replaces the list with one built from the saved array.
      _events = new List<DirectorEvent>(directorData.events);
      _beginAutumn = directorData.beginAutumn;
      _beginWinter = directorData.beginWinter;
      _expoCycleAdded = directorData.expoCycleAdded;
      // The check runs after every field is assigned, so if it throws, the director already holds
      // the loaded values.
      if (_addingForSeason != Season.Summer &&
      _addingForSeason != Season.Autumn &&
      _addingForSeason != Season.Winter)
        throw new Exception("Director data corrupted");
    }
  }
  #endregion
}
