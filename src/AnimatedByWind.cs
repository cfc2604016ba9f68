/*
 * Scrubs the "Wind" animation clip by wind strength instead of playing it, only while visible.
 */
using UnityEngine;

public class AnimatedByWind : MonoBehaviour {
    readonly int ASWind = Animator.StringToHash("Wind");

    private float _windPosition;

    private Animator _animator;

    void Awake() {
        _animator = Require.Component<Animator>(this);
    }

    void Start() {
        _windPosition = transform.position.x;
        _animator.speed = 0f;
    }

    void Update() {
        // A wind value of 0 lands at normalized time 0.5. A negative x scale flips the sign, so
        // mirrored objects lean the same world direction.
        var windt = (transform.lossyScale.x * Managers.world.WindSpeedCapped(_windPosition) + 1f) * 0.5f;
        _animator.Play(ASWind, 0, windt);
    }

    void OnBecameInvisible() {
        enabled = false;
    }

    void OnBecameVisible() {
        enabled = true;
    }
}
