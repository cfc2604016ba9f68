/*
 * Controls the mounted ruler. Input comes from Rewired, pushed through IControllable for the first
 * player or polled in Update for a second one. It drives two state machines. The action state
 * walks, runs, stands, eats or rears, setting the Mover's speed and raising or draining the
 * steed's stamina. The pay state turns a held pay key into coins floating one by one to the
 * selected Payable until its price is met. Update also detects the ground type under the steed,
 * which changes its speed, and lights the torch in the dark. Damage costs the passenger, then
 * coins, then the crown. Appearance is rebuilt by SetupPlayerModel on the current steed whenever
 * the model, hat, skin, steed or coat of arms changes. State is saved as PlayerData, with the
 * steed and passenger stored as links.
 */
using UnityEngine;
using Rewired;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Save snapshot of the player. lostCrown holds the negation of hasCrown.
/// </summary>
[System.Serializable]
class PlayerData
{
    public Player.Model model;
    public SerializableColor skinColor;
    public PersistentObjectLink steed;
    public PersistentObjectLink passenger;
    public Player.Hat hat;
    public bool lostCrown;
}

/// <summary>
/// Filled by GetPreviewData and stored as PersistentData.playerPreview.
/// </summary>
[System.Serializable]
public class PlayerPreview
{
    public Player.Model model;
    public Player.Hat hat;
    public SerializableColor skinColor;
    public SerializableColor primaryColor;
    public SerializableColor secondaryColor;
    public string steedPrefabPath;
}

[RequireComponent(typeof(Mover))]
public class Player : MonoBehaviour, IPersistent, IControllable {

	/// <summary>
	/// Normal flow: None, then Holding on a key press, then Transaction once the key has been held
	/// past keyDownThreshold, then Completed when the price is reached, then None. Cancelling hands
	/// floating coins back.
	/// </summary>
	private enum PayState {
		None,
		Holding,
		Transaction,
		Completed,
		StateKeyDown,
		StateKeyHoldDetected,
		StateKeyHold,
		Cancelling
	}

	public enum Model {
		King = 1,
		Queen
	}

	public enum Hat {
		Crown = 1,
		Santa
	}

	public enum GroundType {
		Normal = 1,
		Grass = 2,
		Forest = 4
	}

	public static bool DebugInfiniteStamina = false;
	public static bool DebugReplaceSteed = false;

	[Header("Settings")]
	[Range(0, 1)]
	public float torchBrightnessThreshold;

	[Header("Prefabs")]
	public Droppable crownPrefab;
	public Steed standardSteedPrefab;

	[Header("Coin Pay Settings")]
	public float keyDownThreshold;
	public float timeBetweenCoins;
	public float timeBeforeTransaction;
	public float timeBeforeCancel = 0.5f;
	[Range(0, 1)]
	public float overflowCoinsWaterProbability = 0.5f;

	[Header("Sounds")]
	public AudioEmitter coinDropSound;
	public AudioEmitter coinLaunchSound;
	public AudioEmitter lostCrownSound;
	public AudioEmitter pickupCrownSound;
	public AudioEmitter changeSteedSound;
	public AudioEmitter pickupPassengerSound;
	public AudioEmitter dumpPassengerSound;

	[Header("Appearance")]
	public HatPreset crownHat;
	public HatPreset santaHat;

	public Hermit passenger { get; private set; }
	public Payable selectedPayable { get; private set; }
	public bool coinDroppingEnabled { get; set; }
	/// <summary>
	/// Read-only; the steed changes only through Ride.
	/// </summary>
	public Steed steed { get { return _steed; } }
	public Dog dog { get; private set; }
	public bool hasCrown { get; private set; }
	public bool isMoving { get { return _actionState == ActionState.Walk || _actionState == ActionState.Run; } }
	public bool isRunning { get { return _actionState == ActionState.Run; } }
	public int coins { get { return _wallet.coins; } }

	/// <summary>
	/// Each appearance setter rebuilds the model at once, which requires a steed to be assigned.
	/// </summary>
	public Model model {
		get { return _model; }
		set {
			_model = value;
			SetupPlayerModel();
		}
	}

	public Hat hat {
		get { return _hat; }
		set {
			_hat = value;
			SetupPlayerModel();
		}
	}

	/// <summary>
	/// Santa selects the Santa preset; any other hat uses the crown preset.
	/// </summary>
	private HatPreset currentHatPreset { get { return (_hat == Hat.Santa ? santaHat : crownHat); } }

	public Color skinColor {
		get { return _skinColor; }
		set {
			_skinColor = value;
			SetupPlayerModel();
		}
	}

