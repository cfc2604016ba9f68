/*
 * Seven enemy kinds with implicit values 0 to 6; reordering them changes their numeric values.
 */
using UnityEngine;

public enum EnemyType {
	TrollWeak,
	TrollMedium,
	ToughTroll,
	Ogre,
	Squid,
	Boss,
	KillerBoss
}
