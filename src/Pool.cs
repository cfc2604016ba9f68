using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps ready clones of one prefab; Init must run before spawning or Update, since the lists it
/// uses are only created by Reset.
/// </summary>
public class Pool : MonoBehaviour
{
    // Pool by prefab
    [Tooltip("The prefab the clones will be based on")]
    public GameObject prefab;
    /// <summary>
    /// Working copy of the prefab set by Init; OnDisable uses it to drop this pool from the static
    /// lookups.
    /// </summary>
    private GameObject _prefab;

    // What clones are available to spawn
    List<GameObject> _cache;

    // What clones have been used with expendable = true?
    [Tooltip("Are pooled items expendable, so they can be recycled while alive (e.g. visual FX)")]
    public bool expendable = false;
    /// <summary>
    /// Every clone ever made when expendable, so once capacity is reached live clones are reused in
    /// round-robin order.
    /// </summary>
    List<GameObject> _cycledCache;
    int _cycleIndex;

    /// <summary>
    /// DoPreload fills the cache until total reaches this count; zero means nothing is made ahead
    /// of time.
    /// </summary>
    [Tooltip("Should this pool preload some clones?")]
    public int preload = 0;

    /// <summary>
    /// Zero or less means no limit; otherwise FastSpawn stops making new clones once total reaches
    /// this.
    /// </summary>
    [Tooltip("Should this pool have a maximum amount of spawnable clones?")]
    public int capacity = 0;

    // Delayed destruction
    List<DelayedDestruction> _delayedDestructions;

    // Where does this clone come from?
    static Dictionary<GameObject, Pool> origin = new Dictionary<GameObject, Pool>();
    /// <summary>
    /// One pool per prefab; Init uses Add, so a second pool for the same prefab throws.
    /// </summary>
    static Dictionary<GameObject, Pool> poolsByPrefab = new Dictionary<GameObject, Pool>();

    // Contains <persistent path, Pool> assignments
    static Dictionary<string, Pool> poolsByPersistentPath = new Dictionary<string, Pool>();

    // Debug
    int _total;
    public bool verbose;

    // Getters
    public int total { get { return _total; } }
    /// <summary>
    /// Clones waiting in the cache, not counting those in use.
    /// </summary>
    public int cached { get { return _cache.Count; } }

    // ------------
    // MAIN METHODS
    // ------------

    /// <summary>
    /// Spawns a clone at 0, 0, 0 with no parent - can return null
    /// </summary>
    /// <returns>The spawn.</returns>
    /// <param name="prefab">Prefab.</param>
    /// <typeparam name="T">To enforce that you assigned a script as prefab and you get that script as a returned value to work with it directly.</typeparam>
    public static T Spawn<T>(T prefab) where T : Component
    {
        return Spawn(prefab, Vector3.zero, Quaternion.identity, null);
    }

    /// <summary>
    /// Spawns a clone - can return null
    /// </summary>
    /// <returns>The spawn.</returns>
    /// <param name="prefab">Prefab.</param>
    /// <param name="position">Position.</param>
    /// <param name="rotation">Rotation.</param>
    /// <param name="parent">Parent.</param>
    /// <typeparam name="T">To enforce that you assigned a script as prefab and you get that script as a returned value to work with it directly.</typeparam>
    public static T Spawn<T>(T prefab, Vector3 position, Quaternion rotation, Transform parent = null) where T : Component
    {
        GameObject prefabGO = prefab != null ? prefab.gameObject : null;
        GameObject go = SpawnGO(prefabGO, position, rotation, parent);
        return go != null ? go.GetComponent<T>() : null;
    }

    /// <summary>
    /// Spawns a clone or instantiate one if pool.capacity has been reached - can return null
    /// </summary>
    /// <returns></returns>
    public static GameObject SpawnOrInstantiateGO(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent = null)
    {
        return SpawnGO(prefab, position, rotation, parent, true);
    }

