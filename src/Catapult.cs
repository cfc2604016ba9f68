/*
 * Drives a siege catapult that workers push toward the kingdom border and crank to wind, and that
 * then fires boulders at enemies. The State field moves through Moving, Reloading, Ready and
 * Firing. Update advances Moving and Reloading and watches for targets while Ready. Each worker
 * finish in OnWorkFinish winds the arm, and the public FromAnimation methods carry Firing through
 * the launch and on to the next state. SetState is the only place that assigns _state and applies
 * each state's side effects. Side and state are persisted, but ApplyData only stores them and
 * Start applies them, so ApplyData must run before Start to have any effect.
 */
using UnityEngine;
using System;

public class Catapult : Workable, IPersistent {

	private const float ArmMaxAngle = 68;
	private const float BorderDistance = 2.5f;
	/// <summary>
	/// Point in the arm's local space where the rope attaches. Update converts it to world space
	/// every frame to aim and stretch the rope.
	/// </summary>
	static private readonly Vector3 ArmAttach = new Vector3(-0.125f, 0.59375f);

	public enum State {
		Disabled,
		Moving,
		Ready,
		Firing,
		Reloading
	}

	public Side side;
	public FloatRange projectileForce = new FloatRange(7.0f, 8.0f);
	public FloatRange scanRange = new FloatRange(7.0f, 8.0f);
	public bool fireNow;

	[Header("Config")]
	public float crankRate;

	[Header("Links")]
	public Rigidbody2D frontWheel;
	public Rigidbody2D rearWheel;
	public Transform arm;
	public Transform rope;
	public Transform flippable;
	public Transform spoon;
	public GameObject boulderPrefab;

	[Header("Prefabs & Sounds")]
	public AudioEmitter windingUpSound;
	public AudioEmitter fireSound;
	public GameObject wreckPrefab;

	private Animator _animator;
	private Rigidbody2D _rigidbody;
	private Damageable _damageable;
	private Scanner _enemyScanner;
	private GameObject _projectile;
	private State _state;
	private AudioEmitter _windingUpEmitter;
	private CatapultData _data;
	private int _direction;

	public override int GetMaxWorkers()
	{
		return 2;
	}

	public override Worker.WorkAnimation GetWorkAnimation()
	{
		if (_state == State.Moving)return Worker.WorkAnimation.Push;
		if (_state == State.Reloading)return Worker.WorkAnimation.Hammer;
		return Worker.WorkAnimation.None;
	}

	/// <summary>
	/// A worker stays at least 2 s while pushing and 5 s while Ready. Other states set no minimum.
	/// </summary>
	public override float GetMinWorkTime()
	{
		if (_state == State.Moving)return 2.0f;
		if (_state == State.Ready)return 5.0f;
		return 0.0f;
	}

	public override int GetWorkPriority()
	{
		// Moving and Reloading get priority 0, and every other state is ranked far lower at -200.
		if (_state == State.Moving || _state == State.Reloading) return 0;
		return -200;
	}

	private int direction
	{
		get{ return _direction; }
		// Setting direction mirrors the whole visual rig through flippable's x-scale, so it must
		// be 1 or -1 for the sprites to keep their size. The center of mass moves to the front
		// wheel for 1 and to the rear wheel otherwise.
		set {
			_direction = value;
			flippable.localScale = new Vector3(_direction, 1f, 1f);
			//center the rigidbody under the weight so the catapult rocks a little
			if(direction == 1) _rigidbody.centerOfMass = frontWheel.transform.localPosition;
			else _rigidbody.centerOfMass = rearWheel.transform.localPosition;
		}
	}
	
	void Awake()
	{
		_animator = Require.Component<Animator>(this);
		_damageable = Require.Component<Damageable>(this);
		_rigidbody = Require.Component<Rigidbody2D>(this);

		//center the rigidbody under the weight so the catapult rocks a little
		_rigidbody.centerOfMass = frontWheel.transform.localPosition;
		//find in front and just a little behind
		_enemyScanner = new Scanner(flippable, LayerMask.GetMask("Enemies"), scanRange.max, 2f,8f);
		_enemyScanner.rangeBehind = -scanRange.min;

		_damageable.OnDeath += HandleOnDeath;
	}

