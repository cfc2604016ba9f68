using System;
using UnityEngine;


[Serializable]
class GroundData {
    public SerializableVector2 colliderOffset;
    public SerializableVector2 colliderSize;
}


// This class handles saving/restoring of persistent game object properties.
public class Ground : MonoBehaviour, IPersistent {
    // retrieve data that needs to be preserved
    System.Object IPersistent.RetrieveData() {
        var boxCollider = GetComponent<BoxCollider2D>();
        return new GroundData() {
            colliderOffset = boxCollider.offset,
            colliderSize = boxCollider.size
        };
    }
    
    // apply the data that needs to be preserved
    void IPersistent.ApplyData(System.Object data) {
        var boxCollider = GetComponent<BoxCollider2D>();
        var groundData = data as GroundData;
        // Throws if data is not GroundData, since the 'as' cast gives null.
        boxCollider.offset = groundData.colliderOffset;
        boxCollider.size = groundData.colliderSize;
    }
}
