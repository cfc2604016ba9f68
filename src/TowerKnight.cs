/*
 * Spawns the shield prefab under this tower's parent, nudged slightly along z. It does this unless
 * ApplyData has marked the tower as restored from saved data, which only works if ApplyData runs
 * before Start.
 */
using UnityEngine;


public class TowerKnightData {}


public class TowerKnight : MonoBehaviour, IPersistent
{
	public PayableShield shieldShopPrefab;

	bool _justBuilt = true;


	void Awake()
	{
		_justBuilt = true;
	}


	void Start()
	{
		if (_justBuilt)
		{
			var shield = GameObject.Instantiate(shieldShopPrefab);
			shield.transform.SetParent(transform.parent);
			shield.transform.position = transform.position - new Vector3(0f, 0f, 0.001f);
		}
	}


	object IPersistent.RetrieveData() 
	{
		return new TowerKnightData();
	}


	void IPersistent.ApplyData(object data) 
	{
		_justBuilt = false;
	}

}