	private GameObject _torch;
	private SpriteRenderer _crownSprite;
	private SpriteFX _rider;
	private Rewired.Player _P2Controls;
	private Wallet _wallet;
	private Mover _mover;
	private Rigidbody2D _rigidbody;
	private Damageable _damageable;
	private CoinBag _coinBag;
	private MainCamera _camera;

	private Payable _completingPayable;	// Payable that the coins are going to (although they may be waiting for the player to move inside)
	
	private LayerMask _payableLayer;
	private LayerMask _grassLayer;
	private LayerMask _forestLayer;
	/// <summary>
	/// The array holds at most four hits, so only four overlapping payables are considered per
	/// query.
	/// </summary>
	private Collider2D[] _payables = new Collider2D[4];	// Reused when looking for payables

	private PayState _payState;
	private ActionState _actionState;
	private List<Coin> _floatingCoins;
	private int _previousKeyDirection;
	private GroundType _groundType;
	private Hat _hat = Hat.Crown;

	private Model _model;
	private Color _skinColor;
	private Steed _steed;
	
	private float _eatTimer;
	private float _rearingTimer;
	private float _payTimer;
	private float _actionStateEntered;

	private Tween _steedTween;

	private bool _isP2;	// Is second player, use Player2Input

	private enum ActionState {
		Walk,
		Run,
		Stand,
		Eat,
		Rear
	}

	void Awake() {
		_wallet 		= Require.Component<Wallet>(this);
		_mover 			= Require.Component<Mover>(this);
		_damageable 	= Require.Component<Damageable>(this);

		_camera 		= Camera.main.GetComponent<MainCamera>();
		_rigidbody 		= Require.Component<Rigidbody2D>(this);

		_coinBag 		= Require.Component<CoinBag>(Require.UniqueGameObjectWithTag("CoinBag"));
		_coinBag.player = this;

		_floatingCoins 	= new List<Coin>();
		_payState 		= PayState.None;

		_payableLayer 	= LayerMask.GetMask("Payable");
		_grassLayer 	= LayerMask.GetMask("NotGrassable");
		_forestLayer 	= LayerMask.GetMask("Forest");

		hasCrown 				= true;
		coinDroppingEnabled 	= true;

		_model 					= (UnityEngine.Random.value < 0.5f ? Model.King : Model.Queen);	// 50 - 50
		Language.SetGender(model == Model.King ? Language.Gender.Male : Language.Gender.Female);
		_skinColor 				= ColorFunctions.RandomSkinColor();

		// The first Player to wake gets the camera and pushed input. A later one, when the kingdom
		// already has a player, becomes the second player and polls Rewired player 0 itself.
		if(Managers.kingdom.player != null) {
			_isP2 			= true;
			_P2Controls 	= ReInput.players.GetPlayer(0);
		} else {
			_camera.SetTarget(gameObject, true, true);
			Managers.game.SendInputTo(this);
		}
	}
		
	void Start() {
		_damageable.OnReceiveDamage += HandleOnReceiveDamage;
		Managers.kingdom.OnCoatOfArmsChanged += HandleOnCoatOfArmsChanged;

		// Handle case where no steed is assigned yet (could be already assigned)
		if(_steed == null) {
			Steed standardSteed = Instantiate(standardSteedPrefab);
			Ride(standardSteed);
		}

		// A crown lost in the saved game is kept hidden here, and the player is made invulnerable,
		// just as LoseCrown does.
		if(!hasCrown) {
			_crownSprite.enabled = false;
			_damageable.invulnerable = true;
		}
		SetGroundType(GroundType.Normal);
		// The torch starts off; Update switches it on when the ambient light is dark.
		_torch.SetActive(false);
	}

	/// <summary>
	/// Frees the current steed, dumps any passenger and destroys the old steed only when replacing.
	/// Then it parents the new steed to the player and rebuilds ground effects and appearance on
	/// it.
	/// </summary>
	public void Ride(Steed steed, bool replace = false) {
		// Leave previous steed
		if(_steed != null) {
			_steed.transform.SetParent(transform.parent);	// Otherwise gets destroyed
			_steed.SetMode(Steed.Mode.Free);
			changeSteedSound.Play(transform.position);

			if(passenger != null) DumpPassenger();	// Can't carry passenger when mounting new creature

			if(replace || Player.DebugReplaceSteed) Destroy(_steed.gameObject);	// Previous steed replaced
		}

		_steed = steed;
		_steed.SetMode(Steed.Mode.Player);
		_steed.transform.SetParent(transform);	// Follow player
		_steed.transform.localScale = new Vector3(1, 1, 1);
		// Slides the steed to the player's origin over 0.2 seconds. The tween is kept so OnDestroy
		// can kill it.
		_steedTween = _steed.transform.DOLocalMove(new Vector3(0, 0, 0.001f), 0.2f);	// move to the front (to be recolored)
		// Movement animations now play on the new steed's Animator.
		_mover.SetAnimator(Require.Component<Animator>(_steed));

		// Apply steed-specific stuff
		SetGroundType(_groundType, reset: true);

		SetupPlayerModel();
	}

