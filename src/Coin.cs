/*
 * Pickup coin that falls under physics until MoveTo turns it into a scripted coin. The scripted
 * coin flies along a curve to a point or a moving transform, and can shrink, fade and return to
 * the pool on arrival. Collision and trigger callbacks play the landing sound, set a stat and let
 * the dropper pick the coin up after leaving its trigger.
 */
using UnityEngine;

public class Coin : Droppable
{
    [Header("Coin Animation")]
    public float moveSpeed;
    public AnimationCurve moveCurve;
    public AudioEmitter hitGroundSound;

    /// <summary>
    /// Flight state written by MoveTo and advanced in Update. Cleared on enable because pooled
    /// coins are reused.
    /// </summary>
    Vector3 _moveStart;
    float _moveDuration;
    float _moveElapsedTime;
    Transform _moveTargetObject;
    Vector3 _moveTarget;
    Vector3 _moveTargetOffset;
    bool _destroyAfterMove;
    bool _moving;
    bool _hasHitGround;

    void Update()
    {
        // Only scripted coins in flight move; fake comes from Droppable and MoveTo sets it.
        if (fake && _moving)
        {
            _moveElapsedTime += Time.deltaTime;
            if (_moveTargetObject != null)
            {
                // A followed transform has its target recomputed every frame, with the offset
                // taken in that transform's local space.
                _moveTarget = _moveTargetObject.TransformPoint(_moveTargetOffset);
            }

            // Also covers a zero-length move, where the duration is zero and the first frame snaps
            // to the target.
            if (_moveElapsedTime > _moveDuration)
            {
                transform.position = _moveTarget;
                _moving = false;
                if (_destroyAfterMove)
                {
                    Pool.Despawn(gameObject);
                }
            }
            else
            {
                float t = _moveElapsedTime / _moveDuration;
                transform.position = Vector3.Lerp(_moveStart, _moveTarget, moveCurve.Evaluate(t));
                if (_destroyAfterMove)
                {
                    // Shrinks and fades only in the last quarter. At t=0.875 the ramp is 0.5,
                    // giving scale and alpha 0.75, down to 0.5 at arrival.
                    t = Mathf.Max(0f, (t - 0.75f) * 4f);
                    t = 1f - 0.5f * t;
                    transform.localScale = new Vector3(t, t, 1f);
                    GetComponent<SpriteFX>().alpha = t;
                }
            }
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (pickUpPolicy == PickUpPolicy.AnybodyExceptDropper && dropper != null &&
            other.gameObject == dropper)
        {
            // Once the dropper has left the trigger, anyone may take the coin.
            pickUpPolicy = PickUpPolicy.Anybody;
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (!_hasHitGround)
        {
            hitGroundSound.Play(transform.position);
            if (droppedByPlayer)
            {
                Managers.stats.SetBool(Stat.CoinDroppedOnGround, true);
            }
            _hasHitGround = true;
        }
    }

    public void Bounce()
    {
        // Small random sideways speed; upward speed is at least 1, and a faster rise is kept.
        _rigidbody.velocity = new Vector2(UnityEngine.Random.Range(-.2f, .2f), Mathf.Max(_rigidbody.velocity.y, 1f));
    }

    public void MoveTo(Transform target, Vector3 offset, bool destroyAfter = false)
    {
        fake = true;
        _moveTarget = target.position + offset;
        _moveTargetObject = target;
        _moveTargetOffset = offset;
        _destroyAfterMove = destroyAfter;
        _moveStart = transform.position;
        // Duration is distance over moveSpeed, so the coin's pace is the same for any distance.
        _moveDuration = (_moveTarget - _moveStart).magnitude / moveSpeed;
        _moveElapsedTime = 0f;
        _moving = true;
    }

    public void MoveTo(Vector3 targetPosition, bool destroyAfter = false)
    {
        fake = true;
        _moveTarget = targetPosition;
        _moveTargetObject = null;
        _moveTargetOffset = Vector3.zero;
        _destroyAfterMove = destroyAfter;
        _moveStart = transform.position;
        _moveDuration = (_moveTarget - _moveStart).magnitude / moveSpeed;
        _moveElapsedTime = 0f;
        _moving = true;
    }

    public override void OnEnable()
    {
        base.OnEnable();
        _moving = false;
        _hasHitGround = false;
    }
}
