using UnityEngine;

/**
 * An enum used for autocomplete when accessing Rewired Axis by id.
 */
public class RewiredAxis
{
    public const int Horizontal = 0;
    public const int Pay = 1;
    public const int Gallop = 2;
    public const int Vertical = 3;
    public const int Submit = 4;
    public const int Start = 5;
    public const int Cancel = 6;
    /// <summary>
    /// Ids are not contiguous; 7 to 9 and 12 are skipped.
    /// </summary>
    public const int Debug = 10;
    public const int DebugPause = 11;
    public const int AccelerationZ = 13;
    public const int HorizontalP2 = 14;
    public const int PayP2 = 15;
}
