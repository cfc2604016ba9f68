/*
 * Crumbles a title object once a player comes near. Scan checks every second through a Scanner on
 * the Player layer and starts Crumble unless already crumbling or DebugPreserve is set. Crumble
 * animates, sounds 2.2 s in, and drives the debris over 16 s before freezing child colliders.
 * Reset restores the static state; the scan keeps running, so it can crumble again.
 */
using System.Collections;
using UnityEngine;

public class Title : MonoBehaviour {
  private static readonly int ASCrumble = Animator.StringToHash("Crumble");
  public static bool DebugPreserve;

  public AudioEmitter crumblingSound;

  private Animator _animator;
  private Scanner _crumbleScanner;
  private DebrisGroup _debrisGroup;

  private bool _crumbling;

  private void Awake() {
    _animator = Require.Component<Animator>(this);
    _crumbleScanner = new Scanner(transform, LayerMask.GetMask("Player"), 10);
    _debrisGroup = Require.Component<DebrisGroup>(this);
  }

  private void Start() {
    StartCoroutine(Scan());
  }

  public void Reset() {
    _animator.Play("Static");
    _crumbling = false;
    GetComponent<DebrisGroup>().ResetAll();
  }

  private IEnumerator Scan() {
    while (true) {
      if (!_crumbling && _crumbleScanner.IsAny() && !DebugPreserve) {
        StartCoroutine(Crumble());
      }
      yield return new WaitForSeconds(1f);
    }
  }

  private IEnumerator Crumble() {
    _crumbling = true;

    _animator.Play(ASCrumble);

    StartCoroutine(PlayCrumbleSound());

    const float crumbleTime = 16f;

    float elapsed = 0f;

    // The fraction runs from 0 to just below 1, as the loop exits before any call with elapsed at
    // 16.
    while (elapsed < crumbleTime) {
      _debrisGroup.CrumblePercentage(elapsed / crumbleTime);

      elapsed += Time.deltaTime;
      yield return null;
    }

    yield return new WaitForSeconds(2f);

    foreach (Collider2D col in GetComponentsInChildren<Collider2D>()) {
      col.enabled = false;
      col.GetComponent<Rigidbody2D>().isKinematic = true;
    }
  }

  private IEnumerator PlayCrumbleSound() {
    yield return new WaitForSeconds(2.2f);
    crumblingSound.Play(transform.position);
  }
}