	/// <summary>
	/// Activates the king or queen rider on the current steed and rebinds the crown sprite, the
	/// torch fire, the recolours and the damage flash to that rider. _steed must be set.
	/// </summary>
	private void SetupPlayerModel() {
		if(_model == Model.King) {
			_steed.queen.SetActive(false);	// If we don't do this, sprites are erased by swapped fire and it breaks order in layer
			_steed.king.SetActive(true);
			_rider = Require.Component<SpriteFX>(_steed.king);
		} else {
			_steed.king.gameObject.SetActive(false);
			_steed.queen.gameObject.SetActive(true);
			_rider = Require.Component<SpriteFX>(_steed.queen);
		}
		Language.SetGender(model == Model.King ? Language.Gender.Male : Language.Gender.Female);

		_crownSprite = Require.Component<SpriteRenderer>(Require.ChildWithName("Crown", _rider));
		_crownSprite.sprite = (_model == Model.King ? currentHatPreset.kingSprite : currentHatPreset.queenSprite);

		_torch = Require.ChildWithName("Torch", _rider).gameObject;
		FirePlaceholder placeholder = _torch.GetComponentInChildren<FirePlaceholder>();
		// A fire placeholder is swapped at most once; later rebuilds skip it.
		if(placeholder != null && !placeholder.swapped) placeholder.SwapNow();
		Fire fire = _torch.GetComponentInChildren<Fire>(true);
		fire.SetRigidBodyForMotion(_rigidbody);
		fire.useRealLight = true;

		// The primary colour comes from the coat of arms and the secondary colour from the skin.
		_rider.recolorA = Managers.kingdom.coatOfArms.primaryColor;
		_rider.recolorB = skinColor;

		// Damage feedback covers both the rider and the steed.
		_damageable.SetSpriteFX(_rider, _steed.spriteFX);
	}

	// For unit testing
	public void DebugDeactivatePlayerSprite() {
		_rider.gameObject.SetActive(false);
	}

	/// <summary>
	/// The knockback direction follows the damager's horizontal velocity when it moves faster than
	/// 0.2, and its facing otherwise. A damager moving at x = -3 gives (-1, 1). Each hit costs only
	/// one thing: the passenger first, then up to damageMultiplier coins, then the crown.
	/// </summary>
	void HandleOnReceiveDamage (int damageMultiplier, GameObject damager, DamageSource source) {
		Vector2 hitDirection;
		Rigidbody2D damagerRB = damager.GetComponent<Rigidbody2D>();
		if(damagerRB != null && Mathf.Abs(damagerRB.velocity.x) > 0.2f) {
			hitDirection = new Vector2(Mathf.Sign(damagerRB.velocity.x), 1);
		} else {
			hitDirection = new Vector2(damager.transform.localScale.x, 1);
		}

		if(passenger != null) {
			DumpPassenger();
		} else if(_wallet.coins > 0) {
			// Coins can fall in the water
			for(int i = 0; i < damageMultiplier; i++) {
				Vector2 shootDirection 	= Vector2.Scale(hitDirection, new Vector2(UnityEngine.Random.Range(0.5f, 4f), UnityEngine.Random.Range(3f, 5f)));
				Coin droppedCoin 		= _wallet.DropCoin(shootDirection, Droppable.PickUpPolicy.Nobody);
				// Each dropped coin has an even chance of going into the water, and the loop ends
				// early once the wallet is empty.
				if(UnityEngine.Random.value < 0.5f) droppedCoin.DropInWater();
				if(_wallet.coins == 0)
					break;
			}				
		} else if(hasCrown) {
			// The crown is thrown along the hit direction scaled by 3 to 6.
			LoseCrown(hitDirection * UnityEngine.Random.Range(3f, 6f));
		}

		if(source == DamageSource.Ogre || source == DamageSource.BoulderEnemy) 
			_camera.Shake(transform.position);
	}

	public void RandomAppearance() {
		_model = (UnityEngine.Random.value < 0.5f ? Model.King : Model.Queen);	// 50 - 50
		_skinColor = ColorFunctions.RandomSkinColor();
		SetupPlayerModel();
	}

	void HandleOnCoatOfArmsChanged() {
		SetupPlayerModel();	// Update colors
	}

