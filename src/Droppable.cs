/*
 * Lets an item be dropped, carried and picked up under a policy that relaxes over time. Drop
 * places and launches the item, then sets pickUpPolicy, whose setter restarts RunStateMachine.
 * That coroutine moves Nobody, AnybodyExceptDropper and OnlyClaimer toward Anybody after their
 * cooldowns, and with selfDestruct it fades out and despawns an unclaimed item. CanBePickedUp
 * checks the current policy, and setting pickedUp fires OnPickedUp and ends the coroutine at its
 * next check. The fake flag turns physics and colliders off, and DropInWater sinks the item below
 * a random water line.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

[RequireComponent(typeof(Collider2D))]
public class Droppable : MonoBehaviour
{
  private static readonly int APSplash = Animator.StringToHash("Splash");
  
  public enum PickUpPolicy
  {
    Anybody,
    AnybodyExceptDropper,
    OnlyClaimer,
    Nobody,
  }

  public event System.Action<Droppable> OnPickedUp;

  public bool pauseAnimationWhenFake;

  public float nobodyCooldown;
  public float onlyReceiverCooldown;
  public float exceptDropperCooldown;
  public float anybodyCooldown;
  public bool selfDestruct;

  public AudioEmitter splashSound;

  [Header("Internal")]
  public GameObject dropper;
  public GameObject friendlyClaimer;
  public GameObject enemyClaimer;
  private Collider2D _physicalCollider;
  private Collider2D _collider;
  private Animator _animator;
  protected Rigidbody2D _rigidbody;
  private SpriteFX _spriteFX;
  private Sprite _initialSprite;

  public bool droppedByPlayer { get; set; }
  public bool droppedByWildlife { get; private set; }
  private Coroutine _stateMachineRoutine;

  private float _originalNobodyCooldown;
  private bool _pickedUp;
  private bool _fake;
  private PickUpPolicy _currentPolicy;

  public bool pickedUp
  {
    get
    {
      return _pickedUp;
    }
    set
    {
      // OnPickedUp fires only on a change from false to true. Setting true twice raises it once,
      // and setting false raises nothing.
      if (value != _pickedUp)
      {
        _pickedUp = value;
        if (_pickedUp)
        {
          if (OnPickedUp != null)
          {
            OnPickedUp(this);
          }
        }
      }
    }
  }

  /// <summary>
  /// Fake means: no collisions and physics.
  /// </summary>
  public bool fake
  {
    get
    {
      return _fake;
    }
    set
    {
      // Faking also stops the policy coroutine, so the item neither relaxes its policy nor
      // self-destructs until pickUpPolicy is set again.
      if (value)
      {
        _rigidbody.isKinematic = true;
        _rigidbody.velocity = Vector2.zero;
        _collider.enabled = false;
        _physicalCollider.enabled = false;

        if (pauseAnimationWhenFake)
        {
          _animator.enabled = false;
          GetComponent<SpriteRenderer>().sprite = _initialSprite;
        }

        if (_stateMachineRoutine != null)
        {
          StopCoroutine(_stateMachineRoutine);
          _stateMachineRoutine = null;
        }
      }
      else
      {
        _rigidbody.isKinematic = false;
        _collider.enabled = true;
        _physicalCollider.enabled = true;

        if (pauseAnimationWhenFake)
        {
          _animator.enabled = true;
        }
      }

      _fake = value;
    }
  }

  public PickUpPolicy pickUpPolicy
  {
    get
    {
      return _currentPolicy;
    }
    set
    {
      // Restarting means a new policy always begins its cooldown from zero.
      if (_stateMachineRoutine != null)
      {
        StopCoroutine(_stateMachineRoutine);
      }
      
      _currentPolicy = value;
      _stateMachineRoutine = StartCoroutine(RunStateMachine());
    }
  }

  private void Awake()
  {
    if (pauseAnimationWhenFake)
    {
      _animator = Require.Component<Animator>(this);
      _initialSprite = Require.Component<SpriteRenderer>(this).sprite;
    }
    // The physical collider sits on the first child, and the trigger collider on this object.
    _physicalCollider = Require.Component<Collider2D>(transform.GetChild(0));
    _collider = Require.Component<Collider2D>(this);
    _rigidbody = Require.Component<Rigidbody2D>(this);
    _spriteFX = Require.ComponentInChildren<SpriteFX>(this);

    // Kept so OnDisable can undo any change made to the public nobodyCooldown.
    _originalNobodyCooldown = nobodyCooldown;
  }

  public virtual void OnEnable()
  {
    // Resets all drop and claim state so a pooled instance starts clean each time it is enabled.
    fake = false;
    pickedUp = false;
    dropper = null;
    droppedByPlayer = false;
    droppedByWildlife = false;
    friendlyClaimer = null;
    enemyClaimer = null;
  }

  public virtual void OnDisable()
  {
    // Sets the field directly, so no coroutine runs until pickUpPolicy is next set.
    _currentPolicy = PickUpPolicy.Anybody;
    transform.localScale = Vector3.one;
    transform.rotation = Quaternion.identity;
    _spriteFX.alpha = 1f;
    nobodyCooldown = _originalNobodyCooldown;
    StopAllCoroutines();
    _stateMachineRoutine = null;
  }

  public bool TryFriendlyClaim(GameObject claimer, float duration = 10)
  {
    // The first claimer wins, and the claim lapses after duration seconds (10 by default), freeing
    // the slot.
    if (friendlyClaimer == null)
    {
      friendlyClaimer = claimer;
      StartCoroutine(TimeoutFriendlyClaim(duration));
      return true;
    }

    return false;
  }

  private IEnumerator TimeoutFriendlyClaim(float duration)
  {
    yield return new WaitForSeconds(duration);
    friendlyClaimer = null;
  }

  public bool CanBePickedUp(GameObject character)
  {
    // A held item is never available, whatever the policy.
    if (pickedUp) return false;

    var canPickUp = false;
    switch (_currentPolicy)
    {
      case PickUpPolicy.Anybody:
        canPickUp = true;
        break;
      case PickUpPolicy.AnybodyExceptDropper:
        canPickUp = character != dropper;
        break;
      case PickUpPolicy.OnlyClaimer:
        canPickUp = friendlyClaimer == character;
        break;
      case PickUpPolicy.Nobody:
        canPickUp = false;
        break;
    }

    return canPickUp;
  }

  private IEnumerator RunStateMachine()
  {
    // Example: a drop with Nobody and a friendly claimer waits nobodyCooldown, then holds
    // OnlyClaimer for onlyReceiverCooldown, then becomes Anybody. Anybody without selfDestruct
    // ends the coroutine.
    while (!pickedUp)
    {
      switch (_currentPolicy)
      {
        case PickUpPolicy.Anybody:
          if (selfDestruct)
          {
            // A self-destructing item left at Anybody waits anybodyCooldown, fades over 1 second
            // and returns to the pool.
            yield return new WaitForSeconds(anybodyCooldown);
            // Fade out
            _spriteFX.FadeOut(1, SpriteFX.EndAction.None);
            yield return new WaitForSeconds(1f);
            // Finally delete
            Pool.Despawn(gameObject);
          }
          else
          {
            _stateMachineRoutine = null;
            yield break;
          }
          break;
        case PickUpPolicy.AnybodyExceptDropper:
          yield return new WaitForSeconds(exceptDropperCooldown);
          _currentPolicy = PickUpPolicy.Anybody;
          break;
        case PickUpPolicy.OnlyClaimer:
          yield return new WaitForSeconds(onlyReceiverCooldown);
          _currentPolicy = PickUpPolicy.Anybody;
          break;
        case PickUpPolicy.Nobody:
          yield return new WaitForSeconds(nobodyCooldown);
          if (friendlyClaimer != null)
          {
            _currentPolicy = PickUpPolicy.OnlyClaimer;
          }
          else
          {
            _currentPolicy = PickUpPolicy.Anybody;
          }
          break;
      }
    }
    _stateMachineRoutine = null;
  }

  public void Drop(
    GameObject dropper, 
    Vector2 force, 
    Vector2 offset = default(Vector2), 
    PickUpPolicy policy = PickUpPolicy.Anybody)
  {
    // Physics is turned back on first, because a kinematic body ignores the torque and impulse
    // added below.
    fake = false;
    pickedUp = false;

    // Dropper undefined is used when droppable falls from bushes (not dropped by anyone)
    if (dropper != null)
    {
      this.dropper = dropper;

      // Tags set these flags. DogSpawn, for one, frees its dog only for a coin with
      // droppedByPlayer.
      droppedByPlayer = dropper.CompareTag("Player");
      droppedByWildlife = dropper.CompareTag("Wildlife");

      transform.SetParent(dropper.transform.parent);
      // The x offset follows the dropper's scale. A dropper at (5, 1, 0.5) with scale x -1 and
      // offset (0.5, 0.2) puts the item at (4.5, 1.2, 0.49).
      transform.position = new Vector3(
        dropper.transform.position.x + offset.x * dropper.transform.localScale.x,
        dropper.transform.position.y + offset.y,
        Mathf.Max(0, dropper.transform.position.z - 0.01f)); // Cannot drop things from negative z-depth
    }

    _rigidbody.isKinematic = false;
    // The spin opposes the horizontal push: force.x 4 gives a torque of -1.
    _rigidbody.AddTorque(force.x * -0.25f);
    _rigidbody.AddForce(force, ForceMode2D.Impulse);

    pickUpPolicy = policy;
  }

  /// <summary>
  /// Relaunches from where the item already is, leaving dropper and its flags unchanged.
  /// </summary>
  public void Drop(Vector2 force, PickUpPolicy policy)
  {
    fake = false;
    pickedUp = false;

    _rigidbody.isKinematic = false;
    _rigidbody.AddTorque(force.x * -0.25f);
    _rigidbody.AddForce(force, ForceMode2D.Impulse);

    pickUpPolicy = policy;
  }

  public void DropInWater()
  {
    // Sets the backing field rather than fake, so the body stays dynamic and keeps falling, and
    // the policy coroutine is not stopped.
    _fake = true;
    _rigidbody.velocity *= 0.5f;
    _collider.enabled = false;
    _physicalCollider.enabled = false;

    if (pauseAnimationWhenFake)
    {
      _animator.enabled = false;
      GetComponent<SpriteRenderer>().sprite = _initialSprite;
    }

    StartCoroutine(DropInWaterInternal());
  }

  private IEnumerator DropInWaterInternal()
  {
    // Each item sinks to its own random depth between -0.8 and -0.2 before splashing.
    var waterLine = Random.Range(-0.8f, -0.2f);

    // Tweens z to -2 over half a second while gravity pulls the item down.
    transform.DOMoveZ(-2, 0.5f);

    while (true)
    {
      yield return null;

      // Checked every frame; the splash appears slightly above and in front of the item.
      if (transform.position.y < waterLine)
      {
        // Create a splash in place of the droppable
        var splash = Pool.SpawnGO(
          Managers.holder.splashMidPrefab,
          transform.position + new Vector3(0, 0.125f, -.01f),
          Quaternion.identity,
          Managers.world.gameLayer);
        splash.GetComponent<Animator>().Play(APSplash, -1, 0);
        if (splashSound != null)
        {
          splashSound.Play(transform.position);
        }
        
        // Remove the Droppable
        Pool.Despawn(gameObject);

        // Crowns are really important
        if (tag == "Crown")
        {
          // Losing the crown in water ends the game as lost, after the item is despawned.
          Camera.main.GetComponent<MainCamera>().SetTarget(null);
          Managers.game.EndGame(Game.Result.Lost);
        }

        break;
      }
    }
  }
}
