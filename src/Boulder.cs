/*
 * A physics projectile with three states: Launched after Launch (dynamic body, solid collider),
 * Fake while held (kinematic, motionless) and Stuck (kinematic trigger resting on the ground,
 * which the boss looks for through isStuck). Each Launch first runs a short ghost period on a
 * different layer, during which hits are ignored. Collisions and trigger contacts both go through
 * HitObject, which decides whether to bounce, stick or shatter and deals damage to each object at
 * most once per launch.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Boulder : MonoBehaviour
{
    // Config
    public float StuckProbability = 0.5f;
    /// <summary>
    /// While the ghost period lasts, the boulder sits on the CollideWithGround layer and HitObject
    /// ignores every contact.
    /// </summary>
    [Tooltip("During this time the boulder can pass through objects")]
    public float ghostTime = 0.4f;
    /// <summary>
    /// Caps how many distinct objects an enemy-launched boulder can damage; boulders launched from
    /// a Catapult have no cap.
    /// </summary>
    public int maxHitCitizens;
    public int hitDamage;

    // State machine
    private enum State { Fake, Launched, Stuck  }

    // State
    private State _state;

    // Links
    [Header("Links")]
    public PoolSpawner dustSpawner;
    public PoolSpawner fragmentsSpawner;

    // Sounds
    [Header("Sounds")]
    public AudioEmitter collisionSound;
    public AudioEmitter explosionSound;

    // Privates
    private double _lastCollided;
    /// <summary>
    /// Bounces counted since the last Launch; player-side boulders bounce once before they can
    /// stick or shatter.
    /// </summary>
    private int _bounces;
    private bool _ghost;
    /// <summary>
    /// Holds the objects already hit in this flight so none is damaged twice; it is cleared on each
    /// Launch.
    /// </summary>
    private HashSet<GameObject> _hitObjects;
    private bool _launchedByEnemies;
    private Rigidbody2D _rigidbody;
    private Collider2D _collider;

    public bool isStuck
    {
        get { return _state == State.Stuck; }
    }

    private void Awake ()
    {
        _collider = Require.Component<Collider2D>(this);
        _rigidbody = Require.Component<Rigidbody2D>(this);
        _hitObjects = new HashSet<GameObject> ();
        // A freshly created boulder counts as Launched, so it reacts to hits before Launch is ever
        // called.
        _state = State.Launched;
    }

    private void OnEnable ()
    {
    }

    public void SetFake ()
    {
        _state = State.Fake;
        _rigidbody.isKinematic = true;
        _rigidbody.velocity = Vector2.zero;
        _rigidbody.angularVelocity = 0f;
    }

    public void Launch (Vector2 force, GameObject launcher)
    {
        _state = State.Launched;
        // Any launcher without a Catapult component, such as the boss, makes the boulder
        // enemy-launched.
        _launchedByEnemies = launcher.GetComponent<Catapult>() == null;
        _bounces = 0;
        _collider.isTrigger = false;
        _rigidbody.isKinematic = false;
        // An impulse of force times mass changes velocity by exactly force, whatever the mass:
        // (3.5, 3.5) adds 3.5 units/s on each axis.
        _rigidbody.AddForce(force * _rigidbody.mass, ForceMode2D.Impulse);
        // Spins against the direction of travel at 180–360 °/s. For example, a leftward throw
        // gives a positive (counter-clockwise) spin.
        _rigidbody.angularVelocity = -Mathf.Sign(force.x) * 180f * (Random.value + 1f);
        _hitObjects.Clear();
        StartCoroutine(Ghost());
    }

    private IEnumerator Ghost ()
    {
        gameObject.layer = LayerMask.NameToLayer("CollideWithGround");
        _ghost = true;
        yield return new WaitForSeconds(ghostTime);
        gameObject.layer = LayerMask.NameToLayer("Projectiles");
        _ghost = false;
    }

    private void HitObject (GameObject target, bool physicalHit)
    {
        if (_state != State.Launched || _ghost)
        {
            return;
        }
        // A velocity of zero or pointing left counts as direction −1.
        int direction = _rigidbody.velocity.x > 0 ? 1 : -1;
        bool destroy = false;

        // Physical contacts within 0.1 s of the last counted one skip the bounce, stick and
        // shatter logic but can still deal damage below.
        if (physicalHit && Time.time - _lastCollided > 0.1f)
        {
            _lastCollided = Time.time;
            var dustInstance = dustSpawner.Spawn();
            // Direction 1 gives a y rotation of 0, and −1 gives 180, which mirrors the dust to
            // face the way the boulder travels.
            dustInstance.transform.localEulerAngles = new Vector3(0f, 90 - direction * 90, 0f);
            if (_launchedByEnemies)
            {
                destroy = true;
            }
            else if (_bounces < 1)
            {
                ++_bounces;
                _rigidbody.velocity = _rigidbody.velocity * Random.Range(0.7f, 1f);
                collisionSound.Play(transform.position);
            }
            else if (Random.value < StuckProbability)
            {
                // Once stuck, the boulder becomes a kinematic trigger placed at a fixed height of
                // 0.9375, which takes it out of HitObject because the state is no longer Launched.
                _state = State.Stuck;
                _collider.isTrigger = true;
                _rigidbody.isKinematic = true;
                _rigidbody.velocity = Vector2.zero;
                _rigidbody.angularVelocity = 0f;
                Vector3 position = transform.position;
                position.y = 0.9375f;
                transform.position = position;
                collisionSound.Play(transform.position);
            }
            else
            {
                destroy = true;
            }
            Camera.main.GetComponent<MainCamera>().Shake(transform.position);
        }

        // HashSet.Add returns false for objects already hit, so each target is damaged only once
        // per launch.
        if (!_launchedByEnemies || _hitObjects.Count < maxHitCitizens)
        {
            if (_hitObjects.Add(target))
            {
                Damageable damageable = target.GetComponent<Damageable>() ??
                                        target.transform.parent.GetComponent<Damageable>();
                if (damageable != null)
                {
                    // The source is Catapult for enemy-launched boulders and Boulder otherwise;
                    // the target decides whether that source hurts it.
                    DamageSource damageSource = _launchedByEnemies ? DamageSource.Catapult : DamageSource.Boulder;
                    if (damageable.IsDamagedBy(damageSource))
                    {
                        damageable.ReceiveDamage(hitDamage, gameObject, damageSource);
                    }
                    // A target with a Huge surface shatters the boulder even if it took no damage.
                    if (damageable.surface == DamageSurface.Huge)
                    {
                        destroy = true;
                    }
                }
            }
        }

        if (destroy)
        {
            var fragmentsInstance = fragmentsSpawner.Spawn();
            fragmentsInstance.transform.localEulerAngles = new Vector3(0f, 90 - direction * 90, 0f);
            Pool.Despawn(gameObject);
            explosionSound.Play(transform.position);
        }
    }

    private void OnCollisionEnter2D (Collision2D collision)
    {
        HitObject(collision.gameObject, true);
    }

    private void OnTriggerEnter2D (Collider2D other)
    {
        HitObject(other.gameObject, false);
    }
}