    /// <summary>
    /// Spawns a clone or instantiate one if pool.capacity has been reached and then return its script component
    /// </summary>
    /// <returns></returns>
    public static T SpawnOrInstantiate<T>(T prefab) where T : Component
    {
        return SpawnOrInstantiate(prefab, Vector3.zero, Quaternion.identity, null);
    }

    /// <summary>
    /// Spawns a clone or instantiate one if pool.capacity has been reached and then returns its script component
    /// </summary>
    /// <returns></returns>
    public static T SpawnOrInstantiate<T>(T prefab, Vector3 position, Quaternion rotation, Transform parent = null) where T : Component
    {
        GameObject prefabGO = prefab != null ? prefab.gameObject : null;
        GameObject go = SpawnGO(prefabGO, position, rotation, parent, true);
        return go != null ? go.GetComponent<T>() : null;
    }

    /// <summary>
    /// Spawns a clone at 0, 0, 0 with no parent - can return null
    /// </summary>
    /// <returns></returns>
    public static GameObject SpawnGO(GameObject prefab)
    {
        return SpawnGO(prefab, Vector3.zero, Quaternion.identity, null, false);
    }

    /// <summary>
    /// Spawns a clone - can return null
    /// </summary>
    public static GameObject SpawnGO(
        GameObject prefab, 
        Vector3 position, 
        Quaternion rotation, 
        Transform parent = null,
        bool allowInstantiate = false,
        bool allowCreatePool = false)
    {
        Pool pool;
        // A null prefab makes TryGetValue throw, so callers must pass one.
        poolsByPrefab.TryGetValue(prefab, out pool);
        // In learning mode a missing pool is built on the spot and the prefab is recorded, so
        // CreateRequestedPools can later turn it into a lasting pool.
        if(Managers.pools.learningMode && pool == null && allowInstantiate == false)
        {
            Debug.LogFormat("Requesting Pool for {0}", prefab);
            Managers.pools.poolRequests.requestedPrefabs.Add(prefab);
            pool = Managers.pools.CreatePoolFor(prefab);

        }

        GameObject clone = null;

        if(pool != null)
        {
            clone = pool.FastSpawn(position, rotation, parent);
            if(clone != null)
            {
                // Recorded so TryDespawn can find the pool; cleared again when the clone is
                // despawned.
                origin[clone] = pool;
            }
        }
        if (clone == null && allowInstantiate)
        {
            // Made when there is no pool or it is at capacity. Instantiated clones are never in
            // origin, so despawning them falls back to Destroy in DespawnOrDestroy.
            clone = GameObject.Instantiate(prefab, position, rotation);
            clone.transform.SetParent(parent, false);
        }
        else if (pool == null)
        {
            Debug.LogErrorFormat("Pool not found for {0} but allowCreatePool/allowInstantiate is false.", prefab);
        }

        return clone;
    }

    // Despawn
    public static void Despawn(GameObject clone)
    {
        Despawn(clone, 0);
    }

    public static void DespawnOrDestroy(GameObject clone, float delay = 0)
    {
        if(!TryDespawn(clone, delay))
        {
            Destroy(clone, delay);
        }
    }

    public static void DespawnOrDestroyImmediate(GameObject clone)
    {
        if (!TryDespawn(clone, 0))
        {
            DestroyImmediate(clone);
        }
    }

    public static void Despawn(GameObject clone, float delay)
    {
        TryDespawn(clone, delay);
    }

    public static bool TryDespawn(GameObject clone, float delay)
    {
        Pool pool;
        bool success = false;
        if (origin.TryGetValue(clone, out pool))
        {
            success = true;
        }

        if (!success)
        {
            // Maybe it has a persistent component that identifies its PoolPath.
            var persistent = clone.GetComponent<Persistent>();
            // Clones whose origin was cleared by ResetOrigins can still be matched through their
            // persistent path.
            if (persistent != null && poolsByPersistentPath.TryGetValue(persistent.path, out pool))
            {
                success = true;
            }
        }

        if (success)
        {
            pool.FastDespawn(clone, delay);
        }
            

        return success;
    }

