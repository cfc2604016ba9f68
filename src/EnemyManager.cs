using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
class EnemyManagerData
{
  public int numRetaliationWavesSpawned;
  public int retaliationsQueued;
  public float retaliationCountdown;
  public uint nextWaveID;
}

/// <summary>
/// Keeps the living enemies and turns waves into enemies. A wave's size for a day comes from its
/// curves, sampled at the day number, and, for the waves the director sends, from the level's wave
/// multipliers. Every batch of enemies is one wave with its own ID; while its members attack, each
/// knows its distance from the wave's centre. A destroyed portal queues a retaliation wave that
/// comes retaliationDelay seconds later, each one sampled a day further on than the last.
/// </summary>
public class EnemyManager : Manager, IPersistent
{
  [EnumDict(typeof(EnemyType))]
  public List<Enemy> prefabs;

  [Header("Waves")]
  [Range(0f, 1f)]
  public float mediumTrollChance = 0.5f;
  public Wave retaliationWave;
  public float retaliationDelay = 60f;
  public Wave debugWave;

  [Header("Travel")]
  public float waveSpeed = 1f; // units per second
  public float bossWaveSpeed = 0.5f;

  public event Action<Portal> OnEnemiesSpawned;

  List<Enemy> _enemies = new List<Enemy>();
  Dictionary<uint, Vector2> _waveSums = new Dictionary<uint, Vector2>();

  int _numRetaliationWavesSpawned;
  int _retaliationsQueued;
  float _retaliationCountdown;
  uint _nextWaveID = 1;

  /// <summary>
  /// True while any enemy is still attacking; enemies that are done or retreating do not count.
  /// </summary>
  public bool isDangerous
  {
    get
    {
      foreach (var enemy in _enemies)
      {
        if (enemy.isAttacking)
        {
          return true;
        }
      }
      return false;
    }
  }

  public override void Init()
  {
    _numRetaliationWavesSpawned = 0;
    _retaliationsQueued = 0;
    _retaliationCountdown = 0f;
    _nextWaveID = 1;
  }

  void Update()
  {
    UpdateWaveCenters();

    if (_retaliationsQueued > 0 && Managers.game.state == Game.State.Playing)
    {
      _retaliationCountdown -= Time.deltaTime;
      if (_retaliationCountdown <= 0f)
      {
        var side = UnityEngine.Random.value < 0.5f ? Side.Left : Side.Right;
        SpawnWave(retaliationWave, Managers.director.currentDay + _numRetaliationWavesSpawned, side);
        _numRetaliationWavesSpawned++;
        _retaliationsQueued--;
        _retaliationCountdown = retaliationDelay;
      }
    }
  }

  public Enemy GetPrefab(EnemyType type)
  {
    return prefabs[(int)type];
  }

  public void AddEnemy(Enemy enemy)
  {
    if (!_enemies.Contains(enemy))
    {
      _enemies.Add(enemy);
    }
  }

  public void RemoveEnemy(Enemy enemy)
  {
    _enemies.Remove(enemy);
    CheckDanger();
  }

  /// <summary>
  /// Once no enemy attacks any more, the kingdom may become safe.
  /// </summary>
  public void CheckDanger()
  {
    if (!isDangerous && Managers.kingdom != null)
    {
      Managers.kingdom.CheckBecomeSafe();
    }
  }

  /// <summary>
  /// One new wave: trolls (each medium with mediumTrollChance, weak otherwise), tough trolls,
  /// squids, bosses and killer bosses, as many as the wave's curves give for the day. With
  /// applyMultipliers the level's wave multipliers scale every count but the bosses'.
  /// </summary>
  public ICollection<EnemyBlueprint> GetEnemies(Wave wave, int day, bool applyMultipliers)
  {
    var enemies = new List<EnemyBlueprint>();
    if (wave == null)
    {
      return enemies;
    }

    float multiplier = applyMultipliers ? GetWaveMultiplier(day) : 1f;
    uint waveID = _nextWaveID++;

    int numTrolls = Count(wave.numTrolls, day, multiplier);
    for (int i = 0; i < numTrolls; i++)
    {
      var type = UnityEngine.Random.value < mediumTrollChance ? EnemyType.TrollMedium : EnemyType.TrollWeak;
      enemies.Add(new EnemyBlueprint(type, waveID));
    }
    AddBlueprints(enemies, EnemyType.ToughTroll, Count(wave.numToughTrolls, day, multiplier), waveID);
    AddBlueprints(enemies, EnemyType.Squid, Count(wave.numSquids, day, multiplier), waveID);
    AddBlueprints(enemies, EnemyType.Boss, Count(wave.numBosses, day, 1f), waveID);
    AddBlueprints(enemies, EnemyType.KillerBoss, Count(wave.numKillerBosses, day, 1f), waveID);

    var waveType = wave.bossWave ? WaveType.BossWave : WaveType.Regular;
    foreach (var enemy in enemies)
    {
      enemy.waveType = waveType;
    }

    return enemies;
  }

