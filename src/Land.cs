/*
 * Five lands numbered 0 to 4, so Land.One has the value zero.
 */
using UnityEngine;

public enum Land {
	One,
	Two,
	Three,
	Four,
	Five
}
