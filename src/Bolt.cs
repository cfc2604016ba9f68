/*
 * A fired bolt. Launch detaches it into the game layer and throws it along its local forward axis,
 * and LateUpdate turns it to face its velocity. Trigger contacts damage each object at most once,
 * up to maxHits objects. The first solid collision sticks the bolt in place, plays the impact
 * sound and despawns it after ten seconds. Hold freezes it until Launch.
 */
using System.Collections.Generic;
using UnityEngine;

public class Bolt : MonoBehaviour {
    public int       damage;
    public int       maxHits = 8;
    public AudioEmitter impactSound;

    Rigidbody2D              _rigidbody;
    Collider2D               _collider;
    bool                     _stuck;
    HashSet<GameObject>      _hitObjects;

    void Awake() {
        _hitObjects = new HashSet<GameObject>();

        _rigidbody = Require.Component<Rigidbody2D>(this);

        _collider  = Require.Component<Collider2D>(this);
    }

    public void Hold() {
        _stuck = true;

        _rigidbody.isKinematic = true;

        _collider.enabled = false;
    }

    public void Launch() {
        _hitObjects.Clear();

        // Forward is the local +X axis in world space, including parent scale, so a flipped parent
        // fires left. It is read before reparenting and the scale reset change the transform.
        var velocity = Random.Range(18f, 20f) * (Vector2)transform.TransformVector(new Vector3(1f, 0f));

        _stuck = false;

        _rigidbody.isKinematic = false;

        _collider.enabled = true;

        transform.SetParent(Managers.world.gameLayer);

        transform.localScale = Vector3.one;

        _rigidbody.AddForce(velocity, ForceMode2D.Impulse);
    }

    void LateUpdate() {
        if (!_stuck) {
            var angle = Mathf.Atan2(_rigidbody.velocity.y, _rigidbody.velocity.x) * Mathf.Rad2Deg;

            transform.eulerAngles = new Vector3(0, 0, angle);
        }
    }

    void HitObject(Collider2D other) {
        if (_stuck) {
            return;
        }

        // Cleared on each Launch. The count check stops damage once maxHits objects are recorded,
        // and Add returning false skips repeat contacts with the same object.
        if (_hitObjects.Count < maxHits && _hitObjects.Add(other.gameObject)) {
            var damageable = other.GetComponent<Damageable>();

            if (damageable != null && damageable.IsDamagedBy(DamageSource.Bolt)) {
                damageable.ReceiveDamage(damage, gameObject, DamageSource.Bolt);
            }
        }
    }

    void OnTriggerEnter2D(Collider2D collider) {
        HitObject(collider);
    }

    /// <summary>
    /// Only non-trigger contacts stop the bolt; trigger contacts just deal damage and let it fly
    /// on.
    /// </summary>
    void OnCollisionEnter2D(Collision2D collision) {
        if (!_stuck) {
            _stuck = true;

            _rigidbody.isKinematic = true;

            _rigidbody.velocity = Vector2.zero;

            _rigidbody.angularVelocity = 0f;

            _collider.enabled = false;

            impactSound.Play(transform.position, -1);

            Pool.Despawn(gameObject, 10f);
        }
    }

}