  /// <summary>
  /// In game hours: the time for half the portal's release spread plus the walk from the portal to
  /// the campfire, at boss pace when the wave brings bosses.
  /// </summary>
  public float GetWaveTravelTime(Wave wave, float portalX, int day)
  {
    bool bosses = wave != null && Count(wave.numBosses, day, 1f) + Count(wave.numKillerBosses, day, 1f) > 0;
    float speed = bosses ? bossWaveSpeed : waveSpeed;
    float distance = Mathf.Abs(portalX - Managers.kingdom.campfirePosition);
    float seconds = 0.5f * Portal.SpawnDuration + distance / speed;
    return seconds / Managers.director.secondsPerInGameHour;
  }

  public void OpenPortal(Side side)
  {
    var portal = FindWavePortal(side);
    if (portal != null)
    {
      portal.Open();
    }
  }

  /// <summary>
  /// Sends the wave through the portal closest to the campfire on that side that can take waves,
  /// or on the other side when that side has none.
  /// </summary>
  public void SpawnWave(Wave wave, int targetDay, Side side)
  {
    var portal = FindWavePortal(side);
    if (portal == null)
    {
      return;
    }

    var enemies = GetEnemies(wave, targetDay, true);
    if (enemies.Count > 0)
    {
      portal.SpawnEnemies(enemies);
      if (OnEnemiesSpawned != null)
      {
        OnEnemiesSpawned(portal);
      }
    }
  }

  /// <summary>
  /// Every enemy turns back, and queued retaliations are called off.
  /// </summary>
  public void Retreat()
  {
    foreach (var enemy in _enemies)
    {
      enemy.shouldRetreat = true;
    }
    _retaliationsQueued = 0;
  }

  /// <summary>
  /// The debug wave, or the director's regular wave, for today from a random side.
  /// </summary>
  public void SpawnDebugWave()
  {
    var wave = debugWave != null ? debugWave : Managers.director.regularWave;
    var side = UnityEngine.Random.value < 0.5f ? Side.Left : Side.Right;
    SpawnWave(wave, Managers.director.currentDay, side);
  }

  public void PortalDestroyed()
  {
    Managers.stats.Increment(Stat.DestroyedPortals);

    if (retaliationWave != null)
    {
      if (_retaliationsQueued == 0)
      {
        _retaliationCountdown = retaliationDelay;
      }
      _retaliationsQueued++;
    }
  }

  /// <summary>
  /// The timed multiplier ramps from 1 at the first day of the level's timeframe to its full value
  /// at the last day; the boat multiplier applies while the kingdom has a boat. Unset (zero)
  /// multipliers count as 1.
  /// </summary>
  float GetWaveMultiplier(int day)
  {
    var config = Managers.game.currentLevelConfig;
    float multiplier = 1f;
    if (config == null)
    {
      return multiplier;
    }

    if (config.waveTimedMultiplier > 0f)
    {
      var timeframe = config.waveMultiplierTimeframe;
      float t;
      if (timeframe.max > timeframe.min)
      {
        t = Mathf.Clamp01((float)(day - timeframe.min) / (timeframe.max - timeframe.min));
      }
      else
      {
        t = day >= timeframe.min ? 1f : 0f;
      }
      multiplier *= Mathf.Lerp(1f, config.waveTimedMultiplier, t);
    }

    if (config.waveBoatMultiplier > 0f && Managers.kingdom.boat != null)
    {
      multiplier *= config.waveBoatMultiplier;
    }

    return multiplier;
  }

