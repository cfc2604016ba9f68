/*
 * Wraps one map figurine's animator. Hide uses Play to jump straight into the Locked state, while
 * Unlock, FadeIn and FadeOut set triggers for the animator's transitions to consume.
 */
using UnityEngine;

public class MapUnlock : MonoBehaviour {

	static readonly int ASLocked = Animator.StringToHash("Locked");

	static readonly int APUnlock = Animator.StringToHash("Unlock");

	static readonly int APAppear = Animator.StringToHash("Appear");

	static readonly int APHide = Animator.StringToHash("Hide");

	public Unlockable unlockID;

	public AudioEmitter figurineBounceSound;

	Animator _animator;

	void Awake() {
		_animator = Require.Component<Animator>(this);
	}

	public void Hide() {
		_animator.Play(ASLocked);
	}

	public void Unlock() {
		_animator.SetTrigger(APUnlock);
	}

	public void FadeIn() {
		_animator.SetTrigger(APAppear);
	}

	public void FadeOut() {
		_animator.SetTrigger(APHide);
	}

	public void OnAnimBounce() {
		figurineBounceSound.Play();
	}
}