	void IControllable.ReceiveInput(Rewired.Player rewiredPlayer) {
		// Directional pad is 2 dimensional, for movement inputs only the X is needed
		int 	horizontalDirectionalPadDirection 	= Mathf.RoundToInt(rewiredPlayer.GetAxisRaw(0));	// -1, 0 or 1

		// A sprint starts on button 2, a double press of axis 0 in either direction, or axis 13
		// below -0.15.
		bool	sprintDoubleTap						= rewiredPlayer.GetButtonDown(2) || rewiredPlayer.GetButtonDoublePressDown(0) || rewiredPlayer.GetNegativeButtonDoublePressDown(0)
														|| rewiredPlayer.GetAxisRaw(13) < -0.15f; // Triggers with no deadzone
		bool 	stopSprintKeyDown 					= rewiredPlayer.GetButtonUp(2);

		bool 	payKey 								= rewiredPlayer.GetButton(1);
		bool 	payKeyDown 							= rewiredPlayer.GetButtonDown(1);

		// The action state is updated first, because payable selection depends on whether the
		// player is running.
		UpdateActionState(horizontalDirectionalPadDirection, sprintDoubleTap, stopSprintKeyDown);
		UpdatePayState(payKey, payKeyDown);
	}

	/// <summary>
	/// Losing input cancels a payment in progress and halts the steed.
	/// </summary>
	void IControllable.ReleaseInput() {
		CancelTransaction();
		SetActionState(ActionState.Stand, 0);
	}

	void Update () {
		// Both timers count up every frame; the action states reset them when eating or rearing
		// starts.
		_rearingTimer += Time.deltaTime;
		_eatTimer += Time.deltaTime;

		// Handle steed state
		if(_actionState == ActionState.Run && _steed.wellFedTimer >= 0) {
			_steed.footSparklesActive = true;
		} else {
			_steed.footSparklesActive = false;
		}

		// Puffs show while walking, standing or running when the steed is tired or its stamina is
		// at or below 0.2.
		if((_actionState == ActionState.Walk || _actionState == ActionState.Stand || _actionState == ActionState.Run)
			&& (_steed.tiredTimer > 0 || _steed.stamina <= 0.2f)) {
			_steed.puffActive = true;
		} else {
			_steed.puffActive = false;
		}

		// Handle ground type
		Vector2 overlapPosition = new Vector2(transform.position.x + 0.5f * transform.localScale.x, transform.position.y); // Extra half in the scale to avoid tile border issues
		// Check forest soil first, so that partially distorted grass returns right type
		Collider2D forest = Physics2D.OverlapPoint(overlapPosition, _forestLayer);
		// The probe point lies half a unit ahead in the facing direction: at x = 10 facing left it
		// is x = 9.5. Forest takes precedence over grass.
		if(forest != null) {
			SetGroundType(GroundType.Forest);
		} else {
			Collider2D soil = Physics2D.OverlapPoint(overlapPosition, _grassLayer);
			if(soil != null) {
				Grass grass = soil.transform.parent.GetComponent<Grass>();
				// Grass at stage 0, and any collider on that layer without a Grass parent, counts
				// as normal ground.
				if(grass != null && grass.stage > 0) {	// Not blackened grass / soil
					SetGroundType(GroundType.Grass);
				} else {
					SetGroundType(GroundType.Normal);
				}
			} else {	// Man-made dirt, sand
				SetGroundType(GroundType.Normal);
			}
		}

		// Handle torch
		if(Managers.blender.state.ambientColor.value.grayscale < torchBrightnessThreshold) {
			// SetActive(true) is called only when the torch is off; turning it off is repeated
			// every bright frame.
			if(!_torch.activeSelf) _torch.SetActive(true);
		} else {
			_torch.SetActive(false);
		}

		// The second player has no stop-sprint input, so a gallop ends only by releasing or
		// reversing direction, or through stamina.
		if(_isP2) {
			// Directional pad is 2 dimensional, for movement inputs only the X is needed
			int 	horizontalDirectionalPadDirection 	= Mathf.RoundToInt(_P2Controls.GetAxisRaw(14));	// -1, 0 or 1

			bool	sprintDoubleTap						= _P2Controls.GetButtonDoublePressDown(14) || _P2Controls.GetNegativeButtonDoublePressDown(14);

			bool 	payKey 								= _P2Controls.GetButton(15);
			bool 	payKeyDown 							= _P2Controls.GetButtonDown(15);

			UpdateActionState(horizontalDirectionalPadDirection, sprintDoubleTap, false);
			UpdatePayState(payKey, payKeyDown);
		}
	}

