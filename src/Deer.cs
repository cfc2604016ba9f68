/*
 * Drives a wild deer through a coroutine state machine: it wanders, stops to look, grazes, drifts
 * away from nearby people, flees from threats, and trails a player whose steed attracts deer. Two
 * scanners of different radius feed the walk-away and run-away checks. Each check stores the
 * object it found in _threat, and the state coroutine entered next reads it. Fleeing is bounded by
 * a habitat span worked out once per enable from the nearest forest. Damage forces the run-away
 * state, and death drops coins and counts the kill.
 */
using System.Collections;
using System.Collections.Generic;
using Lean.Pool;
using UnityEngine;

public class Deer : MonoBehaviour {
  /// <summary>
  /// Number of coins spawned on death; zero or a negative value drops none.
  /// </summary>
  public int numCoinsDropped = 2;

  public AudioEmitter attractedToPlayerSound;
  public GameObject heartsParticles;

  [Header("Movement")]
  public float walkSpeed = 0.5f;
  public float runSpeed = 2.75f;
  private Mover _mover;

  private Animator _animator;

  // State
  public bool isRunningAway { get; private set; }
  private Damageable _damageable;

  // Threat detection
  [Header("Threat")]
  public float alertRange = 6f;
  public float threatRange = 4f;
  public float chaseDistance = 2.5f;
  private Scanner _alertScanner;
  private Scanner _threatScanner;
  private StateMachine _fsm;
  private GameObject _threat;

  // Habitat calculation
  private FloatRange _habitat;
  /// <summary>
  /// Cleared in OnEnable, so a re-enabled deer works out its habitat from its new position the
  /// first time it runs away.
  /// </summary>
  private bool _habitatSet;

  // Required components
  public void Awake()
  {
    _mover = Require.Component<Mover>(this);
    _animator = Require.Component<Animator>(this);
    _damageable = Require.Component<Damageable>(this);

    // The alert scanner reaches further than the threat scanner and sets no tag filter; an object
    // it finds can only make the deer walk away.
    _alertScanner = new Scanner(transform,
    LayerMask.GetMask("Player", "Citizens"), alertRange, 2f, 1f);
    _threatScanner = new Scanner(transform,
    LayerMask.GetMask("Player", "Citizens"), threatRange, 3f, 1f);
    // Only objects tagged Player or Archer count for the threat scanner.
    _threatScanner.SetTags("Player", "Archer");

    _fsm = new StateMachine(State.Wander, this, false);

    // Each state is registered with its coroutine and a follow-on state id: Wander and Look point
    // to each other, Eat, WalkAway and FollowPlayer point to Look, and RunAway points to WalkAway.
    _fsm.AddState(State.Wander, null, Wander, State.Look);
    _fsm.AddState(State.Look, null, Look, State.Wander);
    _fsm.AddState(State.Eat, null, Eat, State.Look);
    _fsm.AddState(State.WalkAway, null, WalkAway, State.Look);
    _fsm.AddState(State.RunAway, null, RunAway, State.WalkAway);
    _fsm.AddState(State.FollowPlayer, null, FollowPlayer, State.Look);

    // Add transitions that are shared between multiple states
    _fsm.AddTransition(State.Wander, ShouldRunAway, State.RunAway);
    _fsm.AddTransition(State.Look, ShouldRunAway, State.RunAway);
    _fsm.AddTransition(State.Eat, ShouldRunAway, State.RunAway);
    _fsm.AddTransition(State.WalkAway, ShouldRunAway, State.RunAway);
    _fsm.AddTransition(State.FollowPlayer, ShouldRunAway, State.RunAway);

    // Only Look branches into following, eating or walking away, and these checks are added in
    // that order.
    _fsm.AddTransition(State.Look, ShouldFollowPlayer, State.FollowPlayer, false);
    _fsm.AddTransition(State.Look, ShouldEat, State.Eat, false);
    _fsm.AddTransition(State.Look, ShouldWalkAway, State.WalkAway, false);
  }

