using UnityEngine;
using DG.Tweening;

[RequireComponent(typeof(SpriteRenderer))]
public class Foliage : MonoBehaviour
{
	public Color autumnColor = new Color(0.7647059f, 0.1411765f, 0.1411765f);
	public bool randomizeColor = true;
	public Gradient gradient;
	public bool deciduous = true;
	public bool deactivateOnInvisible;
	[Range(0, 1)]
	public float winterVisibilityThreshold = 0.5f;

	// Private variables
	SpriteRenderer _spriteRenderer;
	float _actualVisibilityThreshold;
	Color _color;
	bool _fading;
	bool _visible;
	bool _shouldBeVisible;
	Tweener _tween;

	void Awake()
	{
		Managers.world.AddFoliage(this);
		_spriteRenderer = Require.Component<SpriteRenderer>(this);
		// The gradient runs from the sprite's own colour to a randomised autumn colour. It needs
		// at least two colour keys.
		var hsb = ColorFunctions.ColorToHSB(autumnColor);
		var colors = gradient.colorKeys;
		if (randomizeColor)
		{
			hsb.s += Random.Range(-0.1f, 0.1f);
			hsb.b += Random.Range(-0.1f, 0.1f);
			// A random start time of up to 0.5 lets each leaf begin turning at a different point.
			colors[0].time = Random.Range(0, 0.5f);
		}
		colors[0].color = _spriteRenderer.color;
		colors[1].color = ColorFunctions.HSBToColor(hsb);
		gradient.colorKeys = colors;
		// A per-instance threshold, jittered by up to 0.2 and clamped to 0 to 1, staggers when
		// leaves vanish in winter.
		_actualVisibilityThreshold = Mathf.Clamp01(winterVisibilityThreshold + Random.Range(-0.2f, 0.2f));
		_visible = true;
	}

	void OnDestroy()
	{
		Managers.world.RemoveFoliage(this);
		if (_tween != null)
		{
			_tween.Kill();
			_tween = null;
		}
	}

	/// <summary>
	/// Called from the world. While a fade is running it does nothing, so a fade is never reversed
	/// halfway.
	/// </summary>
	public void UpdateColorAndVisibility()
	{
		if (_fading)
		{
			// Already in the process of fading one way or the
			// other, so wait until that's done before switching again.
			return;
		}
		if (_visible)
		{
			// Update color to match winter/autumn levels
			_color = gradient.Evaluate(Managers.world.autumnness +
				Managers.world.winterness);  // total autumn+winter in 0-1 range
			_color.a = _spriteRenderer.color.a; // keep prior alpha, dependent value
			_spriteRenderer.color = _color;
		}
		if (deciduous)
		{
			// Update visibility
			_shouldBeVisible = Managers.world.winterness <= _actualVisibilityThreshold;
			if (_shouldBeVisible != _visible)
			{
				_fading = true;
				// Shown again before a fade-in, so the leaf fades in instead of popping in at its end.
				_spriteRenderer.enabled = true;
				_tween = _spriteRenderer.DOFade(_shouldBeVisible ? 1 : 0, 0.4f).
					OnComplete(OnFadeComplete);
			}
		}
	}

	void OnFadeComplete()
	{
		_fading = false;
		_visible = _shouldBeVisible;
		// The renderer is disabled only once the fade ends, so the fade-out stays visible.
		_spriteRenderer.enabled = _visible;
		if (deactivateOnInvisible)
		{
			// Once deactivated, a leaf will not reappear unless something re-enables its game
			// object.
			gameObject.SetActive(_visible);
		}
		_tween = null;
	}
}
