/*
 * A boss enemy whose behaviour runs on a StateMachine that starts in Chase and can move only from
 * Chase into Puke, Throw or Bash; each of those states is registered with Chase as its last
 * argument. The transition checks are added in the order ShouldPuke, ShouldThrow, ShouldBash.
 * ShouldThrow also stores the stuck boulder it found in _collidingBoulder, which Throw then
 * attaches to the hand and OnAnimBoulderRelease launches and clears. Damage received sets
 * _pukeNow, and Puke clears it. Only _hasReachedCenter is saved and restored through IPersistent.
 */
using System.Collections;
using UnityEngine;

public class Boss : MonoBehaviour, IPersistent
{
    // Prefabs
    public Troll trollPrefab;

    // Sounds
    [Header("Sounds")]
    public AudioEmitter bashLeftSound;
    public AudioEmitter bashRightSound;
    public AudioEmitter throwSound;
    public AudioEmitter pukeSound;

    // Stats
    public int hitDamage;
    /// <summary>
    /// Rectangle in local space: its xMax sets how far ahead the bash scanner reaches, and
    /// OnAnimBashImpact turns its corners into world space for the damage area.
    /// </summary>
    public Rect hitBox;
    public float walkSpeed = 0.8f;
    public float pukePlayerRange = 8f;
    /// <summary>
    /// The minimum number of seconds between pukes, measured from _lastPuked. Because _lastPuked
    /// starts at 0, the first puke is only possible once Time.time passes 10 seconds (with the
    /// default).
    /// </summary>
    public float pukeInterval = 10f;
    public int pukeAmount = 3;
    /// <summary>
    /// Multiplied by localScale.x, so trolls land 0.8–1.2 units in front of a boss at scale 1 and
    /// −1.2 to −0.8 at scale −1.
    /// </summary>
    public FloatRange pukeOffset = new FloatRange (0.8f, 1.2f);
    public FloatRange throwForce = new FloatRange(3f, 4f);

    // Links
    [Header("Links")]
    public Transform hand;

    // Privates
    private Mover _mover;
    private Animator _animator;
    private Damageable _damageable;
    private Enemy _enemy;
    /// <summary>
    /// Flipped on every Bash, so punches alternate between left and right.
    /// </summary>
    private bool _doLeftPunch;
    private StateMachine _fsm;
    private Scanner _bashScanner;
    private Scanner _playerScanner;
    private Scanner _boulderScanner;
    private bool _hasReachedCenter;
    /// <summary>
    /// Set as a side effect of every ShouldThrow call and read later by Throw and
    /// OnAnimBoulderRelease, so it must still hold the boulder when the release happens.
    /// </summary>
    private Boulder _collidingBoulder;
    private float _lastPuked;
    /// <summary>
    /// Lets a puke start without the player in range once damage has been taken, but the
    /// pukeInterval cooldown still applies.
    /// </summary>
    private bool _pukeNow;
    private static readonly int APBash = Animator.StringToHash("Bash");
    private static readonly int APBashLeft = Animator.StringToHash("BashLeft");
    private static readonly int APThrow = Animator.StringToHash("Throw");
    private static readonly int APPuke = Animator.StringToHash("Puke");
    /// <summary>
    /// Shared buffer for bash overlaps. OverlapAreaNonAlloc fills at most 16 entries, so any
    /// colliders beyond the sixteenth are not damaged.
    /// </summary>
    private static Collider2D[] _hitColliders = new Collider2D[16];
    private class State
    {
        public const int Chase = 0;
        public const int Bash = 1;
        public const int Puke = 2;
        public const int Throw = 3;
    }

