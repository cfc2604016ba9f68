/*
 * Holds per-level tuning: season timing, minimum width, economy multipliers and per-group block
 * count limits. GetCount builds a lookup from groupCounts on its first call and caches it, so
 * later edits to the list are not seen. A group listed twice makes Add throw, and an unlisted
 * group makes the lookup throw.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LevelGroupCount
{
    public LevelBlockGroup group;
    public IntRange count;
}

[CreateAssetMenu]
public class LevelConfig : ScriptableObject
{
    [Header("Seasons")]
    [Range(2f, 3f)]
    public float seasonChangeDays = 3f;
    public IntRange autumnStart;
    public IntRange winterStart;

    [Header("Level Layout")]
    public int minLevelWidth = 400;

    [Header("Multipliers")]
    public int startingCoins;
    public float waveTimedMultiplier;
    public IntRange waveMultiplierTimeframe;
    public float incomeMultiplier;
    public int freeBoatParts;
    public float waveBoatMultiplier;

    public bool forceAllUnlocks;

    public List<LevelGroupCount> groupCounts;

    Dictionary<int, IntRange> _counts;

    public IntRange GetCount(LevelBlockGroup group)
    {
        if (_counts == null)
        {
            _counts = new Dictionary<int, IntRange>();
            for (int i = 0; i < groupCounts.Count; i++)
            {
                _counts.Add((int)groupCounts[i].group, groupCounts[i].count);
            }
        }

        return _counts[(int)group];
    }
}
