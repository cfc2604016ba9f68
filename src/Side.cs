/*
 * Left is -1 and Right is 1, so a side can act as a direction sign; zero matches no member.
 */
using UnityEngine;

public enum Side {
	Left = -1,
	Right = 1
}