    private void Awake ()
    {
        _mover = Require.Component<Mover>(this);
        _animator = Require.Component<Animator>(this);
        _damageable = Require.Component<Damageable>(this);
        _enemy = Require.Component<Enemy>(this);
        _fsm = new StateMachine (State.Chase, this, false);
        _fsm.AddState(State.Chase, null, Chase, State.Chase);
        _fsm.AddState(State.Bash, null, Bash, State.Chase);
        _fsm.AddState(State.Throw, null, Throw, State.Chase);
        _fsm.AddState(State.Puke, null, Puke, State.Chase);
        _fsm.AddTransition(State.Chase, ShouldPuke, State.Puke);
        _fsm.AddTransition(State.Chase, ShouldThrow, State.Throw);
        _fsm.AddTransition(State.Chase, ShouldBash, State.Bash);
        // The range is hitBox.xMax, so a Bash starts only when a target is within the same forward
        // reach that OnAnimBashImpact later damages.
        _bashScanner = new Scanner(transform, LayerMask.GetMask("Obstacles", "Player", "Citizens"),
            hitBox.xMax, 3f, 1f);
        // The bash and player scanners get a rear range of zero, while the boulder scanner keeps
        // its default.
        _bashScanner.rangeBehind = 0f;
        _playerScanner = new Scanner(transform, LayerMask.GetMask("Player"), pukePlayerRange, 3f, 1f);
        _playerScanner.rangeBehind = 0f;
        _boulderScanner = new Scanner(transform, LayerMask.GetMask("Projectiles"), 0.6f, 6f, 1f);
    }

    private void OnEnable ()
    {
        // Cleared on each enable so a damage flag left from before disabling cannot trigger a puke
        // right away.
        _pukeNow = false;
        _damageable.OnReceiveDamage += HandleOnReceiveDamage;
        _damageable.OnDeath += HandleOnDeath;
    }

    private void OnDisable ()
    {
        _damageable.OnReceiveDamage -= HandleOnReceiveDamage;
        _damageable.OnDeath -= HandleOnDeath;
    }

    private void Update ()
    {
        // Nothing runs once dead. Retreat is done by damaging itself for its current hitPoints
        // rather than by walking away.
        if (!_damageable.isDead)
        {
            _fsm.Update();
            if (_enemy.shouldRetreat)
            {
                _damageable.ReceiveDamage(_damageable.hitPoints, gameObject, DamageSource.Ogre);
            }
        }
    }

    private IEnumerator Chase()
    {
        // Walks to the campfire until it has arrived once. After that it follows the player only
        // while the player has the crown; if the crown is lost, it goes back to the campfire.
        if (!_hasReachedCenter || !Managers.kingdom.player.hasCrown)
        {
            _mover.SetGoal(Managers.kingdom.campfirePosition, walkSpeed);
            while (_mover.movingToGoal)
            {
                yield return null;
            }
            _hasReachedCenter = true;
        }
        else
        {
            _mover.SetGoal(Managers.kingdom.player.gameObject, walkSpeed, 0f, Mover.OffsetMode.Distance);
            while (_mover.movingToGoal)
            {
                // While following the player, the loop checks only once per second whether the
                // goal has been reached.
                yield return new WaitForSeconds(1f);
            }
        }
    }

    private IEnumerator Bash()
    {
        // Stops moving before the punch. The damage itself is dealt later in OnAnimBashImpact, and
        // the 1.2 s wait keeps the state busy meanwhile.
        _mover.Stop();
        _doLeftPunch = !_doLeftPunch;
        _animator.SetBool(APBashLeft, _doLeftPunch);
        _animator.SetTrigger(APBash);
        if (_doLeftPunch)
        {
            bashLeftSound.Play(transform.position);
        }
        else
        {
            bashRightSound.Play(transform.position);
        }
        yield return new WaitForSeconds(1.2f);
    }

    private IEnumerator Throw()
    {
        _mover.Pause(2f);
        _animator.SetTrigger(APThrow);
        // Parenting with worldPositionStays false and a zero local position snaps the boulder into
        // the hand. SetFake makes it kinematic so it follows the hand instead of falling.
        _collidingBoulder.transform.SetParent(hand, false);
        _collidingBoulder.transform.localPosition = Vector3.zero;
        _collidingBoulder.SetFake();
        yield return new WaitForSeconds(2.6f);
    }

    private IEnumerator Puke()
    {
        _pukeNow = false;
        _mover.Stop();
        // The cooldown is stamped when the puke starts, so pukeInterval counts from the start of
        // one puke to the start of the next.
        _lastPuked = Time.time;
        _animator.SetTrigger(APPuke);
        pukeSound.Play(transform.position);
        yield return new WaitForSeconds(0.5f);
        // The trolls spawn 0.5 s after the trigger. Each gets its own random offset and a small z
        // step in front of the boss.
        for (int i = 0; i < pukeAmount; ++i)
        {
            Troll troll = Pool.Spawn(trollPrefab);
            troll.transform.SetParent(transform.parent);
            troll.transform.position = transform.position +
                                       new Vector3(transform.localScale.x * pukeOffset.Random(), 0f, 0.001f);
        }
        yield return new WaitForSeconds(1f);
    }

