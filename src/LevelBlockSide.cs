/*
 * Four level-block placement sides, valued 0 to 3 in order.
 */
using UnityEngine;

public enum LevelBlockSide {
	Any, Left, Right, Distribute
}
