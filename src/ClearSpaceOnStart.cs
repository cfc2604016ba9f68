/*
 * Reads the rectangle from the GAPS component on the same object. It finds colliders in that area
 * on the NotGrassable or NotFarmable layer, then destroys the Grass or Farmland object each
 * collider belongs to. It runs once in Start when clearOnStart is set, and can be triggered again
 * through ClearNow.
 */
using UnityEngine;

// Deletes plants affected by gap region
public class ClearSpaceOnStart : MonoBehaviour
{
	public bool clearOnStart = true, clearGrass, clearFarms;

	private GAPS _gaps;

	private void Awake ()
	{
		_gaps = Require.Component<GAPS>(this);
	}

	private void Start ()
	{
		if (clearOnStart)
		ClearNow();
	}

	public void ClearNow ()
	{
		Rect bounds = _gaps.GetRegion();
		// Clear grass
		if (clearGrass)
		{
			Collider2D[] grassBlockers = Physics2D.OverlapAreaAll(bounds.min, bounds.max, LayerMask.GetMask("NotGrassable"));
			foreach (Collider2D co in grassBlockers)
			{
				// The collider may sit on a child, so the search goes up to the owning Grass.
				// Colliders with no Grass above them are skipped.
				Grass grass = co.GetComponentInParent<Grass>();
				if (grass != null)
					Destroy(grass.gameObject);
			}
		}

		// Clear farms
		if (clearFarms)
		{
			Collider2D[] farmBlockers = Physics2D.OverlapAreaAll(bounds.min, bounds.max, LayerMask.GetMask("NotFarmable"));
			foreach (Collider2D co in farmBlockers)
			{
				Farmland farm = co.GetComponentInParent<Farmland>();
				if (farm != null)
					Destroy(farm.gameObject);
			}
		}
	}
}