    // --------------
    // FAST FUNCTIONS
    // --------------
    public GameObject FastSpawn(Vector3 position, Quaternion rotation, Transform parent = null)
    {
        if (verbose) Debug.LogFormat("{0} spawning instance", this);

        if (_cache.Count > 0)
        {
            // Takes the last clone so removal does not shift the list.
            int index = _cache.Count - 1;
            GameObject clone = _cache[index];
            _cache.RemoveAt(index);

            Transform t = clone.transform;
            t.localPosition = position;
            t.localRotation = rotation;
            // Parenting with worldPositionStays false keeps the given position and rotation as
            // local values under the new parent.
            t.SetParent(parent, false); // https://forum.unity3d.com/threads/world-position-stays-in-instantiation.261714/
            clone.SetActive(true);

            return clone;
        }
        else if (capacity <= 0 || _total < capacity)
        {
            return FastClone(position, rotation, parent);
        }
        else if (expendable)
        {
            GameObject clone = _cycledCache[_cycleIndex];
            // A delayed despawn still pending for the reused clone would hide it during its new use.
            int index = _delayedDestructions.FindIndex(m => m.clone == clone);
            if (index > -1) RemoveDelayedDestruction(index);

            Transform t = clone.transform;
            t.localPosition = position;
            t.localRotation = rotation;
            t.SetParent(parent, false);
            clone.SetActive(true);

            // Wraps to the start: with 4 clones the index goes 0,1,2,3,0.
            _cycleIndex = (_cycleIndex + 1) % _cycledCache.Count;

            return clone;
        }

        // Null when capacity is full and the pool is not expendable.
        return null;
    }

    public void FastDespawn(GameObject clone, float delay = 0)
    {
        if(verbose) Debug.LogFormat("{0} despawning instance {1}", this, clone);
        if (delay > 0)
        {
            // A second delayed despawn for the same clone is ignored and only warned about, so the
            // first delay stands.
            if (!_delayedDestructions.Exists(m => m.clone == clone))
            {
                DelayedDestruction delayedDestruction = ClassPool<DelayedDestruction>.Spawn() ?? new DelayedDestruction();
                delayedDestruction.clone = clone;
                delayedDestruction.life = delay;
                delayedDestruction.name = clone.name;
                _delayedDestructions.Add(delayedDestruction);
            }
            else
            {
                Debug.LogWarningFormat(clone, "Object {0} destroyed twice", clone);
            }
        }
        else
        {
            // An immediate despawn cancels any pending delayed one, so the clone is not put in the
            // cache twice.
            int index = _delayedDestructions.FindIndex(m => m.clone == clone);
            if (index > -1) RemoveDelayedDestruction(index);

            // A second despawn of a cached clone (found again by its persistent path) adds nothing.
            if (!_cache.Contains(clone)) _cache.Add(clone);
            origin.Remove(clone);
            clone.SetActive(false);
            // Reparented under the pool so Reset can destroy it with the other children.
            clone.transform.SetParent(transform, false);
        }
    }

    public void FastPreload()
    {
        // Clone
        if (_prefab != null)
        {
            GameObject go = FastClone(Vector3.zero, Quaternion.identity, null);
            FastDespawn(go);
        }
    }

    // -------------------------
    // USEFUL UNITY LIFE METHODS
    // -------------------------

    private void Awake()
    {

    }

    /// <summary>
    /// Unregisters from the static lookups so a later Init of a pool for the same prefab can Add
    /// without a duplicate key.
    /// </summary>
    private void OnDisable()
    {
        // We use this for reinstantiation, since make this trick to update
        if (_prefab != null)
        {
            poolsByPrefab.Remove(_prefab);

            var persistent = _prefab.GetComponent<Persistent>();
            if(persistent != null)
            {
                poolsByPersistentPath.Remove(persistent.path);
            }
        }
    }

