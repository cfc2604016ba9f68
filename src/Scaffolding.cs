using UnityEngine;

/// <summary>
/// Stands in for a building while it is under construction: the building's WorkableBuilding puts
/// itself in building, hides itself and runs its auto build on the scaffolding. The scaffolding
/// shows the progress through its stage sprites, if it has any, and on completion leaves a puff of
/// the holder's building dust and goes away.
/// </summary>
public class Scaffolding : MonoBehaviour
{
	public GameObject building;
	public Sprite[] stages;


	/// <summary>
	/// E.g. 3 of 10 points with 4 stages shows stage 1.
	/// </summary>
	public void SetProgress(float current, int total)
	{
		var spriteRenderer = GetComponent<SpriteRenderer>();
		if (spriteRenderer == null || stages == null || stages.Length == 0)
		{
			return;
		}

		float progress = total > 0 ? Mathf.Clamp01(current / total) : 1f;
		int stage = Mathf.Min(stages.Length - 1, Mathf.FloorToInt(progress * stages.Length));
		spriteRenderer.sprite = stages[stage];
	}


	public void CompleteAndRemove()
	{
		var dust = Managers.holder.buildingDustPrefab;
		if (dust != null)
		{
			Pool.SpawnOrInstantiateGO(dust, transform.position, Quaternion.identity, transform.parent);
		}
		Destroy(gameObject);
	}
}