  private void OnEnable()
  {
    // Every enable restarts in Wander with the flee flag cleared and the handlers attached;
    // OnDisable detaches them, so repeated enables don't stack duplicate handlers.
    _fsm.GoToState(State.Wander);
    isRunningAway = false;
    _damageable.OnReceiveDamage += HandleOnReceiveDamage;
    _damageable.OnDeath += HandleOnDeath;
    _habitatSet = false;
  }

  private void OnDisable()
  {
    _damageable.OnReceiveDamage -= HandleOnReceiveDamage;
    _damageable.OnDeath -= HandleOnDeath;
  }

  private void Update()
  {
    // A dead deer's state machine stops advancing.
    if (_damageable.isDead) return;
    _fsm.Update();
  }

  // State machine
  private class State
  {
    public const int Wander = 0;
    public const int Look = 1;
    public const int Eat = 2;
    public const int WalkAway = 3;
    public const int RunAway = 4;
    public const int FollowPlayer = 5;
  }

  #region States

  private IEnumerator Wander()
  {
    // Facing is read from the horizontal scale: at scale -1 the deer walks with direction -1, and
    // a 30% roll turns it to 1.
    int direction = (int)transform.localScale.x;
    if (Random.value < 0.3f)
      direction *= -1;
    _mover.SetSpeed(walkSpeed, direction);
    yield return new WaitForSeconds(Random.Range(3f, 6f));
  }

  private IEnumerator Look()
  {
    _mover.Stop();
    yield return new WaitForSeconds(3.2f);
  }

  private bool ShouldEat()
  {
    return Random.value < 0.5f;
  }

  private IEnumerator Eat()
  {
    _mover.Stop();
    _animator.SetBool("Eating", true);
    yield return new WaitForSeconds(Random.Range(3f, 4f));
    _animator.SetBool("Eating", false);
  }

  /// <summary>
  /// Side effect: the closest object in alert range is kept in _threat for WalkAway.
  /// </summary>
  private bool ShouldWalkAway()
  {
    _threat = _alertScanner.GetClosest();
    return IsThreat(_threat);
  }

  private IEnumerator WalkAway()
  {
    if (_threat == null)
    {
      _mover.SetSpeed(walkSpeed);
    }
    else
    {
      // Walks to the side away from the threat: a threat at x 2 and the deer at x 5 give direction
      // 1.
      int direction = _threat.transform.localPosition.x <
      transform.localPosition.x ? 1 : -1;
      _mover.SetSpeed(walkSpeed, direction);
    }
    yield return new WaitForSeconds(Random.Range(5f, 8f));
  }

  /// <summary>
  /// Also overwrites _threat, which RunAway then flees from.
  /// </summary>
  private bool ShouldRunAway()
  {
    _threat = _threatScanner.GetClosest();
    return IsThreat(_threat);
  }

  private IEnumerator RunAway()
  {
    isRunningAway = true;
    _animator.SetBool("Eating", false);

    float pos = transform.position.x;
    SetHabitatIfEmpty();
    // Positive means the deer stands outside its habitat: with habitat 10..30 and x 40 the value
    // is max(10, -30) = 10, while any point inside gives a negative value.
    float habitatDistance = Mathf.Max(pos - _habitat.max, _habitat.min - pos);

    // With no known threat, or on a 20% roll when more than 5 units outside the habitat, the deer
    // runs to a random point in the habitat and the coroutine waits until the mover arrives.
    if (_threat == null || (habitatDistance > 5f && Random.value < 0.2f))
    {
      _mover.SetGoal(Random.Range(_habitat.min, _habitat.max), runSpeed);
      while (_mover.movingToGoal) yield return null;
    }
    else
    {
      float threatPos = _threat.transform.position.x;
      // Away from the threat by default, but flipped when the threat is within chaseDistance: a
      // deer at 5 with a threat at 6 gets -1, then 1 because the gap of 1 is under 2.5. Mathf.Sign
      // returns 1 when the positions are equal.
      int direction = (int)Mathf.Sign(pos - threatPos);
      if (Mathf.Abs(threatPos - pos) < chaseDistance)
        direction *= -1;
      _mover.SetSpeed(runSpeed, direction);
      yield return new WaitForSeconds(Random.Range(3f, 4f));
    }
    isRunningAway = false;
  }