	void Start () 
	{
		transform.localScale = new Vector3(1f,1f,1f);

		//grab data and replace own state with persisted state
		if (_data != null){
			side = _data.side;
			direction = (int)side;
			GameObject workshop = null;
			if(side == Side.Left){
				workshop = GameObject.FindGameObjectWithTag("LeftWorkshop");
			}
			else{
				workshop = GameObject.FindGameObjectWithTag("RightWorkshop");
			}
			workshop.GetComponent<PayableWorkshop>().catapult = this;

			//restore state at init
			SetState(_data.state);
		}
		else{
			SetState(State.Moving);
		}
	}

	public override bool GetFixedWorkPosition(){
		return true;
	}

	public override float GetWorkOffset(Worker worker)
	{
		//x div 2 + multiplied width of sprites
		if (_state == State.Moving){
			// Pushers line up opposite the facing. For example, direction 1 with two current
			// workers gives -(0.125 + 0.75*2) = -1.625.
			return -direction * (0.125f+0.75f*_currentWorkers.Count);
		}
		if (_state == State.Reloading){
			return -direction * 0.875f;
		}

		return worker.workPositionOffset;
	}

	public override bool WorkAvailable()
	{
		return true;
	}

	public override bool OnWorkFinish(Worker worker)
	{
		if (_state == State.Reloading) {
			// Each finished crank rotates the arm by crankRate times ArmMaxAngle degrees. With
			// crankRate 0.25 that is 17 degrees, so four or more finishes reach the threshold that
			// Update checks.
			arm.Rotate(0f,0f, crankRate * ArmMaxAngle);

			// The looping sound starts only if none is playing, so repeated cranks don't stack
			// emitters. SetState stops it on the next state change.
			if (_windingUpEmitter == null || !_windingUpEmitter.isPlaying) {
				_windingUpEmitter = windingUpSound.Play(transform.position, -1);
			}
		}
		
		if (_state == State.Moving || _state == State.Reloading){
			return true;
		}
		return false;
	}

	private void SetState(State newState)
	{
		_state = newState;
		// The looping winding sound lasts only while cranking.
		if (_windingUpEmitter != null) _windingUpEmitter.Stop();
		_windingUpEmitter = null;

		switch (_state) {
		case State.Moving:
			// Moving, Reloading and Ready register the catapult as work with the kingdom, while
			// Firing does not.
			Managers.kingdom.AddWork(this);
			// The arm resets to its rest angle and the animator is switched off, so arm rotation
			// comes only from cranking.
			arm.transform.localEulerAngles = Vector3.zero;
			_animator.enabled = false;
			frontWheel.isKinematic = false;
			rearWheel.isKinematic = false;
			direction = (int)side;
			// A boulder still sitting in the spoon goes back to the pool.
			if(_projectile != null) {
				Pool.Despawn(_projectile);
			}
			break;
		case State.Reloading:
			Managers.kingdom.AddWork(this);
			// Stops any rolling so the catapult stays still while it is cranked.
			_rigidbody.velocity = Vector2.zero;
			_animator.enabled = false;
			break;
		case State.Ready:
			Managers.kingdom.AddWork(this);
			CreateProjectile();
			_animator.Play("Ready");
			break;
		case State.Firing:
			// Update has no Firing branch, so this state only moves on through
			// FiringDoneFromAnimation.
			_animator.enabled = true;
			_animator.SetTrigger("Fire");
			fireSound.Play(transform.position, -1);
			break;
		}
	}

	public void ArmImpactFromAnimation()
	{
		// The impulse torque scales with mass and flips sign with the facing stored in flippable's
		// x-scale.
		_rigidbody.AddTorque(-0.5f * flippable.localScale.x * _rigidbody.mass, ForceMode2D.Impulse);
	}

	public void ReleaseProjectileFromAnimation()
	{
		//launch projectile
		if(_projectile != null) {
			// The boulder is detached to the catapult's parent while keeping its world position,
			// so it no longer follows the spoon.
			_projectile.transform.SetParent(transform.parent, true);
			_projectile.transform.localScale = new Vector3(1f,1f,1f);
			_projectile.transform.position = spoon.position;
			// The launch direction is (direction, 1.5) normalized, which is about (0.555, 0.832)
			// for direction 1. At a force of 7.5 that gives roughly (4.16, 6.24).
			Vector2 force = new Vector2(direction, 1.5f).normalized * projectileForce.Random();
			_projectile.GetComponent<Boulder>().Launch(force, gameObject);
			// Clearing the reference stops SetState(Moving) from despawning the boulder that was
			// just launched.
			_projectile = null;
		}
	}

