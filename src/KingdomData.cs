/*
 * Serializable record of a kingdom's coat of arms, stone-building unlock, safety flag and dropped
 * crown link.
 */
using System;
using UnityEngine;

[Serializable]
internal class KingdomData
{
    public CoatOfArms coatOfArms;

    public bool stoneBuildingUnlocked;

    public bool isSafe;

    public PersistentObjectLink droppedCrown;
}
