using UnityEngine;

/// <summary>
/// A patch of snow lying on a tile. It shows nothing until the world is a quarter into winter, then
/// low, mid and high snow as winter deepens, each a variation from the holder's snow sprites picked
/// once per patch.
/// </summary>
public class Snow : MonoBehaviour
{
	SpriteRenderer _spriteRenderer;
	int _variation;
	int _stage = -1;


	void Awake()
	{
		_spriteRenderer = Require.Component<SpriteRenderer>(this);
		_variation = Random.Range(0, 1000);
	}


	void Update()
	{
		float winterness = Managers.world.winterness;
		int stage = winterness < 0.25f ? 0 : winterness < 0.5f ? 1 : winterness < 0.75f ? 2 : 3;
		if (stage == _stage)
		{
			return;
		}
		_stage = stage;

		_spriteRenderer.enabled = stage > 0;
		Sprite[] sprites = null;
		switch (stage)
		{
			case 1: sprites = Managers.holder.snowLowSprites; break;
			case 2: sprites = Managers.holder.snowMidSprites; break;
			case 3: sprites = Managers.holder.snowHighSprites; break;
		}
		if (sprites != null && sprites.Length > 0)
		{
			_spriteRenderer.sprite = sprites[_variation % sprites.Length];
		}
	}
}