	public void FiringDoneFromAnimation()
	{
		// After a shot, the catapult cranks again if it is still in position. Otherwise it goes
		// back to being pushed.
		if(IsInPosition()){
			SetState(State.Reloading);
		}
		else{
			SetState(State.Moving);
		}
	}

	private bool IsInPosition()
	{
		// The threshold is border[side] - (int)side * 2.5. For example, a border of 40 with
		// (int)side 1 gives 37.5.
		return Util.OnSideOf(transform.position.x, side, Managers.kingdom.border[side] - (int)side * BorderDistance);
	}

	void Fire()
	{
		SetState(State.Firing);
	}

	void Update()
	{
		if (_state == State.Moving) {
			//drag
			float pullForce;

			if (IsInPosition()){
				SetState(State.Reloading);
				pullForce = 0f;
			}
			else{
					// Velocity is set directly every frame rather than accumulated. Two workers
					// with direction 1 move the catapult at 0.3 units per second, and with no
					// workers it stops.
					pullForce = direction * 0.15f * _currentWorkers.Count;
			}

			_rigidbody.velocity = new Vector2(pullForce, 0f);

		}
		else if (_state == State.Reloading) {
			// eulerAngles.z stays within 0 to 360. The catapult becomes Ready once the angle goes
			// past 68 degrees.
			if (arm.localRotation.eulerAngles.z > ArmMaxAngle) {
				SetState(State.Ready);
			}
		} else if (_state == State.Ready) {

			GameObject enemy = _enemyScanner.GetAny();

			//fire only at enemies that boulders can damage
			if(enemy != null) {
				Damageable enemyDamageable = enemy.GetComponent<Damageable>();

				// Enemies that friendly boulders can't damage are ignored. fireNow can also be set
				// from outside to force a shot.
				if(enemyDamageable.IsDamagedBy(DamageSource.BoulderFriendly)) {
					fireNow = true;
				}
			}

			if(fireNow) {
				fireNow = false;
				Fire();
			}

			// Leaving position while Ready returns the catapult to Moving, which also despawns the
			// loaded boulder.
			if (!IsInPosition()) {
				SetState(State.Moving);
			}
		}

		// This runs every frame in every state. The rope's angle is measured relative to the
		// catapult's tilt and becomes 180 minus that angle when flippable is mirrored. Its x-scale
		// is the distance times 8.
		Vector3 armWorld = arm.TransformPoint(ArmAttach);
		Vector3 delta = armWorld - rope.position;
		float angle = (Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg) - transform.eulerAngles.z;
		if (flippable.localScale.x == -1) angle = 180 - angle;
		
		rope.eulerAngles = new Vector3(0f,0f,angle);
		rope.localScale = new Vector3(delta.magnitude * 32/4, 1f, 1f);
	}

	private void CreateProjectile()
	{
		_projectile = Pool.SpawnGO(boulderPrefab);
		_projectile.GetComponent<SpriteFX>().FadeIn(0.5f);
		// Parented to the spoon at zero offset, so the boulder follows the arm until release.
		_projectile.transform.parent = spoon;
		_projectile.transform.localPosition = Vector3.zero;
		_projectile.transform.localRotation = Quaternion.identity;
		_projectile.GetComponent<Boulder>().SetFake();
	}

	#region persistence

	object IPersistent.RetrieveData()
	{
		return new CatapultData { side = side, state = _state };
	}
	
	void IPersistent.ApplyData(object data)
	{
		// Only stored here; Start applies it.
		_data = (CatapultData)data;
	}

	#endregion

	#region event handling

	private void HandleOnDeath(GameObject damager)
	{
		// The wreck copies the pose and uses direction as its x-scale, so it faces the same way.
		GameObject wreck = Instantiate(wreckPrefab, transform.position, transform.rotation);
		wreck.transform.localScale = new Vector3(direction, 1f, 1f);
		Destroy(gameObject);
	}

	#endregion

	void OnDestroy()
	{
		// Removes the catapult from the kingdom's work and stops any winding sound that is still
		// playing.
		_damageable.OnDeath -= HandleOnDeath;
		Managers.kingdom.RemoveWork(this);
		if (_windingUpEmitter != null) _windingUpEmitter.Stop();
	}
}
