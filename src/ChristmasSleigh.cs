/*
 * Runs a gift sleigh that falls into the scene, opens its crate on first contact with ground, and
 * then follows a player riding a reindeer, dropping presents near townsfolk. OnCollisionEnter2D
 * starts OpenCrate, and OpenCrate starts the ScanForPlayer loop. That loop starts DropPresents,
 * which counts down _remainingPresents until the sleigh is empty. Update only switches the trail
 * particles on while the sleigh is following and moving. IPersistent saves the remaining count,
 * and restoring it skips the crate and resumes scanning straight away.
 */
using System.Collections;
using UnityEngine;

public class ChristmasSleigh : MonoBehaviour, IPersistent
{
	public float presentsInterval = 8, speed = 5;
	public int totalPresents = 320, presentsPerDrop = 4;
	public Sprite emptySprite;
	public AudioEmitter crateOpensSound;
	public Sprite bowLooseSprite;
	/// <summary>
	/// Time between checks in ScanForPlayer. After a drop it is also subtracted from
	/// presentsInterval, so drops are spaced presentsInterval apart: with 8 and 4, the loop waits 4
	/// extra seconds and then 4 at the top of the loop, for 8 in total.
	/// </summary>
	private float ScanInterval = 4;

	private Player _player;
	private Mover _mover;
	private Transform _crate;
	private SpriteFX _bow;
	private Rigidbody2D[] _crateBodies;
	private ParticlePlayground.PlaygroundParticlesC _particles;
	private Scanner _citizenScanner;

	private bool _crateOpened, _following;
	private float _prevX;
	/// <summary>
	/// Starts at totalPresents. It is only decreased in DropPresents, and it is the value saved and
	/// restored through IPersistent.
	/// </summary>
	private int _remainingPresents;

	private void Awake ()
	{
		_mover = Require.Component<Mover>(this);
		_crate = Require.ChildWithName("Crate", this);
		_bow = Require.Component<SpriteFX>(_crate);
		_particles = Require.ComponentInChildren<ParticlePlayground.PlaygroundParticlesC>(this);
		_crateBodies = Require.ComponentsInChildren<Rigidbody2D>(_crate, false);
		// The int overload of Random.Range excludes its maximum, so the tilt is a whole number of
		// degrees from -20 to 19.
		transform.Rotate(0, 0, Random.Range(-20, 20));
		// Used in ScanForPlayer to require a beggar or citizen nearby before presents are dropped.
		_citizenScanner = new Scanner(transform, LayerMask.GetMask("Beggars", "Citizens"), 3, 1, 1);
		_particles.emit = false;
		_remainingPresents = totalPresents;
	}

	private void Update ()
	{
		if (_following)
		{
			float x = transform.position.x;
			// The sleigh counts as moving when x has changed by more than Time.deltaTime since
			// _prevX, which is about one unit per second. _prevX only updates while emitting, so
			// slow drift builds up until it passes the threshold; at deltaTime 0.016, a shift of
			// 0.02 turns emission on.
			if (Mathf.Abs(x - _prevX) > Time.deltaTime)
			{
				_particles.emit = true;
				_prevX = x;
			}
			else
				_particles.emit = false;
		}
	}

	private void OnCollisionEnter2D (Collision2D col)
	{
		// OpenCrate sets _crateOpened before its first yield, so later ground contacts cannot
		// start a second opening.
		if (!_crateOpened && col.gameObject.CompareTag("Ground"))
			StartCoroutine(OpenCrate());
	}

