using System;
using UnityEngine;

[System.Serializable]
class EnemyManagerData
{
  public int numRetaliationWavesSpawned;
  public int retaliationsQueued;
  public float retaliationCountdown;
  public uint nextWaveID;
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
