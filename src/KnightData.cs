/*
 * Serializable snapshot of a knight's side, rank, state and shield shop.
 */
using System;

[Serializable]
class KnightData
{
    public Side side;
    public int rank;
    public int state;
    public PersistentObjectLink shieldShop;
}
