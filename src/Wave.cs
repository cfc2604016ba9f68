/*
 * Asset describing one enemy wave: a count curve per enemy type, plus flags for spawning on both
 * sides and for marking a boss wave.
 */
using UnityEngine;

public class Wave : ScriptableObject
{

    [Header("Enemy Count")]
    public AnimationCurve numTrolls;
    public AnimationCurve numToughTrolls;
    public AnimationCurve numSquids;
    public AnimationCurve numBosses;
    public AnimationCurve numKillerBosses;

    public bool spawnOnBothSides;

    public bool bossWave;
}