	private void SetActionState(ActionState newState, int direction = 0) {
		// Double tapping until running can skew stats so we don't count until after at least a second
		if(newState != _actionState) {
			// A gallop counts toward the Galloped stat only if it lasted more than one second;
			// leaving Run 0.6 seconds after entering it does not count.
			if(_actionState == ActionState.Run && Time.time - _actionStateEntered > 1) {
				Managers.stats.SetBool(Stat.Galloped, true);
			}

			if(newState == ActionState.Run) {
				_steed.OnStartGallop(); // Reset sparks
			}
			// The entry time is updated only when the state actually changes.
			_actionStateEntered = Time.time;
		}

		// Standing resets the eat timer, so eating waits a full eatDelay after each stop.
		if(newState == ActionState.Stand) {
			_eatTimer = 0;
		} 
		if(newState == ActionState.Walk) {
			_mover.SetSpeed(_steed.walkSpeed, direction);
		} else if(newState == ActionState.Run) {
			_mover.SetSpeed(_steed.runSpeed, direction);
		} else if(newState == ActionState.Stand) {
			_mover.SetSpeed(0);
		} else if(newState == ActionState.Eat) {
			_eatTimer = 0;
			_steed.Eat();
		} else if(newState == ActionState.Rear) {
			_rearingTimer = 0;
			_mover.SetSpeed(0);
			_steed.Rear();
		}
		_actionState = newState;
	}

	private void UpdateActionState(int direction, bool startSprint, bool stopSprint) {
		if(_actionState == ActionState.Stand) {
			// While standing, the steed eats when it is on grass or does not need grass, eatDelay
			// has passed and wellFedTimer is below 75% of wellFedDuration. With a duration of 60,
			// it eats only while the timer is under 45.
			_steed.stamina += _steed.standStaminaRate * Time.deltaTime;
			if(_groundType == GroundType.Grass || _steed.doesNotNeedGrass) {
				if(_eatTimer > _steed.eatDelay && _steed.wellFedTimer < 0.75f * _steed.wellFedDuration) {
					SetActionState(ActionState.Eat);
				}
			} 
			// A pressed direction overrides eating in the same frame.
			if(direction != 0) {
				if(startSprint)
					TryToGallop(direction);
				else
					SetActionState(ActionState.Walk, direction);
			}
		} else if(_actionState == ActionState.Walk) {
			_steed.stamina += _steed.walkStaminaRate * Time.deltaTime;
			// Reversing direction passes through Stand for one frame; the next frame starts
			// walking the new way.
			if(direction == 0 || direction != _previousKeyDirection) {
				SetActionState(ActionState.Stand);
			} else if(startSprint) {
				TryToGallop(direction);
			}
		} else if(_actionState == ActionState.Run) {
			// Run stamina changes at runStaminaRate each frame, except while the steed is well fed
			// or the infinite-stamina debug flag is set.
			if(_steed.wellFedTimer <= 0 && !DebugInfiniteStamina) {	// If well-fed, they don't lose stamina when galloping
				_steed.stamina += _steed.runStaminaRate * Time.deltaTime;
			}
			if(direction == 0 || direction != _previousKeyDirection) {
				SetActionState(ActionState.Stand);
			} else if(stopSprint || direction == 0) {
				SetActionState(ActionState.Walk, direction);
			} else if(_steed.stamina <= 0) {
				if(UnityEngine.Random.value < _steed.reserveProbability) {
					_steed.stamina = _steed.reserveStamina;
				} else {
					SetActionState(ActionState.Walk, direction);
					_steed.BecomeTired();
				}
			}
		} else if(_actionState == ActionState.Rear) {
			if(_rearingTimer > _steed.rearingDuration) {
				SetActionState(ActionState.Stand);
			}
		} else if(_actionState == ActionState.Eat) {
			if(_eatTimer > _steed.eatDuration) {
				_steed.EatingDone();
				SetActionState(ActionState.Stand);
			}
			// Any direction input interrupts eating and starts walking.
			if(direction != 0) {
				SetActionState(ActionState.Walk, direction);
			}
		}

		// Every rate is applied before this clamp, so stamina always stays between 0 and 1.
		_steed.stamina = Mathf.Clamp01(_steed.stamina);

		// Stored for the reversal check on the next frame.
		_previousKeyDirection = direction;
	}

	/// <summary>
	/// A tired steed rears instead of galloping.
	/// </summary>
	private void TryToGallop(int direction) {
		if(_steed.tiredTimer > 0) {
			Rear();
		} else {
			SetActionState(ActionState.Run, direction);
		}
	}

	/// <summary>
	/// Rearing is refused until rearingCooldown has passed since the last rear began.
	/// </summary>
	public void Rear() {
		if(_rearingTimer > _steed.rearingCooldown) {
			SetActionState(ActionState.Rear);
		}
	}

