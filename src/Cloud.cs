/*
 * Handles one cloud's fade lifecycle and drift, driven each frame from outside through DoUpdate.
 * FadeIn resets its age and activates it. Alpha then ramps up over fadeTime, holds, and ramps down
 * over the last fadeTime, and the cloud deactivates at lifetime. FadeOut jumps the age forward to
 * the start of that final ramp.
 */
using UnityEngine;

public class Cloud : Dejiggler
{
	public float lifetime = 3600; // One hour
	public float fadeTime = 2; // Two seconds
	public float verticalMotion;

	private float _age;
	private SpriteRenderer _base;
	private float _alpha;

	public bool alive { get; private set; }

	private void Awake ()
	{
		_base = Require.Component<SpriteRenderer>(this);
		// The cloud starts fully transparent until DoUpdate sets its colour.
		_base.color = Vector4.zero;
	}

	public void FadeIn ()
	{
		_age = 0;
		alive = true;
		gameObject.SetActive(true);
	}

	public void FadeOut ()
	{
		// Max keeps a cloud that is already fading out from being pushed back. With lifetime 3600
		// and fadeTime 2, FadeOut at age 100 moves the age to 3598.
		_age = Mathf.Max(_age, lifetime - fadeTime);
		alive = false;
	}

	public void DoUpdate (Color baseColor)
	{
		if (gameObject.activeSelf)
		{
			// Lifetime
			_age += Time.deltaTime;
			if (_age < fadeTime)
				_alpha = _age / fadeTime;
			else if (_age < lifetime - fadeTime)
				_alpha = 1;
			else if (_age < lifetime)
				_alpha = Mathf.Min(_alpha, (lifetime - _age) / fadeTime);
			else
			{
				_alpha = 0;
				gameObject.SetActive(false);
			}
			// Vertical motion
			if (verticalMotion != 0)
			{
				// vert runs from -0.5 to 0.5 over the lifetime, so the cloud rises during the
				// first half and sinks during the second.
				float vert = _age / lifetime - 0.5f;
				_rawLocalPosition.y -= vert * verticalMotion * Time.deltaTime;
				rawLocalPosition = _rawLocalPosition;
			}
			// Colour
			baseColor.a *= _alpha;
			_base.color = baseColor;
		}
	}
}
