/*
 * Serializable list of Stat keys paired with float values, stored in fields k and v.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class StatsData
{
    public List<StatPair> pairs;
}

[System.Serializable]
public class StatPair
{
    public Stat k;
    public float v;

    public StatPair(Stat key, float value)
    {
        k = key;
        v = value;
    }
}
