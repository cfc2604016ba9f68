using UnityEngine;

/// <summary>
/// A farm plot, registered with the kingdom while enabled. A farmer works it cycle by cycle; every
/// workPerHarvest cycles the crop is ripe and the work that ripens it yields the harvest. Frozen
/// plots, from half-way into winter, cannot be farmed. The plot's growth shows through its stage
/// sprites, if it has any.
/// </summary>
public class Farmland : MonoBehaviour
{
	public float width = 3f;
	public int workPerHarvest = 10;
	public int coinsPerHarvest = 1;
	[Tooltip("Extra coins per harvest while the farmer statue is charged")]
	public int statueBonusCoins = 1;
	public Sprite[] growthSprites;

	SpriteRenderer _spriteRenderer;
	int _work;

	public bool farmable { get { return gameObject.activeInHierarchy && Managers.world.winterness < 0.5f; } }


	void Awake()
	{
		_spriteRenderer = GetComponent<SpriteRenderer>();
	}


	void OnEnable()
	{
		Managers.kingdom.AddFarmland(this);
	}


	void OnDisable()
	{
		Managers.kingdom.RemoveFarmland(this);
	}


	/// <summary>
	/// A random spot on the plot, for the farmer to work at.
	/// </summary>
	public float GetWorkPosition()
	{
		return transform.position.x + Random.Range(-0.5f, 0.5f) * width;
	}


	/// <summary>
	/// One cycle of work; returns the coins harvested by it, zero until the crop is ripe.
	/// </summary>
	public int Work()
	{
		_work++;
		int harvest = 0;
		if (_work >= workPerHarvest)
		{
			_work = 0;
			harvest = coinsPerHarvest;
			if (Managers.kingdom.farmerStatueCharged)
			{
				harvest += statueBonusCoins;
			}
		}

		if (_spriteRenderer != null && growthSprites != null && growthSprites.Length > 0)
		{
			int stage = Mathf.Min(growthSprites.Length - 1, _work * growthSprites.Length / Mathf.Max(1, workPerHarvest));
			_spriteRenderer.sprite = growthSprites[stage];
		}

		return harvest;
	}
}
