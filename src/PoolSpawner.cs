using UnityEngine;

/*
Place on anything to get it to spawn a prefab.
*/
public class PoolSpawner : MonoBehaviour
{

    public GameObject prefab;

    public GameObject Spawn()
    {
        GameObject go = Pool.SpawnGO(prefab, transform.position, Quaternion.identity, Managers.world.gameLayer);
        // Scaled to match this object's world scale.
        go.transform.localScale = transform.lossyScale;
        return go;
    }
}
