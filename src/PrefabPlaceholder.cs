/*
 * Replaces itself at Start with a clone of prefab at the same position, parented to the game layer
 * or its own parent, unless doNotSwap only hides its sprite.
 */
using UnityEngine;

public class PrefabPlaceholder : MonoBehaviour
{
	public GameObject prefab;
	public bool doNotSwap;
	public bool spawnInGameLayer;

	void Start()
	{
		if (!doNotSwap)
		{
			Swap();
		}
		else
		{
			var spriteRender = GetComponent<SpriteRenderer>();
			if (spriteRender != null)
			{
				spriteRender.enabled = false; // hide the placeholder sprite
			}
		}
	}

	public GameObject Swap()
	{
		var instance = Cloner.Clone(prefab);

		if (spawnInGameLayer)
			instance.transform.SetParent(Managers.world.gameLayer);
		else
			instance.transform.SetParent(transform.parent);

		instance.transform.position = transform.position;
		// The placeholder is gone immediately, so callers must use the returned clone.
		DestroyImmediate(gameObject);

		return instance;
	}
}
