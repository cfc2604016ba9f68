/*
 * Runs a pooled troll enemy as a state machine of coroutines. It chases the crown, charges at
 * threats, walls and citizens, grabs loot, and retreats when it carries loot or its enemy is
 * flagged to retreat. Scanners built in Awake feed the transition checks, which Update evaluates
 * while the troll lives. During a charge, trigger and collision callbacks record the Damageable
 * touched, and the Charge coroutine deals the hit. OnEnable and OnDisable reset state and event
 * subscriptions so an instance can be reused from the pool. The IPersistent members save and
 * restore the carried loot and the Retreat state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Saved form of a troll: the carried loot, only when that loot should persist, and the current
/// state as a State constant.
/// </summary>
[System.Serializable]
class TrollData
{
	public PersistentObjectLink loot;
	public int state;
}


[RequireComponent(typeof(Mover))]
public class Troll : MonoBehaviour, IPersistent
{
	static readonly int APHolding = Animator.StringToHash("Holding");
	static readonly int APCharge = Animator.StringToHash("Charge");
	static readonly int APRecover = Animator.StringToHash("Recover");

	/// <summary>
	/// Freeze time after a charge hit: 1/15 s, about 0.067 s.
	/// </summary>
	const float AttackHoldFrameDuration = 1f / 15f;

	/// <summary>
	/// State ids used by the state machine and stored in TrollData.state.
	/// </summary>
	class State
	{
		public const int Chase = 0;
		public const int GrabLoot = 1;
		public const int Retreat = 2;
		public const int Charge = 3;
	}


	public SpriteRenderer maskPrefab;
	public Color spawnOverlayColor;

	[Header("Sprites")]
	public Sprite[] maskSprites;
	public Sprite[] bigMaskSprites;
	public Sprite pumpkinMask;

	[Header("Behaviour")]
	public int toughTrollHealth = 4;
	public float walkSpeed;
	public float runSpeed;
	public float lootRange = 5f;
	public float angryCooldown = 40f;

	[Header("Charge")]
	public float chargeRange = 4f;
	public float chargeTime = 0.4f;
	public float chargeSpeed = 3f;
	public Vector2 chargeJumpForce = new Vector2(5.5f, 2.3f);
	public int hitDamage;
	/// <summary>
	/// Both bounce forces are scaled by the troll's local scale in Charge, so a troll flipped on x
	/// bounces flipped on x.
	/// </summary>
	public Vector2 wallBounceForce;
	public Vector2 knightBounceForce;
	public float attackCooldown;
	public PhysicsMaterial2D fastCharsMaterial;

	[Header("Links")]
	public Transform head;
	public SpriteRenderer mask;
	public PoolSpawner gooSpawner;
	
	[Header("Sounds")]
	public AudioEmitter chargeSound;
	public AudioEmitter coinPickupSound;
	public AudioEmitter toolPickupSound;

	Animator _animator;
	Mover _mover;
	Rigidbody2D _rigidbody;
	Damageable _damageable;
	Collider2D _physicalCollider;
	Enemy _enemy;
	SpriteFX _spriteFX;

	StateMachine _fsm;
	Scanner _citizenScanner;
	Scanner _lootScanner;
	Scanner _wallScanner;
	Scanner _threatScanner;

	/// <summary>
	/// Layer of the physical collider at Awake. Retreat changes this layer, and OnDisable restores
	/// it.
	/// </summary>
	int _initialPhysicalLayer;
	float _currentWalkSpeed;
	/// <summary>
	/// Random offset of 0 to 10 from the wave center. Beyond it, Chase slows the troll down.
	/// </summary>
	float _waveTargetOffset;
	/// <summary>
	/// Seconds of running left. Each charge sets it to angryCooldown, and Update counts it down.
	/// </summary>
	float _angryTimeout;
	float _timeBorn;

	/// <summary>
	/// True from the start of a charge until attackCooldown after it ends. While set, it blocks new
	/// charges and retreats and routes contacts into TryDamage.
	/// </summary>
	bool _isCharging;
	float _chargeTime;
	/// <summary>
	/// Set by ground contact in OnCollisionStay2D, and ends the charge loop.
	/// </summary>
	bool _touchedGround;
	Damageable _collidingDamageable;
	/// <summary>
	/// Picked by the charge checks; Charge uses it only to choose a direction.
	/// </summary>
	GameObject _attackTarget;

	/// <summary>
	/// _targetLoot is the item being walked to; _loot is the item being carried, and a non-null
	/// _loot makes ShouldRetreat true.
	/// </summary>
	Droppable _targetLoot;
	Droppable _loot;

	/// <summary>
	/// Makes the next Update rebuild the mask from the current hit points.
	/// </summary>
	bool _needsMaskUpdate;


	/// <summary>
	/// Reset to true on every enable. While true, the start of day flags the enemy to retreat.
	/// </summary>
	public bool retreatAtDawn { get; set; }


	public virtual void Awake()
	{
		_enemy = Require.Component<Enemy>(this);
		_physicalCollider = Require.Component<Collider2D>(Require.ChildWithTag("PhysicalCollider", this));
		_initialPhysicalLayer = _physicalCollider.gameObject.layer;
		_animator = Require.Component<Animator>(this);
		_mover = Require.Component<Mover>(this);
		_rigidbody = Require.Component<Rigidbody2D>(this);
		_damageable = Require.Component<Damageable>(this);
		_spriteFX = Require.Component<SpriteFX>(this);

		_citizenScanner = new Scanner(transform, LayerMask.GetMask(new string[]{ "Player", "Citizens" }),
			chargeRange, 2f, 1f);
		_citizenScanner.SetTags(new string[]{ "Peasant", "Player", "Farmer", "Worker", "Catapult", "Merchant" });

		_wallScanner = new Scanner(transform, LayerMask.GetMask(new string[]{ "Obstacles" }), chargeRange, 1f, 1f);
		_wallScanner.rangeBehind = 0f;
		_wallScanner.SetTags(new string[]{ "Wall" });

		_threatScanner = new Scanner(transform, LayerMask.GetMask(new string[]{ "Citizens" }), chargeRange, 2f, 1f);
		_threatScanner.SetTags(new string[]{ "Archer", "Knight", "Catapult" });

		// Unlike the other scanners, the loot scanner sets no tags, so anything on these layers
		// counts; ShouldGrabLoot then keeps only Droppables.
		_lootScanner = new Scanner(transform, LayerMask.GetMask(new string[]{ "Coins", "Tools", "Payable" }), 
			lootRange, 1f, 1f);

		// The machine starts in Chase, and each state's coroutine is its action. Chase gets four
		// transitions, but GrabLoot gets only retreat and priority charge, so a troll walking to
		// loot ignores citizens. Retreat and Charge register no transitions of their own.
		_fsm = new StateMachine(State.Chase, this, verbose: false);
		_fsm.AddState(State.Chase, null, Chase, State.Chase);
		_fsm.AddState(State.Retreat, actionCoroutine: Retreat);
		_fsm.AddState(State.GrabLoot, null, GrabLoot, State.Chase);
		_fsm.AddState(State.Charge, null, Charge, State.Chase);

		_fsm.AddTransition(State.Chase, ShouldRetreat,               State.Retreat);
		_fsm.AddTransition(State.Chase, ShouldChargePriorityTarget,  State.Charge);
		_fsm.AddTransition(State.Chase, ShouldGrabLoot,              State.GrabLoot);
		_fsm.AddTransition(State.Chase, ShouldChargeOtherTarget,     State.Charge);

		_fsm.AddTransition(State.GrabLoot, ShouldRetreat,              State.Retreat);
		_fsm.AddTransition(State.GrabLoot, ShouldChargePriorityTarget, State.Charge);
	}


	void OnEnable()
	{
		// Resets everything a pooled instance carries over from its last use: speed, birth time,
		// anger, the retreat flag, state and collider material.
		_currentWalkSpeed = walkSpeed;
		_timeBorn = Time.time;
		_angryTimeout = 0f;
		retreatAtDawn = true;
		_fsm.GoToState(State.Chase);
		_physicalCollider.sharedMaterial = null;
		_spriteFX.FlashOverlay(spawnOverlayColor, 0.8f, false);

		// These handlers are removed in OnDisable, so a despawned troll gets no events.
		_damageable.OnDeath += HandleOnDeath;
		_damageable.OnReceiveDamage += HandleOnReceiveDamage;
		Managers.kingdom.OnDayStart += HandleOnDayStart;

		// A random wave offset and speed multiplier give each troll in a wave its own pace.
		_waveTargetOffset = Random.Range(0f, 10f);
		_mover.SetSpeedMultiplier(Random.Range(0.2f, 0.7f), 2f);

		_needsMaskUpdate = true;

		Managers.stats.Increment(Stat.Trolls, 1f);
	}


	void OnDisable()
	{
		// Clears charge and loot references and makes the body dynamic again, in case a
		// PauseMotion did not finish.
		_damageable.OnDeath -= HandleOnDeath;
		_damageable.OnReceiveDamage -= HandleOnReceiveDamage;
		Managers.kingdom.OnDayStart -= HandleOnDayStart;
		_loot = null;
		_isCharging = false;
		_collidingDamageable = null;
		_attackTarget = null;
		_targetLoot = null;
		_rigidbody.isKinematic = false;
		_rigidbody.velocity = Vector2.zero;
		
		if (_physicalCollider != null)
		{
			_physicalCollider.gameObject.layer = _initialPhysicalLayer;
		}

		_mover.Stop();

		Managers.stats.Decrement(Stat.Trolls);
	}


	void HandleOnDayStart()
	{
		if (retreatAtDawn)
		{
			_enemy.shouldRetreat = true;
		}
	}


	void Update() 
	{
		// The mask is applied here on the next frame after OnEnable or MakeToughTroll, reading the
		// hit points at that moment.
		if (_needsMaskUpdate) 
		{
			MaskUpdate();
		}

		// A dead troll stops counting down anger and stops evaluating states.
		if (!_damageable.isDead)
		{
			_angryTimeout -= Time.deltaTime;
			_fsm.Update();
		}
	}


	IEnumerator Chase()
	{
		// The first yield delays the decision by one frame. The material is then reset so a
		// charge's fast material does not carry into walking.
		yield return null;
		_physicalCollider.sharedMaterial = null;

		float distance;

		// The target is the player when the player carries the crown, else the dropped crown.
		// Otherwise Random.value - 0.5 gives -0.5 to 0.5, a fresh random direction each pass.
		if (Managers.kingdom.player.hasCrown)
		{
			distance = Managers.kingdom.player.transform.position.x - transform.position.x;
		}
		else if (Managers.kingdom.droppedCrown != null)
		{
			distance = Managers.kingdom.droppedCrown.transform.position.x - transform.position.x;
		}
		else
		{
			distance = Random.value - 0.5f;
		}

		var direction = distance > 0f ? 1 : -1;

		// Walks at 30% speed when already further ahead of the wave center than _waveTargetOffset
		// in the walking direction. For example, offset 4, distance 6 and direction 1 gives 6 > 4,
		// so the speed is walkSpeed × 0.3.
		if (_enemy.distanceFromWaveCenter * direction > _waveTargetOffset)
		{
			_currentWalkSpeed = walkSpeed * 0.3f;
		}
		else
		{
			_currentWalkSpeed = walkSpeed;
		}

		var speed = _angryTimeout > 0f ? runSpeed : _currentWalkSpeed;
		_mover.SetSpeed(speed, direction);

		// After five seconds alive, each pass has a 30% chance of a hop with a reduced speed
		// multiplier.
		if ((Time.time - _timeBorn) > 5f && Random.value < 0.3f)
		{
			_mover.Jump(new Vector2(4f, 3f), direction);
			_mover.SetSpeedMultiplier(0.5f, 1.2f);
		}

		yield return new WaitForSeconds(Random.Range(3f, 5f));
	}


	IEnumerator Retreat()
	{
		// Ends the enemy's attack and moves the physical collider to the CollideWithGround layer,
		// which OnDisable undoes.
		_enemy.AttackDone();
		_physicalCollider.gameObject.layer = LayerMask.NameToLayer("CollideWithGround");

		// Walk to closest spawner on this side of the campfire
		var retreatTo = Managers.kingdom.ClosestSpawnerOnSameSideOfCampfire(transform);

		if (retreatTo != null)
		{
			_mover.SetGoal(retreatTo.transform.position.x, runSpeed);

			while (_mover.movingToGoal)
			{
				yield return null;
			}
		}
		else
		{
			// With no spawner found, the troll runs away from the campfire for 8 s, fades its
			// overlay over 1 s and spawns goo.
			_mover.SetSpeed(runSpeed, transform.position.x < Managers.kingdom.campfirePosition ? -1 : 1);
			yield return new WaitForSeconds(8);
			_spriteFX.FadeOverlay(spawnOverlayColor, 1f);
			yield return new WaitForSeconds(1);
			gooSpawner.Spawn();
		}

		// Only a living troll despawns here, removing its carried loot with it; a dead troll
		// already dropped its loot in HandleOnDeath.
		if (!_damageable.isDead)
		{
			if (_loot != null)
			{
				Pool.DespawnOrDestroy(_loot.gameObject);
				_loot = null;
			}

			Pool.Despawn(gameObject);
		}
	}


	/// <summary>
	/// Chooses the first scanned Droppable that is unclaimed or already claimed by this troll, and
	/// stores it in _targetLoot for GrabLoot.
	/// </summary>
	bool ShouldGrabLoot()
	{
		foreach (var lootObject in _lootScanner.GetAll())
		{
			var droppable = lootObject.GetComponent<Droppable>();
			if (droppable != null)
			{
				if (droppable.enemyClaimer == null || droppable.enemyClaimer == gameObject)
				{
					_targetLoot = droppable;
					return true;
				}
			}
		}

		return false;
	}


	IEnumerator GrabLoot()
	{
		// Claiming the item first makes other trolls' ShouldGrabLoot skip it. The walk ends early
		// if the item is destroyed or picked up, and the actual pickup happens on contact in
		// OnTriggerStay2D.
		_targetLoot.enemyClaimer = gameObject;
		_mover.SetGoal(_targetLoot.gameObject, runSpeed, offset: 0f, offsetMode: Mover.OffsetMode.Distance);

		while (_mover.movingToGoal)
		{
			yield return null;

			if (_targetLoot == null || _targetLoot.pickedUp)
			{
				yield break;
			}
		}
	}

	IEnumerator Charge()
	{
		if (_physicalCollider.sharedMaterial == null)
		{
			_physicalCollider.sharedMaterial = fastCharsMaterial;
		}

		// Anger makes Chase run for angryCooldown seconds after the charge.
		_isCharging = true;
		_collidingDamageable = null;
		_angryTimeout = angryCooldown;
		// Heads toward the target: direction 1 when the troll's local x is smaller than the
		// target's, otherwise -1.
		_mover.SetSpeed(chargeSpeed, transform.localPosition.x < _attackTarget.transform.localPosition.x ? 1 : -1);
		_mover.Jump(chargeJumpForce);
		_touchedGround = false;
		_chargeTime = 0f;
		_animator.SetTrigger(APCharge);
		chargeSound.Play(transform.position);

		// Loops each frame until ground contact or death. The first valid contact takes one hit
		// and breaks the loop, so a charge hits at most once.
		while (!_touchedGround && !_damageable.isDead)
		{
			if (_collidingDamageable != null && _collidingDamageable.IsDamagedBy(DamageSource.Troll))
			{
				_collidingDamageable.ReceiveDamage(hitDamage, gameObject, DamageSource.Troll);
				// Structures and armored targets push the troll back with its bounce force times
				// 0.8 to 1.2, flipped by its scale. For example, a force of (2, 1) at factor 1 and
				// scale (-1, 1) gives (-2, 1). Other targets keep 80% of the current velocity.
				if (_collidingDamageable.surface == DamageSurface.Structure)
				{
					StartCoroutine(PauseMotion(AttackHoldFrameDuration, 
						Vector2.Scale(wallBounceForce * Random.Range(0.8f, 1.2f), transform.localScale)
					));
				}
				else if (_collidingDamageable.surface == DamageSurface.Armored)
				{
					StartCoroutine(PauseMotion(AttackHoldFrameDuration, 
						Vector2.Scale(knightBounceForce * Random.Range(0.8f, 1.2f), transform.localScale)
					));
				}
				else
				{
					var velocity = _rigidbody.velocity;
					StartCoroutine(PauseMotion(AttackHoldFrameDuration, velocity * 0.8f));
				}
				break;
			}

			yield return null;
			_chargeTime += Time.deltaTime;
		}

		_mover.SetSpeed(0f);
		_animator.SetTrigger(APRecover);

		yield return new WaitForSeconds(attackCooldown);
		_isCharging = false;
	}


	/// <summary>
	/// Freezes the body as kinematic for the given duration, then makes it dynamic again. The new
	/// velocity is applied only if the troll is still alive.
	/// </summary>
	IEnumerator PauseMotion(float duration, Vector2 velocityAfter)
	{
		_rigidbody.velocity = Vector2.zero;
		_rigidbody.isKinematic = true;
		yield return new WaitForSeconds(duration);
		_rigidbody.isKinematic = false;

		if (!_damageable.isDead)
		{
			_rigidbody.velocity = velocityAfter;
		}
	}


	/// <summary>
	/// The priority target is the closest threat that troll damage can hurt, else the closest wall,
	/// whose parent becomes the target. This check is blocked while charging or retreating.
	/// </summary>
	bool ShouldChargePriorityTarget()
	{
		if (_isCharging)
		{
			return false;
		}

		if (_fsm.current == State.Retreat)
		{
			return false;
		}

		var closestThreat = _threatScanner.GetClosest();
		if (closestThreat != null)
		{
			var damageable = closestThreat.GetComponent<Damageable>();
			if (damageable != null && damageable.IsDamagedBy(DamageSource.Troll))
			{
				_attackTarget = closestThreat;
				return true;
			}
		}

		var closestWall = _wallScanner.GetClosest();
		if (closestWall != null)
		{
			_attackTarget = closestWall.transform.parent.gameObject;
			return true;
		}

		return false;
	}


	/// <summary>
	/// Citizens are charged only from Chase, and only if troll damage can hurt them.
	/// </summary>
	bool ShouldChargeOtherTarget()
	{
		if (_isCharging)
		{
			return false;
		}

		if (_fsm.current != State.Chase)
		{
			return false;
		}

		var closestCitizen = _citizenScanner.GetClosest();
		if (closestCitizen != null)
		{
			var damageable = closestCitizen.GetComponent<Damageable>();
			if (damageable != null && damageable.IsDamagedBy(DamageSource.Troll))
			{
				_attackTarget = closestCitizen;
				return true;
			}
		}

		return false;
	}


	/// <summary>
	/// Carrying loot always sends the troll home unless it is charging; otherwise it follows the
	/// enemy's shouldRetreat flag, which the start of day may set.
	/// </summary>
	bool ShouldRetreat()
	{
		if (_isCharging)
		{
			return false;
		}

		if (_loot != null)
		{
			return true;
		}

		return _enemy.shouldRetreat;
	}



	/// <summary>
	/// Raises the hit points and requests a mask. With toughTrollHealth 4, the mask stays until
	/// damage brings the points down to 1.
	/// </summary>
	public void MakeToughTroll()
	{
		_damageable.hitPoints = toughTrollHealth;
		_needsMaskUpdate = true;
	}


	/// <summary>
	/// At one hit point, any mask goes back to the pool. Above one, a mask is spawned under the
	/// head if missing and given a sprite. At zero or below, nothing changes.
	/// </summary>
	void MaskUpdate()
	{
		_needsMaskUpdate = false;
		var health = _damageable.hitPoints;

		if (health == 1)
		{
			if (mask != null)
			{
				Pool.Despawn(mask.gameObject);
				mask = null;
			}
		}
		else if (health > 1)
		{
			if (mask == null)
			{
				mask = Pool.Spawn(maskPrefab);
				var maskBody = mask.GetComponent<Rigidbody2D>();
				maskBody.isKinematic = true;
				mask.transform.SetParent(head);
				mask.transform.localPosition = Vector3.zero;
				mask.transform.localScale = new Vector3(1f, 1f, 1f);
			}
			// On the two days this check matches, the pumpkin mask is used; otherwise a regular or
			// a big mask is picked at random, with even odds between the two lists.
			var now = System.DateTime.Now;
			if (now.Month == 10 && (now.Day == 30 || now.Day == 31))
			{
				mask.sprite = pumpkinMask;
			}
			else if (Random.value < 0.5f)
			{
				mask.sprite = maskSprites[Random.Range(0, maskSprites.Length)];
			}
			else
			{
 				mask.sprite = bigMaskSprites[Random.Range(0, bigMaskSprites.Length)];
			}
		}
	}


	/// <summary>
	/// Only takes loot when empty-handed. Setting fake and pickedUp keeps the item out of
	/// OnTriggerStay2D pickups, and it is parented to the troll at a fixed offset, mirrored on x.
	/// </summary>
	void PickupLoot(Droppable droppable)
	{
		if (_loot == null)
		{
			_loot = droppable;
			_loot.fake = true;
			_loot.pickedUp = true;
			_animator.SetBool(APHolding, true);
			_loot.transform.localRotation = Quaternion.identity;
			_loot.transform.parent = transform;
			_loot.transform.localPosition = new Vector3(0.1875f, 0.25f, 0.2f);
			_loot.transform.localScale = new Vector3(-1, 1, 1);

			// Pickup sounds play only while the game state is Playing.
			if (Managers.game.state == Game.State.Playing)
			{
				if (_loot.CompareTag("Coin"))
				{
					coinPickupSound.Play(transform.position);
				}
				else
				{
					toolPickupSound.Play(transform.position);
				}
			}

			// Pickup crown
			var crown = _loot.GetComponent<Crown>();
			if (crown != null)
			{
				StartCoroutine(PickupCrown(crown));
			}
		}
	}


	IEnumerator PickupCrown(Crown crown)
	{
		// Stops the crown's own coroutines, restores normal time scale and makes the troll
		// invulnerable before ending the game, then carries the crown to the head.
		crown.StopAllCoroutines();
		Time.timeScale = 1f;
		_damageable.invulnerable = true;
		Managers.game.EndGame(Game.Result.Lost);
		yield return StartCoroutine(crown.MoveToHead(
			head.gameObject, 
			new Vector3(0f, 0.7f, -0.5f / 128f)
		));
	}


	/// <summary>
	/// Clears both claimers so anybody can take the item again, tosses it up with a random sideways
	/// push of -0.5 to 0.5, and ends the holding animation.
	/// </summary>
	void DropLoot()
	{
		if (_loot != null)
		{
			_loot.friendlyClaimer = null;
			_loot.enemyClaimer = null;

			_loot.Drop(gameObject, 
				new Vector2(Random.Range(-0.5f, 0.5f), 1f), 
				_loot.transform.localPosition,
				Droppable.PickUpPolicy.Anybody
			);

			_animator.SetBool(APHolding, false);
			_loot = null;
		}
	}


	void HandleOnDeath(GameObject killer)
	{
		_rigidbody.velocity = Vector2.zero;
		_animator.SetBool(APHolding, false);
		DropLoot();
		Managers.stats.Increment(Stat.KilledEnemies, 1f);
	}


	/// <summary>
	/// When the hit points read 1 or less, the mask is detached into the parent, thrown with a
	/// random impulse and spin, and despawned after 3 s, matching MaskUpdate's rule.
	/// </summary>
	void HandleOnReceiveDamage(int damageMultiplier, GameObject damager, DamageSource source)
	{
		if (_damageable.hitPoints <= 1 && mask != null)
		{
			var maskBody = mask.GetComponent<Rigidbody2D>();
			mask.transform.parent = transform.parent;
			maskBody.isKinematic = false;
			maskBody.AddForce(new Vector2(Random.Range(-2f, 2f), 1f), ForceMode2D.Impulse);
			maskBody.AddTorque(Random.Range(-0.2f, 0.2f), ForceMode2D.Impulse);
			Pool.Despawn(mask.gameObject, 3f);
			mask = null;
		}
	}


	/// <summary>
	/// Only records the target; the Charge loop deals the damage.
	/// </summary>
	void TryDamage(Damageable damageable)
	{
		if (damageable != null && damageable.IsDamagedBy(DamageSource.Troll))
		{
			_collidingDamageable = damageable;
		}
	}


	void OnTriggerEnter2D(Collider2D other)
	{
		if (_isCharging)
		{
			TryDamage(other.GetComponentInParent<Damageable>());
		}
	}


	/// <summary>
	/// When not charging, a living troll with empty hands picks up any free, non-fake Droppable it
	/// touches.
	/// </summary>
	void OnTriggerStay2D(Collider2D other)
	{
		if (_isCharging)
		{
			TryDamage(other.GetComponentInParent<Damageable>());
		}
		else if (_loot == null && !_damageable.isDead)
		{
			var droppable = other.GetComponent<Droppable>();
			if (droppable != null && !droppable.pickedUp && !droppable.fake)
			{
				PickupLoot(droppable);
			}
		}
	}


	void OnCollisionStay2D(Collision2D collision)
	{
		if (_isCharging)
		{
			TryDamage(collision.gameObject.GetComponentInParent<Damageable>());

			// Ground counts only after 0.1 s of charging, so contact at the launch does not end
			// the charge; landing then cuts velocity to 30%.
			if (!_touchedGround && _chargeTime > 0.1f)
			{
				_touchedGround = collision.gameObject.CompareTag("Ground");

				if (_touchedGround)
				{
					_rigidbody.velocity = _rigidbody.velocity * 0.3f;
				}
			}
		}
	}


	/// <summary>
	/// Saves the loot link only when the loot's Persistent says it should persist.
	/// </summary>
	object IPersistent.RetrieveData() 
	{
		var data = new TrollData();

		if (_loot != null 
			&& _loot.GetComponent<Persistent>() != null 
			&& _loot.GetComponent<Persistent>().ShouldPersist())
		{
			data.loot = new PersistentObjectLink(_loot);
		}

		data.state = _fsm.current;
		
		return data;
	}


	/// <summary>
	/// Of the saved states, only Retreat is restored. Loot goes back through PickupLoot, so a saved
	/// crown takes the same path as a fresh pickup.
	/// </summary>
	void IPersistent.ApplyData(object data) 
	{
		var trollData = data as TrollData;

		if (trollData.state == State.Retreat)
		{
			_fsm.GoToState(trollData.state);
		}

		if (trollData.loot.IsNotNull())
		{
			PickupLoot(trollData.loot.GetComponent<Droppable>());
		}
	}
}
