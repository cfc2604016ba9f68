/*
 * Every update interval, while playing, counts living creatures against a target of region width
 * times density (winterDensity once winterness reaches 0.5) and spawns at most one creature per
 * check when below target. For example a 50-wide region at density 0.1 targets CeilToInt(5) = 5.
 */
using System.Collections.Generic;
using UnityEngine;

/*
Create in game instances of a single Creature type up to a desnity sufficent for a given total width (if the creature is not at full height).
Will use the GAPS component to find the boundary.
*/

[RequireComponent(typeof(GAPS))]
public class PopulationController : MonoBehaviour
{
	public GameObject prefab;
	public float density = 0.1f;
	public float winterDensity;
	public float spawnHeight = 0.875f;
	public float updateInterval = 10f;
	public float minimumRegionSize = 20f;

	public bool randomPositionSpawn = true;
	public bool activatedByPlayer = false;

	GAPS _gaps;
	List<GameObject> _population;
	float _elapsedTime;
	float _actualUpdateInterval;

	void Awake()
	{
		_gaps = Require.Component<GAPS>(this);
		// Adds a random offset between -0.5 and 0.5 seconds to the interval.
		_actualUpdateInterval = updateInterval + UnityEngine.Random.value - 0.5f;
		_population = new List<GameObject>();
	}

	void Update()
	{
		if(Managers.game.state == Game.State.Playing)
		{
			_elapsedTime += Time.deltaTime;

			if(_elapsedTime >= _actualUpdateInterval)
			{
				_elapsedTime = 0;
				Rect region = _gaps.GetRegion();

				// Regions no wider than minimumRegionSize spawn nothing.
				if(region.width > minimumRegionSize)
				{
					int total;
					if(Managers.world.winterness < 0.5f)
					{
						total = Mathf.CeilToInt(region.width * density);
					}
					else
					{
						total = Mathf.CeilToInt(region.width * winterDensity);
					}

					int diff = total - PopulationCount();

					if(diff > 0)
					{
						SpawnCreature();
					}
				}				
			}
		}
	}

	int PopulationCount()
	{
		// Drops destroyed or deactivated entries, so despawned pool clones stop counting.
		_population.RemoveAll(go => go == null || go.activeInHierarchy == false);
		return _population.Count;
	}

	void SpawnCreature()
	{
		Rect region = _gaps.GetRegion();
		// x is random inside the region or this controller's own x; z comes from the prefab.
		Vector3 position = new Vector3(randomPositionSpawn ? UnityEngine.Random.Range(region.xMin, region.xMax) : transform.localPosition.x, spawnHeight, prefab.transform.localPosition.z);
		GameObject go = Pool.SpawnGO(prefab);
		go.transform.parent = transform.parent;
		go.transform.localPosition = position;

		_population.Add(go);
	}
}
