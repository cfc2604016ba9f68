/*
 * Moves a particle trail from just above the player toward targetHint, weaving side to side and
 * fading near both ends. It destroys itself on arrival, or as soon as the target is gone.
 */
using UnityEngine;

public class TutorialTrail : MonoBehaviour {
  public float speed;

  [HideInInspector]
  public HintText targetHint;

  private float _lifetime;

  private Vector3 _velocity;

  private SpriteFX _spriteFX;
  private ParticlePlayground.PlaygroundParticlesC _particles;
  private bool _active;

  private void Start() {
    transform.position = Managers.kingdom.player.transform.position + new Vector3(0, 1, 0);
    _lifetime = Random.value;
    _spriteFX = Require.Component<SpriteFX>(this);
    _particles = Require.ComponentInChildren<ParticlePlayground.PlaygroundParticlesC>(this);
    _active = true;
  }

  private void Update() {
    if (_active) {
      if (targetHint == null) {
        StopAndDestroy();
        return;
      }

      Vector3 targetPosition = targetHint.transform.position + new Vector3(0, 0.5f, 0);

      _lifetime += Time.deltaTime;

      Vector3 desiredVelocity = (targetPosition - transform.position).normalized;
      Vector3 orthogonalVelocity = (Quaternion.Euler(0, 0, 90) * desiredVelocity);

      // Halving and then adding keeps the speed bounded. With a fixed heading it settles where v =
      // 0.5v + 0.8·speed, i.e. 1.6·speed. A sine wobble of 7·speed radians per second is added
      // perpendicular to that heading.
      _velocity *= 0.5f;
      _velocity += desiredVelocity * 0.8f * speed;
      _velocity += orthogonalVelocity * 0.4f * Mathf.Sin(Time.time * 7f * speed);

      transform.position += _velocity * Time.deltaTime / 2;

      float sqrDistanceToPlayer = (transform.position - Managers.kingdom.player.transform.position).sqrMagnitude;
      float sqrDistanceToTarget = (transform.position - targetPosition).sqrMagnitude;

      // Squared distances make the trail transparent at both ends; for example, 1 unit from the
      // target gives at most 1/4.
      _spriteFX.alpha = Mathf.Min(sqrDistanceToPlayer / 8f, sqrDistanceToTarget / 4f);

      if (sqrDistanceToTarget < 1f) {
        StopAndDestroy();
      }
    }
  }

  private void StopAndDestroy() {
    _particles.Emit(false);
    _active = false;
    // Emission stops first and destruction waits 2 seconds, so particles already emitted stay
    // visible meanwhile.
    Destroy(gameObject, 2f);
  }
}
