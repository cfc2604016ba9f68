using System.Collections;
using UnityEngine;

/// <summary>
/// One coin in the HUD coin bag. Reset drops it from where the bag put it onto its place in the
/// pile: coinsPerRow coins a row, rows stacked upward, every other coin after the first row set
/// half a coin over so the rows interlock. A coin whose row would be above maxRows spills over the
/// rim instead, falls out of the bag and tells the bag, which makes the ruler drop a coin.
/// </summary>
public class BagCoin : MonoBehaviour
{
	public int coinsPerRow = 8;
	public int maxRows = 40;
	public Vector2 coinSpacing = new Vector2(0.0625f, 0.03125f);
	[Tooltip("Local height of the bottom row in the bag")]
	public float bottom = -0.5f;
	public float gravity = 20f;
	public Color blinkColor = new Color(1f, 1f, 0.6f, 1f);
	public float blinkDuration = 0.1f;

	SpriteRenderer _spriteRenderer;
	Vector3 _target;
	float _speed;
	bool _falling;
	bool _spilling;

	public CoinBag bag { get; set; }


	void Awake()
	{
		_spriteRenderer = Require.Component<SpriteRenderer>(this);
	}


	/// <summary>
	/// Index is the coin's place in the pile, counted from the bottom. A coin that is not detailed
	/// takes its place at once.
	/// </summary>
	public void Reset(bool firstRowShift, int index, bool detailed)
	{
		StopAllCoroutines();
		_spriteRenderer.color = Color.white;
		_spriteRenderer.enabled = true;

		int row = index / coinsPerRow;
		int column = index % coinsPerRow;
		float x = (column - 0.5f * (coinsPerRow - 1)) * coinSpacing.x;
		if (!firstRowShift)
		{
			x += 0.5f * coinSpacing.x;
		}

		_spilling = row >= maxRows;
		if (_spilling)
		{
			// Over the rim on the side the coin is on, and down past the bottom of the bag.
			float rim = 0.5f * (coinsPerRow + 1) * coinSpacing.x;
			_target = new Vector3(x < 0f ? -rim : rim, bottom - 1f, 0f);
		}
		else
		{
			_target = new Vector3(x, bottom + row * coinSpacing.y, 0f);
		}

		_speed = 0f;
		_falling = true;
		if (!detailed && !_spilling)
		{
			transform.localPosition = _target;
			_falling = false;
		}
	}


	public void Show(bool visible)
	{
		_spriteRenderer.enabled = visible;
	}


	public void Blink(float delay)
	{
		StartCoroutine(BlinkAfter(delay));
	}


	IEnumerator BlinkAfter(float delay)
	{
		yield return new WaitForSeconds(delay);
		_spriteRenderer.color = blinkColor;
		yield return new WaitForSeconds(blinkDuration);
		_spriteRenderer.color = Color.white;
	}


	void Update()
	{
		if (!_falling)
		{
			return;
		}

		_speed += gravity * Time.deltaTime;
		Vector3 position = transform.localPosition;
		position.x = Mathf.Lerp(position.x, _target.x, Mathf.Clamp01(10f * Time.deltaTime));
		position.y -= _speed * Time.deltaTime;
		if (position.y <= _target.y)
		{
			position = _target;
			_falling = false;
		}
		transform.localPosition = position;

		if (!_falling && _spilling)
		{
			bag.CoinFell(this);
			Destroy(gameObject);
		}
	}
}