	private IEnumerator OpenCrate ()
	{
		_crateOpened = true;
		_bow.GetComponent<SpriteRenderer>().sprite = bowLooseSprite;
		yield return new WaitForSeconds(0.5f);
		// Detaching the crate leaves its pieces behind in the world instead of carrying them along
		// with the sleigh.
		_crate.SetParent(transform.parent);
		_bow.FadeOut(0.4f, SpriteFX.EndAction.None);
		foreach (Rigidbody2D body in _crateBodies)
		{
			// Pieces switch to physics, get a small upward and sideways kick, and are destroyed
			// after 1 to 2 seconds. The crate object itself goes after 3 seconds.
			body.isKinematic = false;
			body.AddForce(new Vector2(Random.Range(-0.3f, 0.3f), 0.3f), ForceMode2D.Impulse);
			Destroy(body.gameObject, Random.Range(1f, 2f));
		}
		crateOpensSound.Play(transform.position, -1);
		yield return new WaitForSeconds(0.08f);
		crateOpensSound.Play(transform.position, -1);
		yield return new WaitForSeconds(0.08f);
		crateOpensSound.Play(transform.position, -1);
		Destroy(_crate.gameObject, 3);
		// Scanning begins only once the crate is open, or from ApplyData.
		StartCoroutine(ScanForPlayer());
	}

	private IEnumerator ScanForPlayer ()
	{
		// The player is looked up once and used on every pass of the loop below.
		_player = FindObjectOfType<Player>();
		while (_remainingPresents > 0)
		{
			yield return new WaitForSeconds(ScanInterval);
			if (!_following)
			{
				// Following starts only when the player is within 6 units horizontally and rides a
				// steed whose name contains "Reindeer".
				if (Mathf.Abs(_player.transform.position.x - transform.position.x) < 6 && _player.steed.name.Contains("Reindeer"))
				{
					_mover.SetGoal(_player.gameObject, speed, 1.25f, Mover.OffsetMode.Distance);
					_following = true;
				}
			}
			else
			{
				if (!_player.steed.name.Contains("Reindeer"))
				{
					// Switching away from the reindeer stops following. The next pass can pick the
					// player up again.
					_mover.Stop();
					_following = false;
					_particles.emit = false;
				}
				else if (_remainingPresents > 0 && _player.hat == Player.Hat.Santa && _citizenScanner.GetAny())
				{
					// DropPresents runs on its own while this loop waits out the rest of
					// presentsInterval.
					StartCoroutine(DropPresents());
					yield return new WaitForSeconds(presentsInterval - ScanInterval);
				}
			}
		}
		// The loop exits once presents run out, so an empty sleigh stops following for good.
		_mover.Stop();
		_following = false;
		_particles.emit = false;
	}

	private IEnumerator DropPresents ()
	{
		for (int i = 0; i < presentsPerDrop; i++)
		{
			Coin present = Pool.Spawn<Coin>(Managers.holder.christmasPresentPrefab);
			present.Drop(
				gameObject,
				new Vector2(Random.Range(-1f, 1f), 1.2f),
				new Vector2(Random.Range(-0.3f, 0), 0.4f),
				Droppable.PickUpPolicy.Anybody);
			present.droppedByPlayer = true;
			Vector3 pos = present.transform.position;
			// Each present gets a small z offset of 0.001 to 0.0012, so presents dropped together
			// do not sit at exactly the same depth.
			pos.z += Random.Range(1, 1.2f) / 1000;
			present.transform.position = pos;
			// At zero the sleigh turns empty and the batch stops early. For example, with 2
			// presents left and 4 per drop, only 2 are spawned.
			if (--_remainingPresents <= 0)
			{
				SetEmpty();
				break;
			}
			yield return new WaitForSeconds(0.1f);
		}
	}

	private void SetEmpty ()
	{
		GetComponent<SpriteRenderer>().sprite = emptySprite;
	}

	object IPersistent.RetrieveData ()
	{
		return new ChristmasSleighData { remainingPresents = _remainingPresents };
	}

	/// <summary>
	/// Restored data implies the crate was already opened. With 0 presents left, ScanForPlayer's
	/// loop body never runs and it just stops the mover.
	/// </summary>
	void IPersistent.ApplyData (object data)
	{
		ChristmasSleighData sleighData = data as ChristmasSleighData;
		_remainingPresents = sleighData.remainingPresents;
		_crateOpened = true;
		if (_remainingPresents == 0)
		{
			SetEmpty();
		}
		Destroy(_crate.gameObject);
		StartCoroutine(ScanForPlayer());
	}
}