  private bool ShouldFollowPlayer()
  {
    Player player = Managers.kingdom.player;
    // Follows only while the steed attracts deer, the player is not running and the horizontal gap
    // is under 4 units.
    return player.steed.attractsDeer && !player.isRunning &&
    Mathf.Abs(player.transform.position.x - transform.position.x) < 4f;
  }

  private IEnumerator FollowPlayer()
  {
    Player player = Managers.kingdom.player;
    attractedToPlayerSound.Play(transform.position, -1);
    Pool.SpawnGO(heartsParticles,
    transform.TransformPoint(new Vector3(0f, 0.6f, -0.001f)),
    Quaternion.identity, null, false, false);
    // First follow closely
    _mover.SetGoal(player.gameObject, walkSpeed, 0.5f, Mover.OffsetMode.Distance);
    // 1.5 seconds of close following before the loose phase.
    yield return new WaitForSeconds(1.5f);
    float playerDist = Mathf.Abs(player.transform.position.x -
    transform.position.x);
    // Then follow loosely while the steed attracts deer and the rider does not gallop off
    while (player.steed.attractsDeer && !player.isRunning)
    {
      // Each round picks a spot within 3 units of the player, walking if the last measured gap was
      // under 3 and running otherwise, so a lagging deer catches up.
      _mover.SetGoal(player.transform.position.x + Random.Range(-3f, 3f),
      playerDist < 3f ? walkSpeed : runSpeed);
      yield return new WaitForSeconds(Random.Range(2f, 4f));
      playerDist = Mathf.Abs(player.transform.position.x -
      transform.position.x);
    }
  }
  #endregion

  #region Events

  private void HandleOnReceiveDamage(int damageMultiplier,
  GameObject hitter, DamageSource source)
  {
    // Any hit sends the deer fleeing from whatever hit it, whichever state it was in.
    RunAwayFrom(hitter);
  }

  private void HandleOnDeath(GameObject other)
  {
    // Drop coins.
    for (int i = 0; i < numCoinsDropped; i++)
    {
      // Each coin gets its own random sideways push of up to 0.7 in either direction.
      Coin coin = Pool.Spawn(Managers.holder.coinPrefab);
      coin.Drop(gameObject, new Vector2(Random.Range(-0.7f, 0.7f), 0.7f),
      new Vector2(0f, 0.4f), Droppable.PickUpPolicy.Nobody);
    }

    // Increment stat
    Managers.stats.Increment(Stat.HuntedDeers, 1);
  }
  #endregion

  #region Habitat

  private void SetHabitatIfEmpty()
  {
    if (_habitatSet) return;
    float pos = transform.position.x;
    // Fallback span of 10 units on either side, kept when there are no forests.
    _habitat.min = pos - 10f;
    _habitat.max = pos + 10f;
    float minDist = float.MaxValue;
    foreach (Forest forest in Managers.world.forests)
    {
      Rect region = forest.GetRegion();
      // Uses the same edge measure as RunAway, so a forest containing the deer scores negative and
      // wins: at x 50, a forest at 0..40 scores 10 and one at 45..100 scores -5.
      float distToEdge = Mathf.Max(pos - region.xMax,
      region.xMin - pos);
      if (distToEdge < minDist)
      {
        minDist = distToEdge;
        _habitat.min = region.xMin;
        _habitat.max = region.xMax;
      }
    }
    _habitatSet = true;
  }
  #endregion

  public void RunAwayFrom(GameObject threat)
  {
    // Set before switching, so RunAway flees from this object rather than a scanner result.
    _threat = threat;
    _fsm.GoToState(State.RunAway);
  }

  private bool IsThreat(GameObject scannedObject)
  {
    if (scannedObject == null) return false;

    var player = scannedObject.GetComponent<Player>();
    if (player != null)
    {
      // A player standing still, or riding a steed that attracts deer, is not a threat; any other
      // scanned object is.
      if (!player.isMoving || player.steed.attractsDeer)
        return false;
    }

    return true;
  }
}
