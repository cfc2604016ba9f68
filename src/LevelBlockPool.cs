/*
 * Min and max counts per Land; a land past the end of countPerLand reuses its last entry, so with
 * two entries land 5 reads index 1.
 */
using UnityEngine;

public class LevelBlockPool : MonoBehaviour
{
    public IntRange[] countPerLand = { new IntRange(1, 1) };
    public int MinCount(Land land)
    {
        return countPerLand[Mathf.Min((int)land, countPerLand.Length - 1)].min;
    }

    public int MaxCount(Land land)
    {
        return countPerLand[Mathf.Min((int)land, countPerLand.Length - 1)].max;
    }

    public int currentCount { get; set; }
}