	/// <summary>
	/// Work is done only when the type changes, unless reset is set; Ride forces it so that a new
	/// steed gets its effects and speed.
	/// </summary>
	private void SetGroundType(GroundType newType, bool reset = false) {
		if(_groundType != newType || reset) {
			_steed.SetGroundType(newType);	// Steed SFX, bubbles, animation, etc
			_groundType = newType;
			if(_groundType == GroundType.Forest) {
				_mover.SetSpeedMultiplier(_steed.forestSpeedMultiplier, float.MaxValue);
			} else {
				_mover.SetSpeedMultiplier(1, float.MaxValue);
			}
		}
	}

	/// <summary>
	/// Passing null only deselects. Deselecting hides the coin bag after 3, and selecting shows it
	/// again.
	/// </summary>
	private void SelectPayable(Payable payable) {
		if(selectedPayable != null) {
			DeselectPayable();
		}

		if(payable != null) {
			payable.Select();
			_coinBag.Show();
		}

		selectedPayable = payable;
	}

	private void DeselectPayable() {
		selectedPayable.Deselect();
		selectedPayable = null;
		_coinBag.HideLater(3);
	}

	private void SetPayState(PayState newState) {
		_payTimer = 0;
		_payState = newState;
	}

	private void UpdatePayState(bool payKey, bool payKeyDown) {
		// Try to select the payable where the player is standing
		Payable newPayable 		= null;
		// The probe sits 0.1 above the player's position. While running nothing is selected, so
		// galloping past a payable cancels any payment.
		Vector2 pos 			= new Vector2(transform.position.x, transform.position.y + 0.1f);	// just a little above the ground
		if(_actionState != ActionState.Run) {
			// Keep the current one if it can be payed and the player is on its ground
			if((selectedPayable != null) && selectedPayable.CanPay() 
				&& (selectedPayable.GetComponent<BoxCollider2D>().OverlapPoint(pos))) {
				newPayable = selectedPayable;
			} else {
				int payableCount = Physics2D.OverlapPointNonAlloc(pos, _payables, _payableLayer);
				// Pick the first payable we found (the one being completed is excluded)
				for(int i = 0; i < payableCount; ++i) {
					Payable payable = _payables[i].GetComponent<Payable>();
					// The payable currently completing is skipped, so the next one nearby can be
					// selected while the last coins finish.
					if(payable != null && payable.CanPay() && payable != _completingPayable) {
						newPayable = payable;
						break;
					}
				}
			}
		}

		// Changing the selection always cancels the current transaction first.
		if(newPayable != selectedPayable) {
			CancelTransaction();
			SelectPayable(newPayable);
		}

		if(_payState == PayState.None) {
			// Enter hold state when player starts payment
			if(payKeyDown && _wallet.coins > 0) {
				if(selectedPayable != null && selectedPayable.CanPay()) {
					SetPayState(PayState.Holding);
				} else if(coinDroppingEnabled) {
					coinDropSound.Play(transform.position);
					_wallet.DropCoin();
				}
			}
		} else if(_payState == PayState.Holding) {
			// Drop coin and exit hold state when releasing key before payment threshold
			if(!payKey) {
				// Releasing before keyDownThreshold counts as a tap and drops one coin.
				TryDropCoin();
				SetPayState(PayState.None);
			} else {
				_payTimer += Time.deltaTime;
				// If key is still held after certain time and player is able to pay, enter payment state and select payment point
				if(_payTimer > keyDownThreshold) {
					SetPayState(PayState.Transaction);
					selectedPayable.Select();
				}
			}
		} else if(_payState == PayState.Transaction) {
			_payTimer += Time.deltaTime;
			// A release lasting longer than timeBeforeCancel since the last coin, or a lost
			// selection, cancels the payment.
			if((!payKey && _payTimer > timeBeforeCancel) || selectedPayable == null) {
				CancelTransaction();
			} else if(payKey) {
				// The first coin goes at once, because no coins float yet; each further coin waits
				// timeBetweenCoins, because AddCoinToSelectedPayable resets the timer. With a gap
				// of 0.3 and a price of 3, coins go at about 0, 0.3 and 0.6 seconds.
				if(_payTimer > timeBetweenCoins || _floatingCoins.Count == 0) {
					if(_wallet.coins == 0) {
						CancelTransaction();
					} else {
						AddCoinToSelectedPayable();
					}
				}
			}
		} else if(_payState == PayState.Cancelling) {
			_payTimer += Time.deltaTime;
			// Floating coins are released with this player as their friendlyClaimer and fake
			// cleared.
			foreach(Coin coin in _floatingCoins) {
				coin.friendlyClaimer = gameObject;
				coin.fake = false;
			}
			_floatingCoins.Clear();
			SetPayState(PayState.None);
		} else if(_payState == PayState.Completed) {
			// After the coin has travelled up a little while, pay and disappear
			_payTimer += Time.deltaTime;
			// After timeBeforeTransaction the purchase completes and the coins fade out and are
			// destroyed. If the payable has gone, the coins are cancelled instead.
			if(_payTimer > timeBeforeTransaction) {
				if(_completingPayable == null) {
					SetPayState(PayState.Cancelling);
				} else {
					_completingPayable.TransactionComplete();
					_completingPayable = null;

					foreach(Coin coin in _floatingCoins) {
						if(!Payable.DebugDisableHighlights) coin.GetComponent<SpriteFX>().alpha = 0.5f;
						coin.GetComponent<SpriteFX>().FadeOut(0.2f, SpriteFX.EndAction.Destroy);
					}
					_floatingCoins.Clear();
					SetPayState(PayState.None);
				}
			}
		}
	}

