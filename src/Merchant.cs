/*
 * Runs a travelling merchant as a state machine whose states are coroutines. It walks toward the
 * campfire with a loaded mule and drops its cargo as coins, either beside a player who is standing
 * still or one coin per hit on the mule. It then looks for a clear spot and waits there for
 * payment. Paying sends it to its spawner to restock; if no spawner exists, it walks to the
 * nearest forest and fades out. The mule it creates in Start follows it and reports damage back
 * through OnMuleDamage, and cargo, state and side are saved through IPersistent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Merchant : Payable,IPersistent {

	/// <summary>
	/// Plain int constants rather than an enum; they serve as StateMachine ids and are saved
	/// unchanged in MerchantData.state.
	/// </summary>
	private class State {
		public const int GoToCastle = 0;
		public const int WaitForPayment = 1;
		public const int GoToSpawner = 2;
		public const int Halt = 3;
		public const int ReadyToDrop = 4;
		public const int Leave = 5;
	}

	[Header("Merchant")]
	public int numCoins;
	public float walkSpeed;
	public float supplyTimeInHours = 3;
	public float playerSpotRange;
	public float maxFreeSpotSearchDistance;
	public Mule mulePrefab;

	public FloatRange dropRange;
	public AudioEmitter dropSound;

	private Mover _mover;
	private SpriteFX _spriteFX;
	private BoxCollider2D _collider;
	private StateMachine _fsm;
	private Scanner _playerScanner;
	/// <summary>
	/// Room for two hits is enough, because IsSpotFree only asks whether anything besides this
	/// merchant's own collider overlaps.
	/// </summary>
	private Collider2D[] _overlaps = new Collider2D[2];
	/// <summary>
	/// Holds a layer mask rather than a layer index, which is the form OverlapAreaNonAlloc takes.
	/// </summary>
	private int _payableLayer;
	/// <summary>
	/// Cast to int, it serves as a multiplier on goal offsets in GoToCastle and WaitForPayment, and
	/// as the key into closestForest in Leave.
	/// </summary>
	private Side _side;
	private Mule _mule;
	private int _cargo;
	private MerchantSpawner _spawner;
	/// <summary>
	/// Set by WaitForPayment once the merchant stands on a clear spot; ShouldHalt requires it, so
	/// the merchant never halts mid-walk.
	/// </summary>
	private bool _foundPayableSpot;

	public override void Awake() {
		base.Awake();

		_mover = Require.Component<Mover>(this);
		_spriteFX = Require.Component<SpriteFX>(this);
		_collider = Require.Component<BoxCollider2D>(this);
		_playerScanner = new Scanner(transform,LayerMask.GetMask("Player"),playerSpotRange,1,1);
		_payableLayer = LayerMask.GetMask("Payable");

		_spriteFX.recolorB = ColorFunctions.RandomSkinColor();

		_fsm = new StateMachine(State.GoToCastle,this,false);
		_fsm.AddState(State.GoToCastle,null,GoToCastle,State.ReadyToDrop);
		_fsm.AddState(State.Halt,null,Halt,State.WaitForPayment);
		_fsm.AddState(State.WaitForPayment,null,WaitForPayment,null);
		_fsm.AddState(State.GoToSpawner,null,GoToSpawner,State.GoToCastle);
		_fsm.AddState(State.ReadyToDrop,null,ReadyToDrop,State.WaitForPayment);
		_fsm.AddState(State.Leave,null,Leave,null,false);

		// While waiting, a missing spawner sends the merchant away, and a player in range on a
		// settled spot makes it halt.
		_fsm.AddTransition(State.WaitForPayment,ShouldLeave,State.Leave);
		_fsm.AddTransition(State.WaitForPayment,ShouldHalt,State.Halt);

		// This is only a first guess from position: SetSpawner replaces it with the spawner's
		// side, and ApplyData can replace it again.
		_side = transform.position.x > Managers.kingdom.campfirePosition ? Side.Right : Side.Left;
	}

	public override void Start() {
		base.Start();

		_mule = Instantiate<Mule>(mulePrefab);
		_mule.transform.position = transform.position + new Vector3(1f,0f,0.01f);

		_mule.Follow(this);

		// Parented beside the merchant rather than under it, so the merchant's localScale flips
		// don't move the mule; the mule moves only by its own Mover.
		_mule.transform.parent = transform.parent;
	}

	private void OnEnable() {
		Managers.kingdom.OnBecameSafe += HandleOnBecameSafe;
	}

	private void OnDisable() {
		Managers.kingdom.OnBecameSafe -= HandleOnBecameSafe;
	}

	private void HandleOnBecameSafe() {
		float x = transform.position.x;
		// If safety returns while the merchant is still walking in and is already inside the
		// borders, it skips the rest of the walk.
		if(_fsm.current == State.GoToCastle && Managers.kingdom.border.left < x && x < Managers.kingdom.border.right) {
			_fsm.GoToState(State.ReadyToDrop);
		}
	}

	/// <summary>
	/// Each hit spills one coin of cargo. Example: with cargo 1, the hit drops the coin, leaves 0
	/// and switches straight to waiting.
	/// </summary>
	public void OnMuleDamage() {
		if(_cargo > 0) {
			DropCoin();
			--_cargo;
		}

		if(_cargo <= 0) {
			_fsm.GoToState(State.WaitForPayment);
		}
	}

	private void Update() {
		_fsm.Update();
	}

	public void SetSpawner(MerchantSpawner spawner) {
		_side = spawner.transform.position.x > Managers.kingdom.campfirePosition ? Side.Right : Side.Left;
		_spawner = spawner;
	}

	public override bool CanPay() {
		// Payment is accepted only while halted near a player, in safe times, and when the base
		// tutorial check allows this tag.
		return _fsm.current == State.Halt && Managers.kingdom.isSafe && base.CanPay();
	}

	public override void Pay() {
		_fsm.GoToState(State.GoToSpawner);
	}

	/* implement IPersistent */

    object IPersistent.RetrieveData() {
        return new MerchantData() {
			cargo = _cargo, state = _fsm.current, side = _side
		};
    }

    void IPersistent.ApplyData(object data) {
        MerchantData merchantData = data as MerchantData;

        _cargo = merchantData.cargo;
        if(merchantData.side == Side.Left || merchantData.side == Side.Right) {
        	_side = merchantData.side;
        }
        _fsm.GoToState(merchantData.state);
    }

	/* IEnumerators */

	private IEnumerator GoToCastle() {
		// Scaled and rounded with Mathf.RoundToInt: numCoins 5 at multiplier 1.5 gives 7.5, which
		// rounds to 8.
		_cargo = Mathf.RoundToInt(numCoins * Managers.game.currentLevelConfig.incomeMultiplier);
		_mule.invulnerable = false;
		_mule.SetPack(true);

		_mover.SetGoal((Managers.kingdom.campfirePosition + (int)_side),walkSpeed);
		// The state lasts until the merchant has arrived and the kingdom is safe, checked once a
		// second.
		while(_mover.movingToGoal || !Managers.kingdom.isSafe) {
			yield return new WaitForSeconds(1);
		}
	}

	private IEnumerator ReadyToDrop() {
		while(true) {
			var found = _playerScanner.GetAny();
			if(found != null) {
				var player = found.GetComponent<Player>();
				if(!player.isRunning) {
					_mover.Stop();
					dropSound.Play(transform.position);

					// Post-decrement: cargo 3 drops three coins 0.1 s apart and leaves _cargo at
					// -1.
					while(_cargo-- > 0) {
						DropCoin();
						yield return new WaitForSeconds(0.1f);
					}

					break;
				}
			}
			yield return new WaitForSeconds(0.5f);
		}
	}

	private void DropCoin() {
		var force = new Vector2(dropRange.Random(),2);
		var coin = Pool.Spawn<Coin>(Managers.holder.coinPrefab);
		coin.Drop(_mule.gameObject,force,new Vector2(0,0.25f),Droppable.PickUpPolicy.Nobody);
		coin.friendlyClaimer = Managers.kingdom.player.gameObject;
	}

	/// <summary>
	/// Searches outward from the current x, alternating sides in half-width steps. With width 1,
	/// the offsets tested are 0, -0.5, +1, -1.5 and so on.
	/// </summary>
	private IEnumerator WaitForPayment() {
		_mule.SetPack(false);
		_mule.invulnerable = true;

		while(true) {
			float dist = 0;
			float sign = 1;
			float width = _collider.size.x;

			_foundPayableSpot = false;
			while(dist < maxFreeSpotSearchDistance) {
				float center = transform.position.x + sign * dist;
				if(IsSpotFree(center)) {
					if(dist > 0) {
						_mover.SetGoal(center,walkSpeed);
						while(_mover.movingToGoal) { yield return null; }
					}
					_foundPayableSpot = true;
					// Stays on the found spot for 10 s before the outer loop searches again.
					yield return new WaitForSeconds(10);
					break;
				}


				dist += width / 2;
				sign = -sign;
			}

			if(!_foundPayableSpot) {
				// If no clear spot was found within range, it walks half the search distance in
				// its side's direction and tries again.
				_mover.SetGoal(transform.position.x + (int)_side * maxFreeSpotSearchDistance / 2,walkSpeed);
				while(_mover.movingToGoal) { yield return new WaitForSeconds(1f); }
			}
		}


	}

	private bool IsSpotFree(float center) {
		float halfWidth = _collider.size.x / 2;
		var p1 = new Vector2(center - halfWidth,transform.position.y);
		var p2 = new Vector2(center + halfWidth,transform.position.y + 0.5f);
		var count = Physics2D.OverlapAreaNonAlloc(p1,p2,_overlaps,_payableLayer);

		// Only this merchant's own collider, or nothing, counts as free. A full buffer of two hits
		// always means the spot is taken.
		if(count == 2 || ( count == 1 && _overlaps[0] != _collider) ) {
			return false;
		}

		return true;
	}

	private bool ShouldHalt() {
		return _foundPayableSpot && _playerScanner.GetAny() != null;
	}

	/// <summary>
	/// Holds still, rechecking every 2 s, for as long as ShouldHalt is true; this is the only state
	/// in which CanPay can succeed.
	/// </summary>
	private IEnumerator Halt() {
		_mover.Stop();
		while(ShouldHalt()) {
			yield return new WaitForSeconds(2);
		}
	}

	private IEnumerator GoToSpawner() {
		if(_spawner == null) {
			_spawner = FindObjectOfType<MerchantSpawner>();
		}

		if(_spawner != null) {
			_mover.SetGoal(_spawner.gameObject,walkSpeed);
			while(_mover.movingToGoal) { yield return null; }
		} else {
			// Uh oh! Somehow the castle was destroyed without killing this guy.
			_fsm.GoToState(State.Leave);
		}

		// stock the castle
		yield return new WaitForSeconds(supplyTimeInHours * Managers.director.secondsPerInGameHour);
	}

	/// <summary>
	/// Returns true only when no spawner is cached and none exists in the scene; a spawner it finds
	/// is cached for later calls.
	/// </summary>
	public bool ShouldLeave() {
		if(_spawner == null) {
			_spawner = FindObjectOfType<MerchantSpawner>();
			if(_spawner == null) {
				return true;
			}
		}
		return false;
	}

	private IEnumerator Leave() {
		_mover.SetGoal(Managers.kingdom.closestForest[_side],walkSpeed);
		while(_mover.movingToGoal) { yield return null; }
		// After arriving, it keeps walking at walkSpeed in its last facing direction while both
		// sprites fade over 1 s. It is destroyed just after the fade ends.
		_mover.SetSpeed(walkSpeed);

		_spriteFX.FadeOut(1,SpriteFX.EndAction.None);
		_mule.FadeOut(1);
		Destroy(gameObject,1.1f);
	}

	public override void OnDestroy() {
		base.OnDestroy();

		// The mule is not a child, so it has to be destroyed here explicitly.
		if(_mule != null) {
			Destroy(_mule.gameObject);
		}
	}
}