  static int Count(AnimationCurve curve, int day, float multiplier)
  {
    if (curve == null)
    {
      return 0;
    }
    return Mathf.Max(0, Mathf.RoundToInt(curve.Evaluate(day) * multiplier));
  }

  static void AddBlueprints(List<EnemyBlueprint> enemies, EnemyType type, int count, uint waveID)
  {
    for (int i = 0; i < count; i++)
    {
      enemies.Add(new EnemyBlueprint(type, waveID));
    }
  }

  Portal FindWavePortal(Side side)
  {
    var portal = FindWavePortalOnSide(side);
    if (portal == null)
    {
      portal = FindWavePortalOnSide(Util.Opposite(side));
    }
    return portal;
  }

  Portal FindWavePortalOnSide(Side side)
  {
    float campfire = Managers.kingdom.campfirePosition;
    Portal closest = null;
    float minDistance = float.MaxValue;
    foreach (var portal in FindObjectsOfType<Portal>())
    {
      float x = portal.transform.position.x;
      if (portal.canSpawnWave && Util.OnSideOf(x, side, campfire) && Mathf.Abs(x - campfire) < minDistance)
      {
        closest = portal;
        minDistance = Mathf.Abs(x - campfire);
      }
    }
    return closest;
  }

  /// <summary>
  /// Each attacking enemy learns how far it is along x from the mean position of its wave's
  /// attacking members; positive is to the right of the centre.
  /// </summary>
  void UpdateWaveCenters()
  {
    _waveSums.Clear();
    foreach (var enemy in _enemies)
    {
      if (enemy.isAttacking)
      {
        Vector2 sum;
        _waveSums.TryGetValue(enemy.waveID, out sum);
        _waveSums[enemy.waveID] = new Vector2(sum.x + enemy.transform.position.x, sum.y + 1f);
      }
    }

    foreach (var enemy in _enemies)
    {
      if (enemy.isAttacking)
      {
        Vector2 sum = _waveSums[enemy.waveID];
        enemy.distanceFromWaveCenter = enemy.transform.position.x - sum.x / sum.y;
      }
    }
  }

  object IPersistent.RetrieveData()
  {
    return new EnemyManagerData
    {
      numRetaliationWavesSpawned = _numRetaliationWavesSpawned,
      retaliationsQueued = _retaliationsQueued,
      retaliationCountdown = _retaliationCountdown,
      nextWaveID = _nextWaveID,
    };
  }

  void IPersistent.ApplyData(object data)
  {
    var enemyManagerData = (EnemyManagerData)data;
    _numRetaliationWavesSpawned = enemyManagerData.numRetaliationWavesSpawned;
    _retaliationsQueued = enemyManagerData.retaliationsQueued;
    _retaliationCountdown = enemyManagerData.retaliationCountdown;
    _nextWaveID = enemyManagerData.nextWaveID;
  }
}

[System.Serializable]
public class EnemyBlueprint
{
  public EnemyType type;
  public bool trollRetreatAtDawn;
  public uint waveID; // ID of the wave the enemy belongs to
  public WaveType waveType; // EnemyBlueprints are recreated from blueprints which do not know yet about their WaveType
                            // which must be set when an actual Enemy is spawned from this Blueprint

  public EnemyBlueprint(EnemyType type, uint waveID)
  {
    this.type = type;
    trollRetreatAtDawn = true;
    this.waveID = waveID;
  }

  /// <summary>
  /// The waveID and waveType must be set before returning, because OnEnable cleared waveType during
  /// the spawn.
  /// </summary>
  public Enemy Instantiate(Vector3 position)
  {
    var prefab = Managers.enemies.GetPrefab(type);
    var enemy = Pool.Spawn(prefab, position, Quaternion.identity);
    enemy.waveID = waveID;
    enemy.waveType = waveType;
    var troll = enemy.GetComponent<Troll>();

    // Assumes the ToughTroll prefab carries a Troll component.
    if (type == EnemyType.ToughTroll)
    {
      troll.MakeToughTroll();
    }

    if (type == EnemyType.KillerBoss)
    {
      enemy.GetComponent<Damageable>().hitPoints = 5000;
    }

    if (troll != null)
    {
      troll.retreatAtDawn = trollRetreatAtDawn;
    }

    return enemy;
  }
}
