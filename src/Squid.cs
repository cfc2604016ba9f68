/*
 * Enemy behaviour that flies toward grabbable citizens or toward the campfire, grabs citizens
 * touching its hit box into carry slots, then retreats to a spawner and returns itself and its
 * captives to the pool. A StateMachine runs a repeating Chase coroutine and switches to Retreat
 * when the squid is full, is ordered to retreat, or is near the campfire. Each Update steps the
 * machine, checks for a grab, and pushes the body upward while it is predicted to sink below
 * _flyAltitude, which Chase and Retreat set. OnEnable undoes what death changes, so pooled
 * instances start clean, and IPersistent saves and restores the state and victims.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
class SquidData
{
    /// <summary>
    /// Holds a StateMachine state id; only Retreat is reapplied on load.
    /// </summary>
    public int state;
    public PersistentObjectLink[] victims;
}

public class Squid : MonoBehaviour, IPersistent
{
    class State
    {
        /// <summary>
        /// Integer ids passed to the StateMachine.
        /// </summary>
        public const int Chase = 0;
        public const int Retreat = 1;
    }

    // [PRAGMA] Editor parameters
    public Color spawnOverlayColor;
    public Rect hitBox;

    // [PRAGMA] Child references
    [Header("Links")]
    public PoolSpawner gooSpawner;
    public Transform hands;
    public Transform[] carryPositions;

    private Damageable _damageable;
    private Rigidbody2D _rigidbody;
    private Animator _animator;
    private Mover _mover;
    private CircleCollider2D _physicalCollider;
    private Enemy _enemy;
    private SpriteFX _spriteFX;

    private Scanner _obstacleScanner;
    private Scanner _citizenScanner;
    private int _citizenLayer;

    private StateMachine _fsm;

    private Character _grabTarget;
    /// <summary>
    /// Grabbed characters in grab order; entry i goes to carryPositions[i], and grabbing stops once
    /// the count reaches the number of carry positions.
    /// </summary>
    private List<Character> _victims;

    private Character _collidingCharacter;
    private float _flyAltitude;
    /// <summary>
    /// Counts down every frame; FlyUp resets it, so a new lift burst can start only after
    /// flyDuration plus flyCooldown, 1 s with the defaults.
    /// </summary>
    private float _flyTimeout;
    private bool _isGrabbing;
    private float _originalRadius;
    private float _currentMoveSpeed;
    /// <summary>
    /// Random offset chosen on each activation, in the range -5 to 10, that sets where in the wave
    /// this squid tries to stay.
    /// </summary>
    private float _waveTargetOffset;

    // [PRAGMA] Editor parameters
    public float scanRange = 8;
    public float attackCooldown = 4f;
    public float moveSpeed = 1.2f;
    public float deadRadius = 0.22f;

    // Animation parameters
    private static readonly int APAttack = Animator.StringToHash("Attack");
    private static readonly int APVerticalSpeed = Animator.StringToHash("VerticalSpeed");

    [Header("Flight")]
    public float flyLift = 5.5f;
    public float flyDuration = 0.6f;
    public float flyCooldown = 0.4f;
    public float baseAltitude = 3.5f;

    // [PRAGMA] Animation
    public void OnAnimGrabComplete()
    {
        if (_damageable.isDead)
            return;

        if (_grabTarget != null)
        {
            // GrabCitizen has already added the target, so the newest victim takes slot Count - 1,
            // and the first grab goes to slot 0. Without a target, grabbing simply ends here;
            // otherwise FinalizeGrab clears the flag.
            StartCoroutine(FinalizeGrab(_grabTarget, carryPositions[_victims.Count - 1]));
            _grabTarget = null;
        }
        else _isGrabbing = false;
    }

    #region Initialization

    public void Awake()
    {
        _damageable = Require.Component<Damageable>(this);
        _rigidbody = Require.Component<Rigidbody2D>(this);
        _animator = Require.Component<Animator>(this);
        _mover = Require.Component<Mover>(this);
        _physicalCollider = Require.Component<CircleCollider2D>(Require.ChildWithTag("PhysicalCollider", this));
        _enemy = Require.Component<Enemy>(this);
        _spriteFX = Require.Component<SpriteFX>(this);
        _citizenScanner = new Scanner(transform, LayerMask.GetMask("Citizens"), scanRange, 2f, 1f);
        _obstacleScanner = new Scanner(transform, LayerMask.GetMask("Obstacles"), 4f, 2f, 1f);
        _obstacleScanner.rangeBehind = 1f;
        _originalRadius = _physicalCollider.radius;
        _citizenLayer = LayerMask.GetMask("Citizens");

        _victims = new List<Character>();

        // Chase names itself as nextState, so its coroutine starts again whenever it finishes;
        // Retreat has none and stays current after it ends. The Chase-to-Retreat transition may
        // interrupt Chase's waits.
        _fsm = new StateMachine(State.Chase, this, false);
        _fsm.AddState(State.Chase, null, Chase, State.Chase);
        _fsm.AddState(State.Retreat, null, Retreat);
        _fsm.AddTransition(State.Chase, ShouldRetreat, State.Retreat, true);

        // Disable hand sprites
        foreach (var hand in carryPositions)
            hand.GetComponent<SpriteRenderer>().enabled = false;
    }

    private void OnEnable()
    {
        _currentMoveSpeed = moveSpeed;
        _isGrabbing = false;
        // Queued rather than run at once; the state starts on the next Update.
        _fsm.GoToState(State.Chase);
        // Subscribed here and removed in OnDisable, so pooled reuse never adds a second handler.
        _damageable.OnDeath += HandleOnDeath;
        _spriteFX.overlayAlpha = 0;
        // Undoes the rotation, physics and collider changes that HandleOnDeath makes.
        transform.rotation = Quaternion.identity;
        _rigidbody.constraints = RigidbodyConstraints2D.FreezeRotation;
        _rigidbody.drag = 0.5f;
        _physicalCollider.radius = _originalRadius;
        _waveTargetOffset = Random.Range(-5f, 10f);
    }

    private void OnDisable()
    {
        _isGrabbing = false;
        _damageable.OnDeath -= HandleOnDeath;
    }

    #endregion

    #region States

    private void Update()
    {
        // Keeps counting while dead, but nothing else runs once the squid has died.
        _flyTimeout -= Time.deltaTime;
        if (!_damageable.isDead)
        {
            _fsm.Update();

            if (ShouldGrabCitizen())
                GrabCitizen();

            if (_flyTimeout <= 0)
                if (transform.position.y + 0.5f * _rigidbody.velocity.y < _flyAltitude)
                    StartCoroutine(FlyUp());

            _animator.SetFloat(APVerticalSpeed, _rigidbody.velocity.y);
        }
    }

    // [PRAGMA] Chase
    private IEnumerator Chase()
    {
        // Targets the closest citizen only if it can be grabbed. With no obstacle in range, or an
        // obstacle more than 1 unit from the citizen in x, it heads straight for the citizen. The
        // altitude target is baseAltitude when Util.Between holds for the obstacle's x, the
        // squid's x and the citizen's x, and the citizen's height otherwise.
        var citizen = _citizenScanner.GetClosest();
        var flyToCitizen = false;
        var pos = transform.position.x;

        if (citizen != null)
        {
            var character = citizen.GetComponent<Character>();
            if (character != null && character.CanBeGrabbedNow())
            {
                var obstacle = _obstacleScanner.GetAny();
                if (obstacle != null)
                {
                    if (Mathf.Abs(obstacle.transform.position.x - citizen.transform.position.x) > 1)
                        flyToCitizen = true;

                    if (Util.Between(obstacle.transform.position.x, pos, citizen.transform.position.x))
                        _flyAltitude = baseAltitude;
                    else
                        _flyAltitude = citizen.transform.position.y;
                }
                else
                {
                    flyToCitizen = true;
                    _flyAltitude = citizen.transform.position.y;
                }
            }
        }

        if (flyToCitizen)
        {
            _mover.SetGoal(citizen, moveSpeed);
            yield return new WaitForSeconds(0.5f);
        }
        else
        {
            _flyAltitude = baseAltitude;
            // Outside Kaiju waves, speed is nudged on each Chase run to hold a place in the wave;
            // dir is +1 when the campfire lies to the right. Being further along than the offset
            // slows the squid by 0.12, otherwise it speeds up by 0.108, clamped to moveSpeed - 0.4
            // through moveSpeed, which is 0.8 to 1.2 by default.
            if (_enemy.waveType != WaveType.Kaiju)
            {
                var dir = Managers.kingdom.campfirePosition > transform.position.x ? 1 : -1;
                if (dir * _enemy.distanceFromWaveCenter > _waveTargetOffset)
                    _currentMoveSpeed -= 0.12f;
                else
                    _currentMoveSpeed += 0.108f;
                _currentMoveSpeed = Mathf.Clamp(_currentMoveSpeed, moveSpeed - 0.4f, moveSpeed);
            }
            _mover.SetGoal(Managers.kingdom.campfirePosition, _currentMoveSpeed);
            // Chase then ends and the machine starts it again, so the goal is refreshed every 0.5
            // s near a citizen and every 5 s otherwise.
            yield return new WaitForSeconds(5);
        }
        
    }

    // [PRAGMA] Retreat
    private bool ShouldRetreat()
    {
        // Being within 2 units of the campfire in x also triggers a retreat.
        return _enemy.shouldRetreat || _victims.Count >= carryPositions.Length || Mathf.Abs(Managers.kingdom.campfirePosition - transform.position.x) < 2;
    }

    private IEnumerator Retreat()
    {
        _enemy.AttackDone();
        _physicalCollider.gameObject.layer = LayerMask.NameToLayer("CollideWithGround");

        // Re-queries the nearest spawner each second while moving; within 3 units it drops to
        // altitude 1 and despawns. With no spawner it climbs to altitude 10 and despawns after 10
        // s.
        var retreatTo = Managers.kingdom.ClosestSpawnerOnSameSideOfCampfire(transform);
        while (retreatTo != null)
        {
            _mover.SetGoal(retreatTo.transform.position.x, moveSpeed);
            var dist = Mathf.Abs((retreatTo.transform.position.x - transform.position.x));
            if (dist < 3)
            {
                _flyAltitude = 1;
                // Despawn runs on this MonoBehaviour, not in the machine's wrapped coroutine, so
                // it keeps running after Retreat ends.
                StartCoroutine(Despawn());
                yield break;
            }

            yield return new WaitForSeconds(1);
            retreatTo = Managers.kingdom.ClosestSpawnerOnSameSideOfCampfire(transform);
        }

        _flyAltitude = 10;
        yield return new WaitForSeconds(10);
        StartCoroutine(Despawn());
    }

    private IEnumerator Despawn()
    {
        // Despawns after 1 s, halfway through the 2 s overlay fade, then sends the victims and
        // itself back to the pool.
        _spriteFX.FadeOverlay(spawnOverlayColor, 2f);
        yield return new WaitForSeconds(1f);
        gooSpawner.Spawn();
        foreach (var victim in _victims)
            Pool.Despawn(victim.gameObject);
        _victims.Clear();
        Pool.Despawn(gameObject);
    }

    private IEnumerator FlyUp()
    {
        // Set before the loop so Update does not start overlapping bursts.
        _flyTimeout = flyDuration + flyCooldown;
        var elapsed = 0f;

        while (elapsed < flyDuration)
        {
            yield return new WaitForFixedUpdate();
            elapsed += Time.fixedDeltaTime;
            // Scaling the force by mass gives the same upward acceleration whatever the mass; it
            // is applied once per physics step for flyDuration seconds.
            _rigidbody.AddForce(new Vector2(0f, flyLift) * _rigidbody.mass, ForceMode2D.Force);
        }
    }

    // [PRAGMA] Grabbing

    private bool ShouldGrabCitizen()
    {
        if (_isGrabbing)
            return false;

        if (_victims.Count >= carryPositions.Length)
            return false;

        // hitBox is in local space, so its corners are transformed to world space for the overlap
        // test.
        Vector3 hitBoxMin = transform.TransformPoint(hitBox.min);
        Vector3 hitBoxMax = transform.TransformPoint(hitBox.max);

        var collider = Physics2D.OverlapArea(hitBoxMin, hitBoxMax, _citizenLayer);
        if (collider != null)
        {
            // Stored for GrabCitizen, which Update calls right after this returns true.
            _collidingCharacter = collider.GetComponent<Character>();
            if (_collidingCharacter != null && _collidingCharacter.CanBeGrabbedNow())
                if (collider.gameObject.layer == LayerMask.NameToLayer("Citizens"))
                    return true;
        }

        return false;
    }

    private void GrabCitizen()
    {
        if (_victims.Count < carryPositions.Length)
        {
            // Blocks further grabs until the grab animation event or FinalizeGrab clears the flag.
            _isGrabbing = true;
            _grabTarget = _collidingCharacter.Grab();
            _animator.SetTrigger(APAttack);
            _victims.Add(_grabTarget);
            // Held under hands while the attack animation plays, then moved to its slot.
            _grabTarget.transform.parent = hands;
        }
    }

    // Parent and lerp target to carry position
    private IEnumerator FinalizeGrab(Character target, Transform carryPosition) {
        if (target == null)
            yield break;

        // Reparented to the squid root so the lerp runs in its local space, then attached to the
        // slot with zero offset.
        target.transform.parent = transform;
        const float finalizeDuration = 0.1f;

        var startPosition = target.transform.localPosition;
        var elapsed = 0f;

        while (elapsed < finalizeDuration) {
            target.transform.localPosition = Vector3.Lerp(startPosition, carryPosition.localPosition, elapsed / finalizeDuration);
            elapsed += Time.deltaTime;
            yield return null;

            // The captive may be destroyed during the lerp, so it is checked after every frame.
            if (target == null)
                yield break;
        }

        _isGrabbing = false;
        target.transform.parent = carryPosition;
        target.transform.localPosition = Vector3.zero;
    }

    // Handle being destroyed

    private void HandleOnDeath(GameObject killer)
    {
        // Captives are released and the list is cleared, so neither Despawn nor saved data
        // includes them afterwards.
        foreach (var victim in _victims)
            if (victim != null)
                victim.Release();
        _victims.Clear();
        _mover.Stop();
        // Frees rotation, removes drag and stops flight so the body falls; OnEnable restores these
        // values on reuse.
        _rigidbody.constraints = RigidbodyConstraints2D.None;
        _rigidbody.drag = 0;
        _flyAltitude = 0;
        _physicalCollider.radius = deadRadius;
        Managers.stats.Increment(Stat.KilledEnemies, 1);
    }

    #endregion

    // [PRAGMA] Gizmos/debug
    private void OnDrawGizmosSelected()
    {
        Util.DrawHitBox(transform, hitBox);
    }

    object IPersistent.RetrieveData()
    {
        var result = new SquidData();
        // Victims are saved in grab order, which maps them back to the same carry slots.
        result.state = _fsm.current;
        result.victims = new PersistentObjectLink[_victims.Count];
        for (int i = 0; i < _victims.Count; ++i)
            result.victims[i] = new PersistentObjectLink(_victims[i]);
        return result;
    }

    void IPersistent.ApplyData(object data)
    {
        var squidData = data as SquidData;

        // Assumes data is SquidData; anything else makes squidData null and throws here.
        for (int i = 0; i < squidData.victims.Length; ++i)
        {
            var character = squidData.victims[i].GetComponent<Character>();
            _victims.Add(character);
        }

        // Any Character child that is not in the restored list is returned to the pool.
        var characters = GetComponentsInChildren<Character>();
        foreach (var character in characters)
            if (!_victims.Contains(character))
                Pool.Despawn(character.gameObject);

        // Chase is the machine's start state, so only Retreat needs to be set here.
        if (squidData.state == State.Retreat)
            _fsm.GoToState(squidData.state);
    }
}
