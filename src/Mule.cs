/*
 * Pack animal that trails its merchant and shows or hides its pack through the animator. It
 * forwards every damage event to the merchant, which spills cargo as coins. Its invulnerable flag
 * passes straight through to its Damageable.
 */
using UnityEngine;

public class Mule : MonoBehaviour {

        public float walkSpeed = 0.8f;

        private Animator _animator;
        private Damageable _damageable;
        private Merchant _merchant;
        private Mover _mover;
        private SpriteFX _spriteFX;

	public bool invulnerable {
		get { return _damageable.invulnerable; }
		set { _damageable.invulnerable = value; }
	}

	private void Awake() {
		_animator = Require.Component<Animator>(this);
		_damageable = Require.Component<Damageable>(this);
		_mover = Require.Component<Mover>(this);
		_spriteFX = Require.Component<SpriteFX>(this);
	}

	private void OnEnable() {
		_damageable.OnReceiveDamage += HandleOnReceiveDamage;
	}

	private void OnDisable() {
		_damageable.OnReceiveDamage -= HandleOnReceiveDamage;
	}

	private void HandleOnReceiveDamage(int damageMultiplier,GameObject damager,DamageSource source) {
		_merchant.OnMuleDamage();
	}

	public void Follow(Merchant merchant) {
		_merchant = merchant;
		// Distance mode clamps the goal to within 0.5 of the merchant, so the mule stands still
		// while that close.
		_mover.SetGoal(_merchant.gameObject,walkSpeed,0.5f,Mover.OffsetMode.Distance);
	}

	public void SetPack(bool enabled) {
		_animator.SetBool("Pack",enabled);
	}

	public void FadeOut(float duration) {
		_spriteFX.FadeOut(duration,SpriteFX.EndAction.None);
	}
}
