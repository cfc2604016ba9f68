/*
 * Runs a companion dog through coroutine states that a StateMachine advances each frame. The dog
 * follows or wanders near the kingdom's player, and barks toward the nearest portal that spawned
 * enemies. While its scanner finds an enemy it cowers beside the player. It can also be picked up,
 * sent onto a boat or made to run off. Manager events set the portal to bark at, and the
 * Droppable's pickup event forces the PickedUp state. Panting and barking share one timestamp, so
 * either sound holds off the other for soundInterval seconds.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class Dog : MonoBehaviour, IPersistent
{
  private static readonly int APBarking = Animator.StringToHash("Barking");
  private static readonly int APJump = Animator.StringToHash("Jump");
  private static readonly int APSpeed = Animator.StringToHash("Speed");

  public float moveSpeed;

  public float maxPlayerDist = 10;
  public float soundInterval = 15;

  public AudioEmitter pantingSound;

  public AudioEmitter barkSound;

  public float boatJumpDelay = 8;

  /// <summary>
  /// Wraps the SpriteFX recolor, so it needs Awake to have run. Instantiate runs Awake on an active
  /// prefab before returning, which lets DogSpawn override the default grey set there.
  /// </summary>
  public Color color
  {
    set { _spriteFX.recolorB = value; }
    get { return _spriteFX.recolorB; }
  }

  private Mover _mover;
  private Animator _animator;
  private SpriteFX _spriteFX;
  private Droppable _droppable;
  private StateMachine _fsm;
  private Scanner _enemyScanner;
  private Portal _barkingAt;
  private GameObject _enemy;
  private Player _player;
  /// <summary>
  /// Time of the last pant or bark; Idle and Bark both compare against it with soundInterval.
  /// </summary>
  private float _lastSoundPlayed;
  private Boat _boat;

  private class State
  {
    public const int Follow = 0;
    public const int Bark = 1;
    public const int Cower = 2;
    public const int Idle = 3;
    public const int RunAway = 4;
    public const int PickedUp = 5;
    public const int JumpOnBoat = 6;
  }


  #region Unity Lifecycle

  private void Awake()
  {
    _mover = Require.Component<Mover>(this);
    _animator = Require.Component<Animator>(this);
    _spriteFX = Require.Component<SpriteFX>(this);
    _droppable = Require.Component<Droppable>(this);

    _fsm = new StateMachine(State.Follow, this, false);
    
    _fsm.AddState(State.Follow, null, Follow, State.Idle,   true);
    _fsm.AddState(State.Idle,   null, Idle,   State.Follow, true);
    _fsm.AddState(State.Bark,   null, Bark,   State.Idle,   true);
    _fsm.AddState(State.Cower,  null, Cower,  State.Idle,   true);

    _fsm.AddState(State.RunAway,    null, RunAway,    null,       false);
    _fsm.AddState(State.PickedUp,   null, PickedUp,   State.Idle, false);
    _fsm.AddState(State.JumpOnBoat, null, JumpOnBoat, null,       false);

    // ShouldCower stores the scanned enemy in _enemy as a side effect, and Cower calls it again on
    // each loop to decide when to stop.
    _fsm.AddTransition(null,         ShouldCower,  State.Cower,  true);
    _fsm.AddTransition(State.Idle,   ShouldFollow, State.Follow, false);
    _fsm.AddTransition(State.Idle,   ShouldBark,   State.Bark,   true);
    _fsm.AddTransition(State.Follow, ShouldBark,   State.Bark,   true);

    _enemyScanner = new Scanner(transform, LayerMask.GetMask("Enemies"), 10, 1, 6);

    _spriteFX.recolorB = new Color(0.8f, 0.8f, 0.8f, 1);
  }

  private void OnEnable()
  {
    // Paired with the removals in OnDisable so a disabled or destroyed dog receives no portal,
    // safety or pickup events.
    Managers.enemies.OnEnemiesSpawned += HandleOnEnemiesSpawned;
    Managers.kingdom.OnBecameSafe += HandleOnBecameSafe;
    _droppable.OnPickedUp += HandleOnPickedUp;
  }

  private void OnDisable()
  {
    Managers.enemies.OnEnemiesSpawned -= HandleOnEnemiesSpawned;
    Managers.kingdom.OnBecameSafe -= HandleOnBecameSafe;
    _droppable.OnPickedUp -= HandleOnPickedUp;
  }

  private void Update()
  {
    _fsm.Update();
  }

  #endregion


  public void RunAwayNow()
  {
    _fsm.GoToState(State.RunAway);
  }

  #region Event Handlers

  private void HandleOnEnemiesSpawned(Portal portal)
  {
    var pos = transform.position.x;
    var dist = Mathf.Abs(portal.transform.position.x - pos);
    // Keeps the nearest portal along x. With the dog at 0 and the current target at 20, a portal
    // spawning at -12 replaces it because 12 < 20.
    if (_barkingAt == null || dist < Mathf.Abs(_barkingAt.transform.position.x - pos))
    {
      _barkingAt = portal;
    }
  }

  private void HandleOnBecameSafe()
  {
    _barkingAt = null;
  }
  
  private void HandleOnPickedUp(Droppable droppable)
  {
    if (_player != null)
    {
      // Clearing _player lets Follow, Bark or Cower link the kingdom's player again once the dog
      // is free.
      _player.RemoveDog();
      _player = null;
    }
    _fsm.GoToState(State.PickedUp);
  }

  #endregion


  #region Behaviors

  private bool ShouldFollow()
  {
    var player = Managers.kingdom.player;
    // Idle hands over to Follow when the player runs or gets more than maxPlayerDist (10 by
    // default) away along x.
    return player.isRunning || Mathf.Abs(player.transform.position.x - transform.position.x) > maxPlayerDist;
  }

  private IEnumerator Follow()
  {
    if (_player == null && Managers.kingdom.player != null)
    {
      _player = Managers.kingdom.player;
      _player.SetDog(this);
    }

    // Follow ends once the mover reaches a point 1.5 units from the player.
    _mover.SetGoal(_player.gameObject, moveSpeed, 1.5f, Mover.OffsetMode.Distance);

    while (_mover.movingToGoal)
    {
      yield return null;
    }
  }

  private IEnumerator Idle()
  {
    _animator.SetBool(APBarking, false);

    yield return new WaitForSeconds(0.75f);

    // Wanders to a random spot within 5 units on either side, then pants if soundInterval has
    // passed and rests 3 to 10 seconds.
    _mover.SetGoal(transform.position.x + Random.Range(-5f, 5f), moveSpeed);

    while (_mover.movingToGoal)
    {
      yield return null;
    }

    if (Time.time - _lastSoundPlayed > soundInterval)
    {
      pantingSound.Play(transform.position);
      _lastSoundPlayed = Time.time;
    }

    _mover.Stop();

    yield return new WaitForSeconds(Random.Range(3f, 10f));
  }

  private bool ShouldBark()
  {
    return _barkingAt != null;
  }

  private IEnumerator Bark()
  {
    if (_barkingAt == null)
    {
      yield return new WaitForSeconds(1);
      yield break;
    }

    if (_player == null && Managers.kingdom.player != null)
    {
      _player = Managers.kingdom.player;
      _player.SetDog(this);
    }
    var playerPos = _player.transform.position.x;
    var pos = transform.position.x;
    // The direction comes from the player's position, not the dog's, so the dog lines up on the
    // portal side of the player.
    var barkDir = Mathf.Sign(_barkingAt.transform.position.x - playerPos);

    // Bark standing pretty at a comfortable distance 
    if (Mathf.Abs(playerPos - pos) < 4)
    {
      // Within 4 units of the player the dog stops and faces the portal. If soundInterval has
      // passed it barks 2 to 4 times (the int Random.Range excludes 5), 0.55 s apart.
      _animator.SetBool(APBarking, true);
      _mover.Stop();
      _mover.SetDirection((int)barkDir);

      if (Time.time - _lastSoundPlayed > soundInterval)
      {
        _lastSoundPlayed = Time.time;
        for (var numBarks = Random.Range(2, 5); numBarks > 0; numBarks--)
        {
          barkSound.Play(transform.position);
          yield return new WaitForSeconds(0.55f);
        }
      }

      _animator.SetBool(APBarking, false);

      yield return new WaitForSeconds(1.5f);
    }
    // Move into barking position
    else
    {
      // Otherwise it walks to 2 units past the player toward the portal. A player at 10 and a
      // portal at 40 give barkDir 1 and a goal of 12.
      _mover.SetGoal(playerPos + barkDir * 2, moveSpeed);

      while (_mover.movingToGoal)
      {
        yield return null;
      }
    }
  }

  private bool ShouldCower()
  {
    _enemy = _enemyScanner.GetAny();
    return _enemy != null;
  }

  private IEnumerator Cower()
  {
    if (_player == null && Managers.kingdom.player != null)
    {
      _player = Managers.kingdom.player;
      _player.SetDog(this);
    }

    // Cowering drops the bark target; only the next spawn event sets it again.
    _barkingAt = null;
    _mover.SetGoal(Managers.kingdom.player.gameObject, moveSpeed, 0, Mover.OffsetMode.Distance);
    while (ShouldCower())
    {
      barkSound.Play(transform.position);
      // Barking stays on after cowering ends; Idle clears it.
      _animator.SetBool(APBarking, true);
      yield return new WaitForSeconds(Random.Range(3f, 6f));
    }
  }

  private IEnumerator PickedUp()
  {
    _mover.Stop();
    _animator.SetFloat(APSpeed, 0);
    // A dog picked up mid-bark stops barking.
    _animator.SetBool(APBarking, false);

    // Polls every 3 seconds, so leaving this state can trail the drop by up to that long.
    while (_droppable.pickedUp)
    {
      yield return new WaitForSeconds(3);
    }
  }

  public void DoJumpOnBoat(Boat boat)
  {
    _boat = boat;
    _fsm.GoToState(State.JumpOnBoat);
  }

  private IEnumerator JumpOnBoat()
  {
    // Go on board
    var elapsed = 0f;
    // For boatJumpDelay seconds (8 by default) the dog walks to random formation offsets from 0 to
    // -4 around the boat, barking and pausing 0.5 to 1 s between moves. Both walking frames and
    // pauses add to elapsed.
    while (elapsed < boatJumpDelay)
    {
      var distance = Random.Range(0, -4f);
      _mover.SetGoal(_boat.gameObject, moveSpeed, distance, Mover.OffsetMode.Formation);
      while (_mover.movingToGoal && elapsed < boatJumpDelay)
      {
        elapsed += Time.deltaTime;
        yield return null;
      }
      
      // Transition
      _mover.Stop();
      barkSound.Play(transform.position);
      var delay = Random.Range(0.5f, 1f);
      yield return new WaitForSeconds(delay);
      elapsed += delay;
    }
    
    // Jump
    _mover.Stop();
    _animator.SetTrigger(APJump);
    barkSound.Play(transform.position);

    // Stick on the deck
    var deckPos = Boat.DeckLeft;
    // Parenting to the boat body makes the boat carry the dog, and the local tweens below aim at
    // the deck point.
    transform.SetParent(_boat.body);
    // X, Y and Z tween over 0.7, 0.5 and 0.3 s, and the InBack ease on Y dips before rising;
    // together these form the jump arc.
    transform.DOLocalMoveX(deckPos.x, 0.7f);

    // Jump arc
    transform.DOLocalMoveY(deckPos.y, 0.5f).SetEase(Ease.InBack);
    transform.DOLocalMoveZ(deckPos.z, 0.3f);

    // Proper layers for collision
    gameObject.layer = LayerMask.NameToLayer("CollideWithGround");
    // A kinematic body is no longer moved by gravity or forces, so the dog stays on the deck.
    GetComponent<Rigidbody2D>().isKinematic = true;
  }

  private IEnumerator RunAway()
  {
    // Run off the screen
    _mover.SetGoal(Managers.kingdom.campfirePosition, moveSpeed);

    // Let the player see her off, don't despawn her immediately.
    yield return new WaitForSeconds(10);
    // Destroyed after 10 seconds whether or not the dog reached the campfire.
    Destroy(gameObject);
  }

  #endregion

  #region Save/Load/Clear

  object IPersistent.RetrieveData()
  {
    return new DogData()
    {
      color = _spriteFX.recolorB
    };
  }

  void IPersistent.ApplyData(object data)
  {
    // A direct cast, so data of any other type throws InvalidCastException.
    var dogData = (DogData)data;
    _spriteFX.recolorB = dogData.color;
  }

  #endregion
}
