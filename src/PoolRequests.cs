/*
 * Asset listing prefabs spawned without a pool during learning mode.
 */
using System.Collections.Generic;
using UnityEngine;

public class PoolRequests : ScriptableObject
{
	public List<GameObject> requestedPrefabs;
}
