/*
 * Holds a rectangle relative to its transform and projects it as trigger BoxCollider2Ds, one child
 * object for each layer in the mask, created in Awake. SetRegion moves the transform to the centre
 * of the new rectangle and keeps the local region centred on the origin, resizing every projection
 * collider. GetRegion returns the rectangle offset by the world position, mirrored when the x
 * scale is negative.
 */
using System.Collections.Generic;
using UnityEngine;

public class GAPS : MonoBehaviour
{
    public Color editorColor = Color.magenta;
    public LayerMask layer;

    private List<GameObject> _projections;

    public Rect region;

    void Awake()
    {
        _projections = new List<GameObject>();
        // Checks all 32 layer bits of the mask, creating one projection per set bit.
        for (int i = 0; i < 32; i++)
        {
            if ((1 << i & layer) != 0)
            {
                GameObject projection = new GameObject();
                projection.transform.parent = transform;
                projection.transform.localPosition = Vector3.zero;
                projection.layer = i;
                projection.name = transform.name + " - " + LayerMask.LayerToName(i);
                BoxCollider2D col = projection.AddComponent<BoxCollider2D>();
                col.size = region.size;
                // The offset puts each collider's centre at the region's centre.
                col.offset = region.position + region.size / 2;
                col.isTrigger = true;
                _projections.Add(projection);
            }
        }
    }

    public Rect GetRegion()
    {
        Rect r = region;
        if (transform.localScale.x < 0)
        {
            Vector2 position = r.position;
            // Mirrors the rectangle about the origin: x 0 with width 2 at scale -1 becomes x -2,
            // spanning -2 to 0 instead of 0 to 2. The size is never scaled.
            position.x = position.x * transform.localScale.x + transform.localScale.x * r.width;
            r.position = position;
        }
        r.position = r.position + (Vector2)transform.position;
        return r;
    }

    public void SetRegion(Rect newRegion)
    {
        // A new region (2, 0, 4, 2) gives a local position of (4, 1) with z set to 0, and a local
        // region of (-2, -1, 4, 2).
        transform.localPosition = newRegion.position + newRegion.size / 2;
        region.position = -newRegion.size / 2;
        region.size = newRegion.size;
        if (_projections != null)
        {
            foreach (GameObject go in _projections)
            {
                if (go != null)
                {
                    // The offset returns to the centre, where the region now is.
                    BoxCollider2D col = go.GetComponent<Collider2D>() as BoxCollider2D;
                    col.size = region.size;
                    col.offset = region.position + region.size / 2;
                }
            }
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = editorColor;
        Rect r = GetRegion();
        Gizmos.DrawCube(r.center, r.size);
    }
}
