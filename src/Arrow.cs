/*
 * Pooled arrow projectile: OnEnable clears the per-flight flags, Archer.Shoot assigns the shooter
 * and applies the launch impulse, and LateUpdate turns the sprite along its velocity. The first
 * qualifying collision or trigger goes through HitObject once, which plays a sound, damages
 * targets that accept arrows, either sticks or freezes the arrow, and schedules despawning.
 * DropInWater instead disables the collider, slides the arrow back in z, and splashes and despawns
 * once it falls below a random water line.
 */
using System.Collections;

using DG.Tweening;

using UnityEngine;
using UnityEngine.Assertions;

public class Arrow : MonoBehaviour {
    public int hitDamage = 1;
    public int perfectDamageMultiplier = 2;
    public GameObject trailPrefab;

    [Header("Sounds")]
    public AudioEmitter wallHitSound;
    public AudioEmitter groundHitSound;
    public AudioEmitter waterHitSound;

    [Header("Internal")]
    public GameObject archer;

    private bool _orientToVelocity = true;
    private bool _hasHit;
    private Rigidbody2D _rigidbody;
    private Collider2D _collider;
    private TrailRenderer _trail;
    private bool _perfect;

    void Awake() {
        this._rigidbody = Require.Component<Rigidbody2D>(this);
        this._collider = Require.Component<Collider2D>(this);
        this._trail = Require.Component<TrailRenderer>(this);
    }

    /// <summary>
    /// Resets every per-flight flag because Pool.Spawn hands out instances that may already have
    /// hit something.
    /// </summary>
    private void OnEnable() {
        this._rigidbody.isKinematic = false;
        this._collider.enabled = true;
        this._orientToVelocity = true;
        this._hasHit = false;
        this._perfect = false;
        this._trail.enabled = false;
    }

    public void DropInWater() {
        StartCoroutine(DropInWaterInternal());
    }

    /// <summary>
    /// Doubles damage through perfectDamageMultiplier in HitObject, and the trail marks the arrow
    /// visually.
    /// </summary>
    public void PerfectShot() {
        this._perfect = true;
        this._trail.enabled = true;
    }

    private IEnumerator DropInWaterInternal() {
        this._collider.enabled = false;

        // The water line is a random world y between -0.8 and -0.2, so splashes vary in height.
        float waterLine = Random.Range(-0.8f, -0.2f);
        transform.DOMoveZ(-2f, 0.5f);
        while (true) {
            yield return null;

            if (transform.position.y < waterLine) {
                GameObject splash = Pool.SpawnGO(Managers.holder.splashMidPrefab, transform.position + new Vector3(0f, 0.125f, -0.01f), Quaternion.identity, transform.parent, false);
                splash.GetComponent<Animator>().Play("Splash", -1, 0);
                this.waterHitSound.Play(this.transform.position);

                Pool.Despawn(this.gameObject);
                break;
            }
        }
    }

    void LateUpdate() {
        if (this._orientToVelocity) {
            // Skipped after a hit so a stuck or frozen arrow keeps its final angle.
            float angle = Mathf.Atan2(this._rigidbody.velocity.y, this._rigidbody.velocity.x) * Mathf.Rad2Deg;
            this.transform.eulerAngles = new Vector3(0f, 0f, angle);
        }
    }

    void OnCollisionEnter2D(Collision2D collision) {
        HitObject(collision.gameObject, true);
    }

    void OnTriggerEnter2D(Collider2D collider) {
        HitObject(collider.gameObject, false);
    }
    void HitObject(GameObject target, bool physicalHit) {
        // Only the first qualifying contact counts; the flag is set at the end of HitObject.
        if (this._hasHit) {
            return;
        }

        float despawnTime = 2f;
        
        bool stickToTarget = false;
        Wall wall = target.GetComponentInParent<Wall>();
        Damageable damageable = target.GetComponentInParent<Damageable>();
        // Walls count only on physical collisions; an intact wall keeps the arrow half the time,
        // otherwise it just drops.
        if (wall != null && physicalHit) {
            this.wallHitSound.Play(this.transform.position);
            if (wall.isIntact) {
                stickToTarget = Random.value < 0.5f;
            }
        } else if (damageable != null && damageable.IsDamagedBy(DamageSource.Arrow)) {
            // For example, hitDamage 1 with multiplier 2 deals 2 on a perfect shot.
            int fullDamage = this._perfect ? this.hitDamage*this.perfectDamageMultiplier : this.hitDamage;
            damageable.ReceiveDamage(fullDamage, this.archer, DamageSource.Arrow);
            if (damageable.surface == DamageSurface.Structure) {
                this.wallHitSound.Play(this.transform.position);
                stickToTarget = true;
                despawnTime = 2f;
            } else {
                stickToTarget = false;
                despawnTime = 0.2f;
            }
        } else if (target.CompareTag("Ground")){
            this.groundHitSound.Play(this.transform.position);
        } else {
            // Anything else is ignored without setting _hasHit, so the arrow keeps flying and can
            // still hit something later.
            return;
        }

        if (stickToTarget) {
            // Trigger contacts do not stop the body, so a sticking arrow is slowed to 30% and
            // given a small random spin.
            if (!physicalHit) {
                this._rigidbody.velocity *= 0.3f;
                this._rigidbody.AddTorque(Random.Range(-0.05f, 0.05f)*this._rigidbody.mass, ForceMode2D.Impulse);
            }
        } else {
            this._rigidbody.isKinematic = true;
            this._rigidbody.velocity = Vector2.zero;
            this._rigidbody.angularVelocity = 0f;
        }

        this._hasHit = true;
        this._orientToVelocity = false;
        Pool.Despawn(this.gameObject, despawnTime);
    }
}