	/// <summary>
	/// Callable from outside while the state is None or Transaction; from None it moves straight
	/// into Transaction. selectedPayable must be set.
	/// </summary>
	public void AddCoinToSelectedPayable() {

		if(_payState == PayState.Transaction || _payState == PayState.None) {
			if(_wallet.coins > 0) {
				if(_payState != PayState.Transaction) _payState = PayState.Transaction;
				_payTimer = 0;

				// The index sets both the coin's slot above the payable and the pitch of its
				// launch sound.
				int coinIndex 	= _floatingCoins.Count;

				Coin coin 		= _wallet.MoveCoin(selectedPayable.FloatingCoinPosition(coinIndex));
				_floatingCoins.Add(coin);

				coinLaunchSound.Play(transform.position, coinIndex);	// rising pitch per coin

				if(Payable.DebugDisableHighlights) coin.GetComponent<SpriteFX>().alpha = 0f;
				// Completion needs exactly price floating coins; reaching it hands the payable to
				// _completingPayable and frees the selection for the next purchase.
				if(_floatingCoins.Count == selectedPayable.price) {
					_completingPayable = selectedPayable;
					_completingPayable.Highlight();	// it will light up after it's complete
					SetPayState(PayState.Completed);
				}
			}
		}
	}

	/// <summary>
	/// For unit testing
	/// </summary>
	public void DebugPayForSelection(float delay = 10f) {
		StartCoroutine(DebugPayForSelectionInternal(delay));
	}

	private IEnumerator DebugPayForSelectionInternal(float delay) {
		Payable payable = selectedPayable;
		yield return new WaitForSeconds(delay);
		if(payable != null) {
			payable.TransactionComplete();
		}
	}

	/// <summary>
	/// Completed is not affected, so a purchase whose last coin has been sent still goes through.
	/// </summary>
	public void CancelTransaction() {
		if(_payState == PayState.Holding) {
			// Key was just pressed, not held, cancel and do nothing
			SetPayState(PayState.None);
		}

		if(_payState == PayState.Transaction) {
			SetPayState(PayState.Cancelling);
		}

	}

	#region Events

	public void TeleportFlash() {
		_rider.FlashOverlay(Color.white, 0.8f, false);
		_steed.spriteFX.FlashOverlay(Color.white, 0.8f, false);
	}

	public void CoinFellFromBag() {
		Coin droppedCoin = _wallet.DropCoin();
		// Coins overflowing from the bag land in the water with probability
		// overflowCoinsWaterProbability.
		if(UnityEngine.Random.value < overflowCoinsWaterProbability) droppedCoin.DropInWater();
	}

	// Called by crab, etc
	public bool TryPickupCoin(GameObject coin) {
		return _wallet.TryToGrabCoin(coin, false);
	}

	public void TryDropCoin() {
		if(coinDroppingEnabled) {
			coinDropSound.Play(transform.position);
			_wallet.DropCoin();
		}
	}

	/// <summary>
	/// Without the crown the player cannot be damaged. The crown spawns at the crown sprite's
	/// offset from the player and the camera follows it, and the kingdom records it as dropped.
	/// </summary>
	public void LoseCrown(Vector2 force) {
		lostCrownSound.Play(transform.position);
		hasCrown = false;
		_crownSprite.enabled = false;
		_damageable.invulnerable = true;

		Droppable crownDrop 	= Pool.Spawn(crownPrefab);
		Vector2 crownToPlayer	= _crownSprite.transform.position - transform.position;	// spawn position
		crownDrop.Drop(gameObject, force, crownToPlayer, Droppable.PickUpPolicy.Nobody);
		crownDrop.GetComponent<SpriteRenderer>().sprite = currentHatPreset.separateSprite;

		_camera.Shake(transform.position);
		_camera.SetTarget(crownDrop.gameObject, false, false);

		Managers.kingdom.droppedCrown = crownDrop.GetComponent<Crown>();
	}

