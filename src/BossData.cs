/*
 * Serializable save record with a single flag, hasReachedCenter.
 */
using System;

[Serializable]
internal class BossData {
    public bool hasReachedCenter;
}
