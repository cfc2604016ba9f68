using System;

/**
 * Mangonel, a payable that creates enemy defensive structures
 */
[Serializable]
internal class CatapultData
{
    /// <summary>
    /// Saved catapult side and state.
    /// </summary>
    public Side side;
    public Catapult.State state;
}
