/*
 * A serializable min/max pair whose Random method draws a value between min and max using Unity's
 * Random.Range.
 */
using System;
using UnityEngine;

[Serializable]
public struct FloatRange
{
    public float min;
    public float max;

    public FloatRange(float min, float max)
    {
        this.min = min;
        this.max = max;
    }

    public float Random()
    {
        return UnityEngine.Random.Range(min, max);
    }
}
