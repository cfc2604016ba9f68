/*
 * Drives every child Pool: Init registers each with its prefab, OnLevelLoaded preloads them, and
 * ResetPools empties them and clears the shared clone origins. In learning mode Pool.SpawnGO
 * records prefabs that have no pool in poolRequests and builds a pool through CreatePoolFor;
 * CreateRequestedPools turns the recorded prefabs into pools.
 */
using System.Collections.Generic;
using UnityEngine;

public class PoolManager : Manager
{
    public PoolRequests poolRequests;
    public bool learningMode = true;

    public override void Init()
    {
        var pools = GetComponentsInChildren<Pool>();

        foreach (Pool pool in pools)
        {
            pool.Init();
        }
    }

    public override void OnLevelLoaded()
    {
        var pools = GetComponentsInChildren<Pool>();

        foreach (Pool pool in pools)
        {
            pool.DoPreload();
        }
    }

    public void ResetPools()
    {
        var pools = GetComponentsInChildren<Pool>();

        foreach (Pool pool in pools)
        {
            pool.Reset();
        }

        Pool.ResetOrigins();
    }

    [ContextMenu("Create Requested Pools")]
    public void CreateRequestedPools()
    {
        foreach (GameObject prefab in poolRequests.requestedPrefabs)
        {
            // Rebuilt on each pass, so a pool made for an earlier duplicate request is found and
            // not created twice.
            List<Pool> pools = new List<Pool>(GetComponentsInChildren<Pool>());
            // Does the pool already exist? 
            if(!pools.Exists(pool => pool.prefab == prefab))
            {
                CreatePoolFor(prefab);
            }
        }

        // Erase when finished.
        poolRequests.requestedPrefabs.Clear();

        List<Pool> sortedPools = new List<Pool>(GetComponentsInChildren<Pool>());
        // Moving each pool to last sibling in sorted order leaves the children listed
        // alphabetically by name.
        sortedPools.Sort((a, b) => a.name.CompareTo(b.name));
        foreach (Pool pool in sortedPools)
        {
            pool.transform.SetAsLastSibling();
        }
    }

    public Pool CreatePoolFor(GameObject prefab)
    {
        Pool pool = new GameObject().AddComponent<Pool>();
        pool.Init(prefab);
        pool.SetName();

        pool.transform.SetParent(transform);

        pool.Reset();
        return pool;
    }
}
