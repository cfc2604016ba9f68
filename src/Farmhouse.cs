using UnityEngine;

/// <summary>
/// A farmhouse lays out level * farmlandsPerSide plots of the holder's farmland on each side of
/// itself, leaving out spots already taken by farmland or otherwise not farmable (anything on the
/// NotFarmable layer). A level 2 farmhouse also shelters workers at night.
/// </summary>
public class Farmhouse : MonoBehaviour
{
	public int level;
	public int farmlandsPerSide = 1;
	[Tooltip("Distance from the farmhouse to the centre of the first plot on each side")]
	public float farmlandOffset = 3f;


	void Start()
	{
		var prefab = Managers.holder.farmlandPrefab;
		if (prefab == null)
		{
			return;
		}

		int perSide = level * farmlandsPerSide;
		float halfWidth = 0.5f * prefab.width;
		int notFarmable = LayerMask.GetMask("NotFarmable");

		for (int direction = -1; direction <= 1; direction += 2)
		{
			for (int i = 0; i < perSide; i++)
			{
				float x = transform.position.x + direction * (farmlandOffset + i * prefab.width);
				// Slightly narrower than the plot, so neighbouring plots that just touch are fine.
				var cornerA = new Vector2(x - halfWidth + 0.05f, -1f);
				var cornerB = new Vector2(x + halfWidth - 0.05f, 6f);
				if (Physics2D.OverlapArea(cornerA, cornerB, notFarmable) != null)
				{
					continue;
				}

				var plot = Instantiate(prefab);
				plot.transform.SetParent(Managers.world.gameLayer);
				plot.transform.position = new Vector3(x, prefab.transform.position.y, prefab.transform.position.z);
			}
		}
	}
}
