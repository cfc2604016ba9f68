/*
 * Serializable link between a tower, a knight and a guard side.
 */
using UnityEngine;
using System;

[Serializable]
class ArcherData {
    public PersistentObjectLink tower;
    public PersistentObjectLink knight;
    public Side guardSide;
}
