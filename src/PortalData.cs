/*
 * Serializable snapshot of a portal's enemy queue, state and rebuild timer.
 */
using System;
using UnityEngine;

[Serializable]
class PortalData
{
    #region Serialized Fields
    public EnemyBlueprint[] spawnQueue;
    public Portal.State state;
    public float rebuildTimeRemaining;
    #endregion
}
