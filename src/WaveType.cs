/*
 * None is zero, so a default-initialized WaveType reads as None.
 */
using UnityEngine;

public enum WaveType {
	None,
	Regular,
	BossWave,
	Kaiju
}
