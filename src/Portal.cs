/*
 * Runs an enemy portal that keeps a queue of enemy blueprints and, while Open, releases them one
 * at a time from Update. A coroutine watches for nearby player-side units and sends defense waves.
 * When the portal dies it crumbles. A Regular portal leaves a rift and destroys itself. A Cliff
 * portal enters Rebuilding, where Update lifts its debris chunks back one at a time through
 * RebuildSequence until the rebuild time has run out, then reopens. State, the spawn queue and the
 * remaining rebuild time are saved through IPersistent, and ApplyData restores them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class Portal : MonoBehaviour, IPersistent
{
	public enum State
	{
		Open,
		Closed,
		Crumbled,
		Rebuilding,
	}

	public enum Type
	{
		Regular,
		Cliff,
	}

	/// <summary>
	/// Target span for releasing one batch. SpawnEnemies turns it into a per-enemy interval capped
	/// at 1 s: 30 enemies give 0.5 s, 5 enemies give 1 s.
	/// </summary>
	public const float SpawnDuration = 15f;

	public static bool DebugDisableSpawns = false;

	public AudioEmitter provokedSound;
	public AudioEmitter loopSound;
	public GameObject teleporterRiftPrefab;

	public Type type;

	[Header("Defense")]
	public float defenseSpawnCooldown;
	public FloatRange defenseSpawnDelay = new FloatRange(2f, 16f);
	public Wave defenseWave;
	public float defenseTriggerRange;

	[Header("Rebuild")]
	public float rebuildDays;
	public float chunkRebuildTime;
	public AudioEmitter chunkLiftSound;
	public AudioEmitter chunkPlaceSound;
	public AudioEmitter chunkMoveSound;
	public AudioEmitter rebuildCompleteSound;
	public AudioEmitter spinnerSound;

	[Header("Links")]
	public DebrisGroup[] debris;
	public GameObject spinner;

	Damageable _damageable;
	Animator _animator;
	Scanner _threatScanner;

	/// <summary>
	/// Update takes entries at random indices, so spawn order does not follow queue order.
	/// </summary>
	List<EnemyBlueprint> _spawnQueue;
	float _spawnNextAt, _spawnInterval;
	/// <summary>
	/// When the queue empties while Open, Update clears this and calls Close once.
	/// </summary>
	bool _closeAfterSpawn;
	AudioEmitter _loopEmitter;

	Debris[] _allChunks;
	List<Debris> _chunksToRebuild;
	float _nextChunkRebuildDelay, _rebuildTimeRemaining;
	/// <summary>
	/// True while a RebuildSequence coroutine runs. This keeps a second chunk from starting and
	/// holds back rebuild completion.
	/// </summary>
	bool _rebuildingChunk = false;

	static readonly int APOpen = Animator.StringToHash("Open");
	static readonly int APClose = Animator.StringToHash("Close");
	static readonly int APDestroy = Animator.StringToHash("Destroy");


	public State state { get; private set; }
	public bool canSpawnWave { get { return state == State.Open || state == State.Closed; } }


	void Awake()
	{
		_damageable = Require.Component<Damageable>(this);
		_animator = Require.Component<Animator>(this);

		_spawnQueue = new List<EnemyBlueprint>();

		// Watches the Player and Citizens layers within defenseTriggerRange, and the next line
		// narrows this to three tags.
		_threatScanner = new Scanner(transform, LayerMask.GetMask("Player", "Citizens"), defenseTriggerRange, 2f, 2f);
		_threatScanner.SetTags("Player", "Knight", "Archer");

		if (spinner != null)
			spinner.SetActive(false);

		// Open() only acts from Closed, so the portal must start here.
		state = State.Closed;

		// only cliff portals rebuild
		if (type == Type.Cliff) {
			// The true argument includes inactive children, so every chunk is collected.
			_allChunks = GetComponentsInChildren<Debris>(true);
			_chunksToRebuild = new List<Debris>();
		}
	}

	void OnEnable()
	{
		_damageable.OnReceiveDamage += HandleOnReceiveHit;
		_damageable.OnDeath += HandleOnDeath;
	}

	void OnDisable()
	{
		Managers.kingdom.RemovePortal(this);

		_damageable.OnDeath -= HandleOnDeath;
		_damageable.OnReceiveDamage -= HandleOnReceiveHit;

		if (_loopEmitter != null) {
			_loopEmitter.FadeOut(5f);
			_loopEmitter = null;
		}
	}

	void OnDestroy()
	{
		// Start moved the debris under the portal's parent, so it would not be destroyed with the
		// portal otherwise.
		foreach (var d in debris)
		{
			if (d != null)
				Destroy(d.gameObject);
		}
	}

	void Start()
	{
		Managers.kingdom.AddPortal(this);

		StartCoroutine(SpawnCheck());

		foreach (var d in debris)
			d.SwitchParent(transform.parent, transform.localScale);
	}


	void Update()
	{
		if (state == State.Open)
		{
			if (_spawnQueue.Count > 0)
			{
				if (Time.time >= _spawnNextAt)
				{
					// Random pick; SpawnEnemies delays the first pick by 0.5 s after opening.
					var index = UnityEngine.Random.Range(0, _spawnQueue.Count);
					var blueprint = _spawnQueue[index];
					_spawnQueue.RemoveAt(index);

					SpawnEnemy(blueprint);

					_spawnNextAt = Time.time + _spawnInterval;
				}
			}
			else if (_closeAfterSpawn)
			{
				_closeAfterSpawn = false;
				Close();
			}
		}
		else if (state == State.Rebuilding)
		{
			_rebuildTimeRemaining -= Time.deltaTime;

			_nextChunkRebuildDelay -= Time.deltaTime;
			// Spaces chunk lifts evenly over the time left. With 100 s remaining and 4 chunks left
			// after this pick, the next lift waits 25 s.
			if (_nextChunkRebuildDelay <= 0 && !_rebuildingChunk && _chunksToRebuild.Count > 0)
			{
				var index = UnityEngine.Random.Range(0, _chunksToRebuild.Count);
				var chunk = _chunksToRebuild[index];
				_chunksToRebuild.RemoveAt(index);

				Rebuild(chunk, chunkRebuildTime);

				if (_chunksToRebuild.Count > 0)
					_nextChunkRebuildDelay = _rebuildTimeRemaining / _chunksToRebuild.Count;
			}

			// Completes only once the time has expired, no chunk is moving and none are left.
			if (_rebuildTimeRemaining < 0 && !_rebuildingChunk && _chunksToRebuild.Count == 0)
			{
				_damageable.Reset();
				// Set to Closed first because Open() only acts from Closed. SpawnCheck is
				// restarted below because the previous run ended when hit points reached zero.
				state = State.Closed;

				rebuildCompleteSound.Play(transform.position);
				Open();

				StartCoroutine(SpawnCheck());
			}
		}
	}


	/// <summary>
	/// Polls once per second. When a threat nears an open portal, it waits a random delay, then
	/// sends a wave every defenseSpawnCooldown while any threat remains and it has hit points.
	/// </summary>
	IEnumerator SpawnCheck()
	{
		while (_damageable.hitPoints > 0) // no defense spawns after it has crumbled away
		{
			if (state == State.Open && _threatScanner.IsAny())
			{
				provokedSound.Play(transform.position);
				yield return new WaitForSeconds(defenseSpawnDelay.Random());

				// This inner loop does not check state, so waves continue as long as a threat
				// stays and hit points remain.
				while (_damageable.hitPoints > 0 && _threatScanner.IsAny())
				{
					SpawnDefenseWave();
					yield return new WaitForSeconds(defenseSpawnCooldown);
				}
			}
			else
			{
				yield return new WaitForSeconds(1f);
			}
		}
	}


	public void Open()
	{
		if (state == State.Closed)
		{
			// The emitter is kept so that Close, Crumble or OnDisable can fade it out.
			_loopEmitter = loopSound.Play(transform.position);
			_animator.SetTrigger(APOpen);
			state = State.Open;
		}
	}


	void Close()
	{
		if (state == State.Open && type == Type.Regular) // currently only normal portals can close
		{
			_loopEmitter.FadeOut(4f);
			_loopEmitter = null;
			_animator.SetTrigger(APClose);
			state = State.Closed;
		}
	}


	void Crumble()
	{
		// Shakes at a point 4 local units left of the portal, the same spot RebuildSequence uses
		// for its sounds.
		Camera.main.GetComponent<MainCamera>().Shake(transform.TransformPoint(new Vector3(-4f, 0f, 0f)));

		// nothing will come out of our destroyed portal
		_spawnQueue.Clear();

		// ignore colliding projectiles
		_damageable.invulnerable = true;

		// destroy visual
		_animator.SetTrigger(APDestroy);

		// destroy sound
		if (_loopEmitter != null)
		{
			_loopEmitter.FadeOut(4f);
			_loopEmitter = null;
		}

		// crumble all debris
		foreach (var d in debris)
		{
			d.CrumblePercentage(1f);
		}

		if (type == Type.Regular) {
			state = State.Crumbled;

			// The rift takes the portal's parent, position and scale.
			var rift = Instantiate<GameObject>(teleporterRiftPrefab);
			rift.transform.SetParent(transform.parent);
			rift.transform.position = transform.position;
			rift.transform.localScale = transform.localScale;

			Managers.kingdom.RemovePortal(this); 
			Destroy(this.gameObject, 10f); // this is the time it needs until the debrisparticles are done
		}
		else
		{
			GetComponent<Persistent>().DoPersistInstance();

			state = State.Rebuilding;
			// Total rebuild time in seconds: 2 days at 10 s per in-game hour give 2 × 24 × 10 =
			// 480 s.
			_rebuildTimeRemaining = rebuildDays * 24f * Managers.director.secondsPerInGameHour;
			// The first chunk lifts 10 s after crumbling.
			_nextChunkRebuildDelay = 10f;

			// collect parts that need to be rebuilt
			_chunksToRebuild.Clear();
			_chunksToRebuild.AddRange(_allChunks);
		}
	}


	/// <summary>
	/// Restores a saved Rebuilding portal. It crumbles everything, then snaps back the share of
	/// chunks matching elapsed time. With 480 s total and 120 s left, progress is 0.75, so 15 of 20
	/// chunks are placed at once and 5 remain, spaced 24 s apart.
	/// </summary>
	void SetCrumbleState()
	{
		// don't allow rebuilding state being undone
		GetComponent<Persistent>().DoPersistInstance();

		// destroy visual
		foreach (var d in debris)
			d.CrumblePercentage(1f);

		// collect parts that need to be rebuilt
		_chunksToRebuild.Clear();
		_chunksToRebuild.AddRange(_allChunks);

		_animator.SetTrigger(APDestroy);

		var rebuildSeconds = rebuildDays * 24f * Managers.director.secondsPerInGameHour;
		// Clamp01 keeps progress between 0 and 1 even if the saved time is negative or exceeds the
		// total.
		var progress = Mathf.Clamp01(1f - _rebuildTimeRemaining / rebuildSeconds);
		var numFinished = Mathf.FloorToInt(_chunksToRebuild.Count * progress);

		for (int i = 0; i < numFinished; i++)
		{
			_chunksToRebuild[i].ResetPosition();
			_chunksToRebuild[i].GetComponent<Collider2D>().enabled = false;
		}
		_chunksToRebuild.RemoveRange(0, numFinished);
		_nextChunkRebuildDelay = _rebuildTimeRemaining / _chunksToRebuild.Count;
	}


	/// <summary>
	/// Rebuild the specified chunk, taking "duration" seconds.
	/// </summary>
	void Rebuild(Debris chunk, float duration)
	{
		// Set before starting the coroutine so Update cannot start another chunk this frame.
		_rebuildingChunk = true;

		StartCoroutine(RebuildSequence(chunk, duration));
	}


	IEnumerator RebuildSequence(Debris chunk, float duration)
	{
		// for attaching chunk to the spin machine
		var rigidbody = chunk.GetComponent<Rigidbody2D>();
		var joint = chunk.GetComponent<TargetJoint2D>();
		// The anchor sits 0.2 above the chunk's centre of mass, scaled by the chunk's local scale.
		var scaledLocalCenter = Vector2.Scale(rigidbody.centerOfMass, rigidbody.transform.localScale);

		var soundPos = transform.TransformPoint(new Vector3(-4f, 0f, 0f));

		// start spinning
		spinner.SetActive(true);
		var spinnerEmitter = spinnerSound.Play(soundPos);

		chunkLiftSound.Play(soundPos);

		// attach it
		joint.anchor = scaledLocalCenter + new Vector2(0.0f, +0.2f);
		var startPos = rigidbody.worldCenterOfMass;
		// The target x follows the portal's x scale, so a mirrored portal lifts chunks to the
		// other side. The height is fixed at 3.
		var finalTarget = new Vector2(transform.position.x - transform.localScale.x * 5f, 3f);

		joint.enabled = true;

		// animate chunk to final position
		var elapsed = 0f;
		while (elapsed < duration)
		{
			// t runs from 0.5 to 1, so the target jumps halfway at once and then moves linearly.
			// With a 4 s duration, t is 0.75 at 2 s.
			var t = 0.5f + 0.5f * (elapsed / duration);
			joint.target = Vector2.Lerp(startPos, finalTarget, t);

			elapsed += Time.deltaTime;
			spinner.transform.position = (Vector3)rigidbody.worldCenterOfMass - new Vector3(0f, 0f, 0.001f);

			yield return null;
		}

		// stop attachment, turn off physics, so that we can position it
		joint.enabled = false;
		// Made kinematic so the tween below moves the chunk without physics interfering.
		rigidbody.isKinematic = true;

		// detach spinner
		spinner.SetActive(false);

		spinnerEmitter.FadeOut(0.8f);
		spinner.transform.SetParent(transform);

		// start big move
		chunkMoveSound.Play(soundPos);
		chunk.transform.localRotation = Quaternion.identity;
		// The 0.5 s tween finishes within the 0.4 s and 0.2 s waits that follow, before
		// ResetPosition runs.
		chunk.transform.DOLocalMove(chunk.originalPosition, 0.5f).SetEase(Ease.InBack);

		yield return new WaitForSeconds(0.4f);

		// settle into place
		chunkPlaceSound.Play(soundPos);
		Camera.main.GetComponent<MainCamera>().Shake(soundPos);

		yield return new WaitForSeconds(0.2f);
		chunk.ResetPosition();

		// Cleared last so Update can pick the next chunk or finish the rebuild.
		_rebuildingChunk = false;
	}


	void SpawnDefenseWave()
	{
		var enemies = Managers.enemies.GetEnemies(defenseWave, Managers.director.currentDay, false);
		if (enemies.Count > 0)
		{
			// Passing false means defense waves never close the portal after spawning.
			SpawnEnemies(enemies, false);
		}
	}


	/// <summary>
	/// Queues the given enemies for spawning, spread out over time, so that the portal
	/// does not release them all at once.
	/// </summary>
	public void SpawnEnemies(ICollection<EnemyBlueprint> enemies, bool closeAfter = true)
	{
		if (enemies.Count > 0)
		{
			// Opening delays the first spawn by 0.5 s. An already open portal keeps its schedule.
			// While Crumbled or Rebuilding, Open() does nothing and the entries wait in the queue.
			if (state != State.Open)
			{
				Open();
				_spawnNextAt = Time.time + 0.5f;
			}
			// Each call overwrites the interval and the close flag for the whole queue.
			_spawnInterval = Mathf.Min(1f, SpawnDuration / enemies.Count);
			_spawnQueue.AddRange(enemies);

			_closeAfterSpawn = closeAfter;
		}
	}


	void SpawnEnemy(EnemyBlueprint blueprint)
	{
		// The blueprint has already left the queue, so it is dropped.
		if (DebugDisableSpawns) return;

		var position = new Vector3(transform.position.x, 0.875f, 0f);
		var go = blueprint.Instantiate(position);
		go.transform.parent = transform.parent;
	}


	void HandleOnDeath(GameObject killer)
	{
		Crumble();
		Managers.enemies.PortalDestroyed();
	}


	void HandleOnReceiveHit(int damageMultiplier, GameObject hitter, DamageSource source)
	{
		// Any hit on a living portal opens it. Crumble share is the hit-point fraction lost: 30 of
		// 40 hit points give 0.25.
		if (_damageable.hitPoints > 0)
		{
			Open();

			// The more damage, the more has crumbled.
			foreach (var d in debris)
			{
				d.CrumblePercentage((1f - (float)_damageable.hitPoints / _damageable.initialHitPoints));
			}
		}
	}


	object IPersistent.RetrieveData()
	{
		return new PortalData {
			spawnQueue = _spawnQueue.ToArray(),
			rebuildTimeRemaining = _rebuildTimeRemaining,
			state = state,
		};
	}


	void IPersistent.ApplyData(object data)
	{
		// Re-queueing a non-empty queue opens a Closed portal and closes it once empty. The saved
		// state is applied afterwards.
		var portalData = (PortalData)data;

		// --- restore spawning
		SpawnEnemies(portalData.spawnQueue, true);

		// --- restore state
		if (portalData.state == State.Open) {
			Open();
		}
		else if (portalData.state == State.Closed) {
			Close();
		}
		else if (portalData.state == State.Rebuilding) {
			state = State.Rebuilding;
			_rebuildTimeRemaining = portalData.rebuildTimeRemaining;
			SetCrumbleState();
		}
	}
}