    private bool ShouldBash()
    {
        var target = _bashScanner.GetAny();
        if (target != null)
        {
            // The Damageable may be on the hit object or on its direct parent. Only targets that
            // Ogre damage can hurt cause a Bash.
            var damageable = target.GetComponent<Damageable>() ??
                             target.transform.parent.GetComponent<Damageable>();
            if (damageable != null && damageable.IsDamagedBy(DamageSource.Ogre))
            {
                return true;
            }
        }
        return false;
    }

    private bool ShouldThrow()
    {
        var target = _boulderScanner.GetAny();
        if (target != null)
        {
            _collidingBoulder = target.GetComponent<Boulder>();
            if (_collidingBoulder != null && _collidingBoulder.isStuck)
            {
                // The boulder must be stuck and lined up with the hand within 1/32 unit: for
                // example, a boulder at x 10.02 with the hand at x 10.00 differs by 0.02, which is
                // under 0.03125, so the throw starts.
                if (Mathf.Abs(_collidingBoulder.transform.position.x - hand.position.x) < 0.03125f)
                {
                    return true;
                }
            }
        }
        return false;
    }

    private bool ShouldPuke()
    {
        // Both conditions are required: the cooldown must have expired, and either damage was
        // taken or the player is in range.
        if (Time.time - _lastPuked > pukeInterval)
        {
            if (_pukeNow || _playerScanner.IsAny())
            {
                return true;
            }
        }
        return false;
    }

    public void OnAnimBashImpact()
    {
        Camera.main.GetComponent<MainCamera>().Shake(transform.position);
        int mask = LayerMask.GetMask("Player", "Citizens", "Obstacles");
        // TransformPoint applies the boss's scale, so a negative localScale.x mirrors the hit box
        // to the other side. OverlapArea accepts the two corners in either order.
        Vector2 bottomLeft = transform.TransformPoint(hitBox.min);
        Vector2 topRight = transform.TransformPoint(hitBox.max);
        int count = Physics2D.OverlapAreaNonAlloc(bottomLeft, topRight, _hitColliders, mask);
        for (int i = 0; i < count; i++)
        {
            // Looks up the Damageable on the collider or its ancestors, and skips anything Ogre
            // damage cannot hurt.
            var damageable = _hitColliders[i].GetComponentInParent<Damageable>();
            if (damageable != null && damageable.IsDamagedBy(DamageSource.Ogre))
            {
                damageable.ReceiveDamage(hitDamage, gameObject, DamageSource.Ogre);
            }
        }
    }

    public void OnAnimBoulderRelease()
    {
        // Aims forward and up at 45°: with localScale.x −1 and a force roll of 3.5, the force is
        // (−3.5, 3.5). Boulder.Launch marks it as enemy-launched unless this object has a Catapult
        // component.
        _collidingBoulder.Launch(new Vector2(transform.localScale.x, 1f) * throwForce.Random(), gameObject);
        // Moves the boulder from the hand back to the boss's parent and clears the reference, so
        // the next throw needs a new ShouldThrow hit.
        _collidingBoulder.transform.SetParent(transform.parent);
        _collidingBoulder = null;
        throwSound.Play(transform.position);
    }

    private void OnDrawGizmosSelected ()
    {
        Util.DrawHitBox(transform, hitBox);
    }

    private void OnTriggerEnter2D (Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            // Any object tagged Player that touches the boss trigger is made to rear.
            other.GetComponent<Player>().Rear();
        }
    }

    private void HandleOnReceiveDamage(int damageMultiplier, GameObject damager, DamageSource source)
    {
        // Every amount of damage counts the same; it only arms the next puke.
        _pukeNow = true;
    }

    private void HandleOnDeath(GameObject killer)
    {
        Managers.stats.Increment(Stat.KilledEnemies, 1f);
        // Counts the kill once and returns the boss to the pool after a 10-second delay.
        Pool.Despawn(gameObject, 10f);
    }

    /// <summary>
    /// Only the campfire flag persists. After loading, Chase goes straight to following a crowned
    /// player.
    /// </summary>
    object IPersistent.RetrieveData()
    {
        return new BossData
        {
            hasReachedCenter = _hasReachedCenter
        };
    }

    void IPersistent.ApplyData(object data)
    {
        BossData bossData = data as BossData;
        _hasReachedCenter = bossData.hasReachedCenter;
    }
}
