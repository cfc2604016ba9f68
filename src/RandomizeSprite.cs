/*
 * Picks a random sprite, optional flip, optional hiding and horizontal jitter. With matchParent it
 * copies the pick and flip of the nearest RandomizeSprite above, randomizing that one first if it
 * has not picked yet, so layered parts match.
 */
using System.Collections.Generic;
using UnityEngine;

public class RandomizeSprite : MonoBehaviour, IRandomizer
{
	public List<Sprite> sprites;

	public bool randomizeOnAwake, allowFlip, matchParent;

	[Range(0f, 1f)]
	public float deactivationProbability;

	public float shiftX;

	SpriteRenderer _spriteRenderer;

	/// <summary>
	/// -1 marks "not yet picked"; child randomizers check it.
	/// </summary>
	int randomPick = -1;
	int flip = 1;


	void Awake()
	{
		if (randomizeOnAwake)
			Randomize();
	}


	public void Randomize()
	{
		if (!enabled)
			return;

		if (matchParent)
		{
			// Starting at the parent skips this object's own component.
			var parentRandomizer = transform.parent.GetComponentInParent<RandomizeSprite>();
			if (parentRandomizer.randomPick == -1) parentRandomizer.Randomize();
			randomPick = parentRandomizer.randomPick;
			flip = parentRandomizer.flip;
		}
		else
		{
			flip = (allowFlip && Random.value < 0.5) ? -1 : 1;
			// With an empty list the pick is 0 and no sprite is assigned below.
			randomPick = Random.Range(0, sprites.Count);
		}

		_spriteRenderer = Require.Component<SpriteRenderer>(this);

		if (sprites.Count > 0)
			_spriteRenderer.sprite = sprites[randomPick];

		if (Random.value < deactivationProbability)
			_spriteRenderer.enabled = false;

		_spriteRenderer.flipX = (flip == -1);

		if (shiftX > 0)
		{
			var localPosition = transform.localPosition;
			localPosition.x += UnityEngine.Random.Range(-shiftX, shiftX);
			transform.localPosition = Dejiggler.RoundToPixels(localPosition);
		}
	}
}
