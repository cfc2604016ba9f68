/*
 * Runs a fire's light source. A flame prefab is picked to match the assigned size, and while the
 * fire burns, a coroutine updates the fire every 0.15 seconds: it passes wind to the flames and
 * recomputes a flickering brightness for either a real Light or a glow sprite. StartFire and
 * StopFire switch the flames, the light and the reflection on and off together. When
 * burnsAtNightOnly is set, day and night events schedule these calls after a random delay of 0 to
 * 5 seconds. The size setter only works after Awake, because it scales the reflection created
 * there and rebuilds the flames.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Fire : MonoBehaviour
{
	public bool burnsAtNightOnly;
	public bool autoStart = true;

	public List<Flame> flamePrefabs;
	public GameObject reflectionSmallPrefab;

	public AnimationCurve sizeToStrengthCurve;

	[Range(0, 1)]
	public float strength;

	public AnimationCurve intensityCurve;
	public AnimationCurve rangeCurve;
	public AnimationCurve zCurve;
	public AnimationCurve ambientIntensity;

	// Cached variables
	private Light _light;
	private Coroutine _coroutine;
	private float _intensityBonus;
	private float _intensityFadeIn;
	private List<Flame> _flames;
	private GameObject _reflection;
	private Rigidbody2D _parentRigidbody;
	private SpriteRenderer _glowSprite;
	private bool _useRealLight;
	private Vector2 _size;

	const float GlowBaseScale = 3;
	const float MoveWindMultiplier = 0.2f;
	const float FlickerInterval = 0.15f;
	const float FireNightDelay = 5;

	public bool useRealLight
	{
		get { return _useRealLight; }
		set
		{
			_useRealLight = value;
			// Only one of the glow sprite and the real light stays active, and both are fetched in
			// Awake, so this setter throws if used before Awake.
			_glowSprite.gameObject.SetActive(!_useRealLight);
			_light.gameObject.SetActive(_useRealLight);
		}
	}

	public Vector2 size
	{
		get { return _size; }
		set
		{
			_size = value;
			// strength feeds the intensity, range and z curves in SlowUpdate, so resizing a fire
			// also changes how bright it is.
			strength = sizeToStrengthCurve.Evaluate(_size.magnitude);
			// The reflection widens with the fire; a size.x of 0.25 gives an x scale of 1.
			_reflection.transform.localScale = new Vector3(0.75f + _size.x, 1f, 1f);
			CreateFlames();
		}
	}

	void Awake()
	{
		_light = Require.ComponentInChildren<Light>(this);
		_glowSprite = Require.ComponentInChildren<SpriteRenderer>(this);
		_flames = new List<Flame>();
		_reflection = Instantiate(reflectionSmallPrefab);
		_reflection.transform.SetParent(transform);
		_reflection.transform.localPosition = new Vector3(0, 0, -0.2f);
	}

	void HandleOnDayStart()
	{
		Invoke("StopFire", Random.Range(0f, 5f));
	}

	void HandleOnDayEnd()
	{
		Invoke("StartFire", Random.Range(0f, 5f));
	}

	void Start()
	{
		if (burnsAtNightOnly)
		{
			Managers.kingdom.OnDayStart += HandleOnDayStart;
			Managers.kingdom.OnDayEnd += HandleOnDayEnd;
		}
		// The fire starts right away unless autoStart is off, or it is a night-only fire during
		// daytime; in those cases StopFire makes sure everything begins switched off.
		if (autoStart && (!burnsAtNightOnly || !Managers.kingdom.isDaytime))
		{
			StartFire();
		}
		else
		{
			StopFire();
		}
	}

	void OnDestroy()
	{
		if (burnsAtNightOnly)
		{
			Managers.kingdom.OnDayStart -= HandleOnDayStart;
			Managers.kingdom.OnDayEnd -= HandleOnDayEnd;
		}
	}

	void OnEnable()
	{
		if (!burnsAtNightOnly || !Managers.kingdom.isDaytime)
		{
			StartFire();
		}
	}

	void OnDisable()
	{
		StopFire();
	}

	public void SetRigidBodyForMotion(Rigidbody2D rigidbody)
	{
		_parentRigidbody = rigidbody;
	}

	public void StartFire()
	{
		if (_coroutine == null)
		{
			// The null check keeps at most one SlowUpdate loop running, even when StartFire is
			// called several times.
			_coroutine = StartCoroutine(SlowUpdate());
		}
		foreach (Flame flame in _flames)
		{
			flame.StartFlame();
		}
		// Light intensity and glow alpha are both multiplied by _intensityFadeIn, so resetting it
		// to 0 makes the fire brighten through DelayLight instead of popping on.
		_intensityFadeIn = 0;
		if (_useRealLight)
		{
			_light.intensity = 0;
			_light.enabled = true;
		}
		else
		{
			Color color = _glowSprite.color;
			color.a = 0;
			_glowSprite.color = color;
			_glowSprite.enabled = true;
		}
		_reflection.SetActive(true);
		StartCoroutine(DelayLight());
	}

	public void StopFire()
	{
		// Unity objects compare equal to null once destroyed, so these checks let StopFire run
		// during teardown, for example from OnDisable.
		if (_reflection != null)
		{
			_reflection.SetActive(false);
		}
		if (_coroutine != null)
		{
			StopCoroutine(_coroutine);
			_coroutine = null;
		}
		if (_useRealLight)
		{
			if (_light != null)
			{
				_light.enabled = false;
			}
		}
		else if (_glowSprite != null)
		{
			_glowSprite.enabled = false;
		}
		foreach (Flame flame in _flames)
		{
			if (flame != null)
			{
				flame.StopFlame();
			}
		}
	}

	/// <summary>
	/// The fade factor stays at 0 for the first second, then rises linearly to 1 over the next
	/// second; at elapsed 1.5 it is 0.5. The last frame can push it slightly above 1, so it is set
	/// to exactly 1 at the end.
	/// </summary>
	IEnumerator DelayLight()
	{
		float elapsed = 0;
		while (elapsed <= 2)
		{
			elapsed += Time.deltaTime;
			_intensityFadeIn = Mathf.Max(0, elapsed - 1);
			yield return null;
		}
		_intensityFadeIn = 1;
	}

	void CreateFlames()
	{
		DestroyFlames();
		// Picks the prefab whose size is nearest by squared distance. With an empty flamePrefabs
		// list, flamePrefab stays null and Instantiate throws.
		float flameDistance = Mathf.Infinity;
		Flame flamePrefab = null;
		foreach (Flame flame in flamePrefabs)
		{
			float sqrDistance = (flame.size - size).sqrMagnitude;
			if (sqrDistance < flameDistance)
			{
				flamePrefab = flame;
				flameDistance = sqrDistance;
			}
		}
		Flame fireFlame = Instantiate(flamePrefab);
		fireFlame.transform.parent = transform;
		fireFlame.transform.localPosition = Vector3.zero;
		// A new flame starts stopped, and StartFire turns it on.
		fireFlame.StopFlame();
		_flames.Add(fireFlame);
	}

	void DestroyFlames()
	{
		foreach (Flame flame in _flames)
		{
			Destroy(flame.gameObject);
		}
		_flames.Clear();
	}

	IEnumerator SlowUpdate()
	{
		while (true)
		{
			// A moving parent subtracts a fifth of its horizontal velocity from the wind; a fire
			// carried right at 5 units per second gets 1 less wind.
			float wind = Managers.world.WindSpeed(transform.position);
			if (_parentRigidbody != null)
			{
				wind -= MoveWindMultiplier * _parentRigidbody.velocity.x;
			}
			for (int i = 0; i < _flames.Count; i++)
			{
				_flames[i].wind = wind;
			}
			// The bonus is a random walk that shrinks by 0.8 each tick. Starting from 0, it can
			// never leave ±1.2, since b ≤ 0.8(b + 0.3) holds only while b ≤ 1.2.
			_intensityBonus += Random.Range(-0.3f, 0.3f);
			_intensityBonus *= 0.8f;
			// The flicker bonus is weighted by the ambientIntensity curve, evaluated at the
			// grayscale of the current ambient colour.
			float currentIntensity = intensityCurve.Evaluate(strength) +
				_intensityBonus*ambientIntensity.Evaluate(Managers.blender.state.ambientColor.value.grayscale);
			if (_useRealLight)
			{
				_light.intensity = currentIntensity * _intensityFadeIn;
				_light.transform.localPosition = new Vector3(0, 0, zCurve.Evaluate(strength));
				_light.range = rangeCurve.Evaluate(strength);
			}
			else
			{
				// Boost intensity because the only way to play up is to lower brightness
				currentIntensity = (currentIntensity*0.5f + 0.5f);
				// Alpha is 0.4 times the boosted intensity times the fade, and scale is 3 times
				// the boosted intensity. An intensity of 1 stays 1 after boosting, giving alpha
				// 0.4 and scale 3.
				Color color = _glowSprite.color;
				color.a = currentIntensity*0.4f*_intensityFadeIn;
				_glowSprite.color = color;
				float newScale = currentIntensity * GlowBaseScale;
				_glowSprite.transform.localScale = new Vector3(newScale, newScale, newScale);
			}
			yield return new WaitForSeconds(FlickerInterval);
		}
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireCube(transform.position, size);
	}
}
