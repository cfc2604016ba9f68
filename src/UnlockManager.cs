/*
 * Keeps progress that lasts across runs: the unlocked Unlockables, the furthest land and a
 * finished flag. These are stored as JSON in the "unlocks" file via Filer, alongside a static
 * NextLandData snapshot carried from one level to the next. Loading is asynchronous: LoadUnlocks
 * fills the static storage, and CallWhenUnlocksLoaded defers work until it is done. At the end of
 * a run, UnlockAndQueueNextLand records the queued unlock, advances the land and snapshots the
 * player and crew. On the next level, Init selects that land and OnLevelLoaded calls Restore to
 * rebuild them, unless it is a new game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

[Serializable]
public class UnlockStorage {
  public List<Unlockable> unlocked = new List<Unlockable>();
  public Unlockable recentUnlock;
  /// <summary>
  /// Each unlock sets this to 3 and each UnlockAndQueueNextLand call decreases it; while it is
  /// above 0, AlwaysIncludeUnlock returns recentUnlock.
  /// </summary>
  public int forceRecentUnlock;
  public Land land;
  public bool gameFinished;
}

[Serializable]
public class NextLandData {
  public bool startNewGame;
  public PlayerPreview playerPreview;
  public string hermitPrefabPath;
  public bool hasDog;
  public SerializableColor dogColor;
  public int numArchers;
  public int numWorkers;
  public int numKnights;
  public int coins;
  public CoatOfArms coatOfArms;
  public int reign;
  public Land land;
}

[Serializable]
public class UnlockManagerData {
  public Unlockable queuedUnlock;
  public bool unlockIsQueued;
  public int reign;
}

public class UnlockManager : Manager, IPersistent {
  private static readonly string UnlocksFilename = "unlocks";

  private static event Action _onLoaded;
  public static bool unlocksLoaded { get; private set; }

  /// <summary>
  /// Indexed by the Unlockable's integer value, so it needs an entry for every member.
  /// </summary>
  [EnumDict(typeof(Unlockable))]
  public List<Land> unlockableOnLand;

  private Unlockable _queuedUnlock;

  public Unlockable recentUnlock { get; private set; }
  public bool hasRecentUnlock { get; private set; }

  public bool unlockIsQueued { get; private set; }

  /// <summary>
  /// These are static, so the storage and the queued land outlive any one UnlockManager and survive
  /// scene loads.
  /// </summary>
  private static UnlockStorage _unlocks;
  private static NextLandData _queuedLandData;

  public Land unlockedLand { get; private set; }
  public bool landWasUnlocked { get; private set; }

  /// <summary>
  /// These static accessors read _queuedLandData directly and need HasQueuedLand to be true.
  /// </summary>
  public static Land queuedLand {
    get { return _queuedLandData.land; }
    set { _queuedLandData.land = value; }
  }

  public static bool queuedLandIsNewGame {
    get { return _queuedLandData.startNewGame; }
  }

  public static PlayerPreview playerPreview {
    get { return _queuedLandData.playerPreview; }
  }

  public bool gameFinished {
    get {
      return _unlocks.gameFinished;
    }
    set {
      _unlocks.gameFinished = value;
      SaveUnlocks();
    }
  }

  private int _reign;

  public int reign {
    get {
      return _reign;
    }
    private set {
      _reign = value;
      Managers.stats.SetStat(Stat.Reign, _reign);
    }
  }

  public static List<Unlockable> _allUnlockables;

  public static List<Unlockable> allUnlockables {
    get {
      if (_allUnlockables == null) {
        _allUnlockables = new List<Unlockable>((Unlockable[])Enum.GetValues(typeof(Unlockable)));
      }
      return _allUnlockables;
    }
  }

  /// <summary>
  /// Unlocks are read only once; later instances reuse the static storage.
  /// </summary>
  public override void Init() {
    if (!unlocksLoaded) {
      LoadUnlocks();
    }
    if (_queuedLandData != null) {
      Managers.game.SetCurrentLand(_queuedLandData.land);
    }
  }

  public override void OnLevelLoaded() {
    CallWhenUnlocksLoaded(() => {
      Debug.LogFormat("Still Unlockable on Land {0}: {1}", Managers.game.currentLand, Util.ListToString(GetUnlockableOnCurrentLand()));
    });
    if (_queuedLandData != null && !_queuedLandData.startNewGame) {
      Restore();
    }
  }

  public static void LoadUnlocks() {
    _unlocks = null;
    unlocksLoaded = false;
    Debug.LogFormat("UnlockManager: Loading Unlocks.");
    // Both branches end in UnlocksLoaded, so waiting callbacks run even when the file is missing
    // or its JSON fails to parse. In the failure case, loading still completes with the storage
    // object created just above.
    Filer.Read(UnlocksFilename, (bool exists, Stream stream) => {
      if (exists) {
        _unlocks = new UnlockStorage();
        string content = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
        try {
          JsonUtility.FromJsonOverwrite(content, _unlocks);
          Debug.LogFormat("UnlockManager: Unlocks loaded.");
        } catch (Exception e) {
          Debug.LogException(e);
          Debug.LogWarningFormat("Unlocks file corrupted. Unlocks reset.\nContent: {0}", content);
        }
        UnlocksLoaded();
      } else {
        _unlocks = new UnlockStorage();
        Debug.LogWarning("Unlocks file not found. Created new.");
        UnlocksLoaded();
      }
    });
  }

  /// <summary>
  /// Each waiting callback runs once and is then dropped.
  /// </summary>
  private static void UnlocksLoaded() {
    unlocksLoaded = true;
    if (_onLoaded != null) {
      _onLoaded();
      _onLoaded = null;
    }
  }

  public void CallWhenUnlocksLoaded(Action callback) {
    if (unlocksLoaded) {
      callback();
    } else {
      _onLoaded += callback;
    }
  }

  private void SaveUnlocks() {
    string json = JsonUtility.ToJson(_unlocks);
    Filer.Write(UnlocksFilename, json, (success) => { });
  }

  public Land UnlockedLand() {
    return _unlocks.land;
  }

  public List<Unlockable> UnlockedUnlockables() {
    if (_unlocks == null) {
      throw new Exception("UnlockManager: UnlockStorage not loaded");
    }
    return _unlocks.unlocked;
  }

  public Unlockable? AlwaysIncludeUnlock() {
    if (_unlocks.forceRecentUnlock > 0) {
      return _unlocks.recentUnlock;
    }
    return null;
  }

  /// <summary>
  /// A land counts as unlocked when its integer value is at most the stored one, so unlocking a
  /// land implies all earlier ones.
  /// </summary>
  public bool IsUnlocked(Land travelTo) {
    return (int)travelTo <= (int)UnlockedLand();
  }

  /// <summary>
  /// Lists the unlockables not yet owned whose assigned land is the current one; QueueRandomUnlock
  /// picks from these.
  /// </summary>
  private List<Unlockable> GetUnlockableOnCurrentLand() {
    List<Unlockable> results = new List<Unlockable>();
    for (int i = 0; i < allUnlockables.Count; i++) {
      Unlockable u = allUnlockables[i];
      if (!_unlocks.unlocked.Contains(u)) {
        if (unlockableOnLand[(int)u] == Managers.game.currentLand) {
          results.Add(u);
        }
      }
    }
    return results;
  }

  private void DoUnlock(Unlockable unlockable) {
    if (!_unlocks.unlocked.Contains(unlockable)) {
      _unlocks.unlocked.Add(unlockable);
    }
    _unlocks.recentUnlock = unlockable;
    _unlocks.forceRecentUnlock = 3;
    recentUnlock = unlockable;
    hasRecentUnlock = true;
    SaveUnlocks();
  }

  public bool UnlockAvailableOnLand() {
    return GetUnlockableOnCurrentLand().Count > 0;
  }

  public void QueueRandomUnlock() {
    List<Unlockable> results = GetUnlockableOnCurrentLand();

    if (results.Count > 0) {
      // The choice is uniform. With an empty list, unlockIsQueued and any earlier choice stay as
      // they were.
      _queuedUnlock = results[UnityEngine.Random.Range(0, results.Count)];
      unlockIsQueued = true;
    }
  }

  public void QueueNewGame(Land land) {
    QueueLand(land, true);
  }

  public void UnlockAndQueueNextLand() {
    // The decrement comes before DoUnlock, so a new unlock starts its count at 3.
    // AlwaysIncludeUnlock keeps returning it until the third later call brings the count to 0.
    if (_unlocks.forceRecentUnlock > 0) {
      _unlocks.forceRecentUnlock--;
    }

    if (unlockIsQueued) {
      DoUnlock(_queuedUnlock);
    }
    
    // The next land is queued only when the result equals the Game.Result default (Won).
    if (Managers.game.result == default(Game.Result)) {
      Land next;
      // Below Five, the land is incremented and stored only when it passes the stored one.
      // Finishing Five sets gameFinished, which saves at once, and wraps the next run to Land.One.
      if (Managers.game.currentLand < Land.Five) {
        next = Managers.game.currentLand + 1;

        if (UnlockedLand() < next) {
          landWasUnlocked = true;
          unlockedLand = next;
          _unlocks.land = next;
          SaveUnlocks();
        }
      } else {
        gameFinished = true;
        next = Land.One;
      }

      QueueLand(next, false);
    }

    // Averages the unlocked fraction with the land's integer value divided by 4. For example, 5 of
    // 10 unlocks and a land value of 2 give (0.5 + 0.5) / 2 = 0.5.
    float progressInUnlocks = (float)_unlocks.unlocked.Count / allUnlockables.Count;
    float progressInLands = (int)_unlocks.land / 4f;

    Managers.stats.SetStat(Stat.GameProgress, (progressInUnlocks + progressInLands) / 2);
  }

  /// <summary>
  /// Reign always goes up by one. A new game stores nothing else, while a continuation snapshots
  /// coins, coat of arms, appearance, passenger path, dog and boat crew. Crew counts stay at 0 when
  /// there is no boat.
  /// </summary>
  private void QueueLand(Land land, bool startNewGame) {
    _queuedLandData = new NextLandData();
    _queuedLandData.land = land;
    _queuedLandData.reign = reign + 1;
    if (startNewGame) {
      _queuedLandData.startNewGame = true;
    } else {
      _queuedLandData.startNewGame = false;
      _queuedLandData.coatOfArms = Managers.kingdom.coatOfArms;
      _queuedLandData.playerPreview = Managers.kingdom.player.GetPreviewData();
      _queuedLandData.coins = Managers.kingdom.player.coins;
      if (Managers.kingdom.player.passenger != null) {
        _queuedLandData.hermitPrefabPath = Managers.kingdom.player.passenger.GetComponent<Persistent>().path;
      }
      _queuedLandData.hasDog = Managers.kingdom.player.dog != null;
      if (_queuedLandData.hasDog) {
        _queuedLandData.dogColor = Managers.kingdom.player.dog.color;
      }
      Boat boat = Managers.kingdom.boat;
      if (boat != null) {
        _queuedLandData.numArchers = boat.numArchers;
        _queuedLandData.numWorkers = boat.numWorkers;
        _queuedLandData.numKnights = boat.numKnights;
      }
    }
  }

  public static bool HasQueuedLand() {
    return _queuedLandData != null;
  }

  public static void ClearQueuedLand() {
    _queuedLandData = null;
  }

  /// <summary>
  /// Rebuilds the carried-over state on the new level: the steed from its prefab path, the wallet,
  /// appearance, crew and companions. It then sets reign, which also updates Stat.Reign, and
  /// autosaves.
  /// </summary>
  private void Restore() {
    Player player = Managers.kingdom.player;
    Steed steedPrefab = Resources.Load<Steed>(_queuedLandData.playerPreview.steedPrefabPath);
    Steed steed = Instantiate(steedPrefab);
    player.Ride(steed, true);
    player.GetComponent<Wallet>().coins = _queuedLandData.coins;
    Managers.kingdom.coatOfArms = _queuedLandData.coatOfArms;
    player.skinColor = _queuedLandData.playerPreview.skinColor;
    player.model = _queuedLandData.playerPreview.model;
    player.hat = _queuedLandData.playerPreview.hat;

    SpawnNearPlayer(Managers.holder.archerPrefab, _queuedLandData.numArchers);
    SpawnNearPlayer(Managers.holder.workerPrefab, _queuedLandData.numWorkers);
    SpawnNearPlayer(Managers.holder.knightPrefab, _queuedLandData.numKnights);

    if (!string.IsNullOrEmpty(_queuedLandData.hermitPrefabPath)) {
      Hermit hermitPrefab = Resources.Load<Hermit>(_queuedLandData.hermitPrefabPath);
      SpawnNearPlayer(hermitPrefab, 1);
    }
    if (_queuedLandData.hasDog) {
      Dog dog = SpawnNearPlayer(Managers.holder.dogPrefab, 1);
      dog.color = _queuedLandData.dogColor;
    }
    reign = _queuedLandData.reign;
    Managers.saves.AutoSave();
  }

  /// <summary>
  /// Spawns amount copies scattered within 2 units either side of the player's x, at height 1.
  /// Returns the last copy, or null when amount is 0 or less.
  /// </summary>
  private T SpawnNearPlayer<T>(T prefab, int amount) where T : Component {
    float px = Managers.kingdom.player.transform.position.x;
    T item = null;
    while (amount-- > 0) {
      item = Pool.SpawnOrInstantiate(prefab, new Vector3(px + UnityEngine.Random.Range(-2f, 2f), 1), Quaternion.identity, Managers.world.gameLayer);
    }
    return item;
  }

  public void UnlockAll() {
    foreach (Unlockable u in allUnlockables) {
      if (!_unlocks.unlocked.Contains(u)) {
        _unlocks.unlocked.Add(u);
      }
    }
    reign = 5;
    _unlocks.land = Land.Five;
    _unlocks.gameFinished = true;
    SaveUnlocks();
  }

  /// <summary>
  /// Leaves unlocksLoaded unchanged, so later callers get the empty storage at once.
  /// </summary>
  public void ResetAll() {
    Filer.Delete(UnlocksFilename);
    _unlocks = new UnlockStorage();
  }

  object IPersistent.RetrieveData() {
    return new UnlockManagerData() {
      queuedUnlock = _queuedUnlock,
      unlockIsQueued = unlockIsQueued,
      reign = reign
    };
  }

  /// <summary>
  /// Assigning through the reign property also writes Stat.Reign.
  /// </summary>
  void IPersistent.ApplyData(object data) {
    UnlockManagerData d = data as UnlockManagerData;
    _queuedUnlock = d.queuedUnlock;
    unlockIsQueued = d.unlockIsQueued;
    reign = d.reign;
  }
}
