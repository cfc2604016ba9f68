/*
 * On start, spawns the near backdrop prefab under the "BackdropNearLayer" object, placed at this
 * object's x, the layer's z and the prefab's own y.
 */
using UnityEngine;

public class KeyArt : MonoBehaviour
{
    public GameObject backdropNearPrefab;

    private void Start()
    {
        var backdropNearLayer = GameObject.Find("BackdropNearLayer");
        var backdropNear = Instantiate(backdropNearPrefab);
        // Position is set in world space after parenting, so the new parent does not shift the
        // final placement.
        backdropNear.transform.parent = backdropNearLayer.transform;
        var pos = transform.position;
        pos.z = backdropNearLayer.transform.position.z;
        pos.y = backdropNearPrefab.transform.position.y;
        backdropNear.transform.position = pos;
    }
}
