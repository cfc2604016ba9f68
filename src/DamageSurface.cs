/*
 * Four damage surface kinds, numbered 0 to 3 in declaration order.
 */
using UnityEngine;

public enum DamageSurface {
	Generic, Armored, Structure, Huge
}