	/// <summary>
	/// The camera returns to the kingdom's registered player, and the crown is restored only after
	/// its float-to-head coroutine ends.
	/// </summary>
	private IEnumerator PickupCrown(Crown crown) {
		_camera.SetTarget(Managers.kingdom.player.gameObject, false, true);
		Managers.kingdom.droppedCrown = null;

		// Crown comes floating and attaches itself to the head
		pickupCrownSound.Play(transform.position);
		yield return StartCoroutine(crown.MoveToHead(_crownSprite.gameObject, Vector3.zero, true));
		
		hasCrown = true;
		_crownSprite.enabled = true;
		_damageable.invulnerable = false;
	}

	/// <summary>
	/// Only one passenger is carried at a time; the previous one is dumped first. The new one is
	/// parented to the steed's passenger anchor.
	/// </summary>
	public void PickUpPassenger(Hermit passenger, bool playSound = true) {
		DumpPassenger();

		passenger.Mount();	// They don't want to stand up yet, stay seated until player decides when
		this.passenger = passenger;
		passenger.transform.SetParent(_steed.passenger);	// Scale correction	

		if(playSound) pickupPassengerSound.Play(transform.position);
	}

	/// <summary>
	/// Does nothing when there is no passenger.
	/// </summary>
	public void DumpPassenger() {
		if(passenger != null) {
			dumpPassengerSound.Play(transform.position);
			passenger.transform.parent = transform.parent;	// Don't follow us, don't resize
			passenger.Dismount();
			passenger = null;
		}
	}

	/// <summary>
	/// There must be a passenger; it builds and then leaves.
	/// </summary>
	public void OnPassengerUsed() {
		passenger.Build();
		DumpPassenger();
	}

	/// <summary>
	/// A replaced dog is sent away at once.
	/// </summary>
	public void SetDog(Dog newDog) {
		if(dog != null) {
			dog.RunAwayNow();
		}
		dog = newDog;
	}

	public void RemoveDog() {
		dog = null;
	}
	#endregion

	#region Persistence

	/// <summary>
	/// The links turn the steed and passenger into IDs, which works only during a save.
	/// </summary>
	public object RetrieveData() {
		return new PlayerData() { 
			model 		= model,
			skinColor 	= _skinColor,
			steed 		= new PersistentObjectLink(_steed),
			passenger 	= new PersistentObjectLink(passenger),
			hat 		= _hat,
			lostCrown 	= !hasCrown
		};
	}

	/// <summary>
	/// Ride runs before the passenger is restored, so the passenger sits on the restored steed, and
	/// Ride rebuilds the model with the restored model, hat and skin. Both links resolve only while
	/// the save manager is loading.
	/// </summary>
	public void ApplyData(object data) {
		PlayerData newData = (PlayerData)data;
		_skinColor 	= newData.skinColor;
		_model 		= newData.model;
		_hat 		= newData.hat;
		hasCrown    = !newData.lostCrown;

		Ride(newData.steed.GetComponent<Steed>());	// Doesn't replace, passed from previous gameplay unit. Player is just destroyed in persistence loading.

		// In case the player had a passenger, retrieve them and have them get on the new player steed. They will never change positions or apps in the scene.
		if(newData.passenger.IsNotNull()) {
			PickUpPassenger(newData.passenger.GetComponent<Hermit>(), playSound: false);
		}
	}

	/// <summary>
	/// The steed must have a Persistent component for its prefab path.
	/// </summary>
	public PlayerPreview GetPreviewData() {
		return new PlayerPreview() {
			primaryColor 	= Managers.kingdom.coatOfArms.primaryColor,
			secondaryColor 	= Managers.kingdom.coatOfArms.secondaryColor,
			skinColor 		= skinColor,
			model 			= model,
			hat 			= hat,
			steedPrefabPath	= steed.GetComponent<Persistent>().path
		};
	}
	#endregion

	void OnTriggerStay2D(Collider2D other) {
		Crown crown = other.GetComponent<Crown>();
		if(crown != null) {
			Droppable crownDroppable = crown.GetComponent<Droppable>();
			// Pickup starts only when the crown's Droppable allows this player to take it.
			if(crownDroppable.CanBePickedUp(gameObject)) {
				StartCoroutine(PickupCrown(crown));
			}
		}
	}

	void OnDestroy() {
		Managers.kingdom.OnCoatOfArmsChanged -= HandleOnCoatOfArmsChanged;
		// Stops the mount tween that Ride started.
		_steedTween.Kill();
	}
}
