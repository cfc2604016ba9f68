/*
 * Holds an enemy's wave ID, wave type and attack state. The enemy registers with the enemy manager
 * while enabled and leaves it when disabled. Its retreat flag, attack flag and wave fields are
 * saved and restored.
 */
using UnityEngine;

[System.Serializable]
class EnemyData
{
  public bool isAttacking;
  public bool shouldRetreat;
  public uint waveID;
  public WaveType waveType;
}

public class Enemy : MonoBehaviour, IPersistent
{
  public WaveType waveType { get; set; }
  public uint waveID { get; set; }
  public float distanceFromWaveCenter { get; set; }

  public bool shouldRetreat { get; set; }
  public bool isAttacking { get; private set; }

  /// <summary>
  /// Each enable starts a fresh attack with no wave type before registering, so a pooled enemy
  /// starts clean.
  /// </summary>
  public void OnEnable()
  {
    isAttacking = true;
    shouldRetreat = false;
    waveType = WaveType.None;

    Managers.enemies.AddEnemy(this);
  }

  public void OnDisable()
  {
    isAttacking = false;
    Managers.enemies.RemoveEnemy(this);
  }

  /// <summary>
  /// Called when an attack ends; the manager then checks whether any enemy still attacks.
  /// </summary>
  public void AttackDone()
  {
    isAttacking = false;
    waveType = WaveType.None;
    Managers.enemies.CheckDanger();
  }

  #region Save/Load/Clear

  object IPersistent.RetrieveData()
  {
    return new EnemyData
    {
      shouldRetreat = shouldRetreat,
      isAttacking = isAttacking,
      waveID = waveID,
      waveType = waveType,
    };
  }

  void IPersistent.ApplyData(object data)
  {
    var enemyData = data as EnemyData;

    shouldRetreat = enemyData.shouldRetreat;
    isAttacking = enemyData.isAttacking;
    waveID = enemyData.waveID;
    waveType = enemyData.waveType;
  }

  #endregion
}