    // Init
    public void Init(GameObject newPrefab = null)
    {
        if(newPrefab == null)
        {
            _prefab = prefab;
        }
        else
        {
            _prefab = prefab = newPrefab;
        }

        

        // We use this for reinstantiation, since make this trick to update
        poolsByPrefab.Add(_prefab, this);

        var persistent = _prefab.GetComponent<Persistent>();
        if (persistent != null)
        {
            poolsByPersistentPath.Add(persistent.path, this);
        }

        // Creates the lists and destroys any leftover children, so a pool starts empty after Init.
        Reset();
    }

    public static void ResetOrigins()
    {
        origin = new Dictionary<GameObject, Pool>();
    }
    public void Reset()
    {
        // Reset cache
        if (_delayedDestructions != null)
        {
            // Returns each pending record to ClassPool before the list is replaced.
            while (_delayedDestructions.Count > 0)
            {
                RemoveDelayedDestruction(_delayedDestructions.Count - 1);
            }
        }
        _delayedDestructions = new List<DelayedDestruction>();
        _cache = new List<GameObject>();
        _total = 0;
        if (expendable)
        {
            _cycledCache = new List<GameObject>();
            _cycleIndex = 0;
        }

        // Destroys only clones parented under the pool; clones in use elsewhere stay alive but are
        // no longer counted.
        foreach (Transform t in transform)
        {
            Destroy(t.gameObject);
        }
    }

    public void DoPreload()
    {
        // Starts from total, so clones already made count toward preload.
        for (int i = _total; i < preload; i++)
        {
            FastPreload();
        }
    }

    // -----------------------------------
    // Add Custom Behaviour To This Object
    // -----------------------------------
    void Update()
    {
        // Walks backwards because RemoveDelayedDestruction removes entries during the loop.
        for (int i = _delayedDestructions.Count - 1; i >= 0; i--)
        {
            DelayedDestruction d = _delayedDestructions[i];
            d.life -= Time.deltaTime;
            if (d.life <= 0)
            {
                // Removed before FastDespawn, which would otherwise search for the same record
                // again.
                RemoveDelayedDestruction(i);
                FastDespawn(d.clone, 0);
            }
        }
    }

    void RemoveDelayedDestruction(int index)
    {
        DelayedDestruction d = _delayedDestructions[index];
        _delayedDestructions.RemoveAt(index);
        ClassPool<DelayedDestruction>.Despawn(d);
    }

    // -----------------
    // Utility Functions
    // -----------------
    GameObject FastClone(Vector3 position, Quaternion rotation, Transform parent)
    {
        GameObject clone = Instantiate(_prefab, position, rotation);
        _total++;
        if (expendable)
        {
            _cycledCache.Add(clone);
        }
        // With a prefab named "Snow" the third clone is "Snow P3".
        clone.name = string.Format("{0} P{1}", _prefab.name, _total);
        clone.transform.SetParent(parent, false);
        clone.gameObject.SetActive(true);

        return clone;
    }

    // ------------
    // EDITOR STUFF
    // ------------
    private void OnValidate()
    {
        if (prefab != null) SetName();
    }

    public void SetName()
    {
        string prefabName = prefab.name;

        // Using string concat here and below for the list display
        if (prefab.GetComponent<AudioEmitter>() != null)
        {
            prefabName = "[Audio] " + prefabName;
        }
        else if (prefab.GetComponent<ParticleSystem>() != null)
        {
            prefabName = "[PartSys] " + prefabName;
        }

        string expend = expendable ? " EX" : string.Empty;
        // Lovely name
        if (capacity == 0)
        {
            if (preload > 0)
            {
                name = string.Format("{0} (Pool {1}+)", prefabName, preload);
            }
            else
            {
                name = string.Format("{0} (Pool)", prefabName);
            }
        }
        else
        {
            name = string.Format("{0} (Pool {1}-{2}{3})", prefabName, preload, capacity, expend);
        }
    }

    // ---------------
    // SUBCLASSES
    // ---------------
    public class DelayedDestruction
    {
        public GameObject clone;
        public float life;
        public string name;
    }

}
