/*
 * Pins an object's local z, with a small random jitter, and optionally its local y. When symmetric
 * is set, it also mirrors the x scale so the object faces away from the campfire. Fix runs in
 * Start, and again one frame after the object is re-enabled if it had been disabled.
 */
using UnityEngine;
using System.Collections;

public class FixedTransform : MonoBehaviour
{
    public float z;
    public bool fixZ = true;
    public float randomOffsetRange = 0.01f;

    public bool fixY;
    public float y;

    public bool symmetric;
    public bool flipped;

    // Keep track of when we need a fix on OnEnable.
    bool _fixOnEnable;

    void Start()
    {
        Fix();
    }

    // Useful when we turn it off and back on again
    void OnEnable()
    {
        if (_fixOnEnable)
        {
            StartCoroutine(FixNextFrame());
        }
    }

    IEnumerator FixNextFrame()
    {
        yield return null;
        Fix();
    }

    void OnDisable()
    {
        _fixOnEnable = true;
    }

    public void Fix()
    {
        _fixOnEnable = false;
        if (symmetric)
        {
            float campfireX = 0;
            if (Managers.kingdom != null)
            {
                campfireX = Managers.kingdom.campfirePosition;
            }
            // Objects to the right of the campfire get an x scale of 1, and all others get -1,
            // including one exactly at the campfire. flipped reverses this; x = 3 with the
            // campfire at 0 gives 1, or -1 when flipped.
            float facing = transform.localPosition.x > campfireX ? 1 : -1;
            if (flipped)
            {
                facing *= -1;
            }
            transform.localScale = new Vector3(facing, 1, 1);
        }
        Vector3 lp = transform.localPosition;
        if (fixZ)
        {
            lp.z = z;
            // The jitter lies between 0 and randomOffsetRange, so each call to Fix can move z
            // slightly.
            lp.z += Random.value * randomOffsetRange;
        }
        if (fixY)
        {
            lp.y = y;
        }
        transform.localPosition = lp;
    }
}
