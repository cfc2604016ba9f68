using UnityEngine;

/// <summary>
/// What dealt a hit. A Damageable is damaged only by the sources it is not immune to, so a source
/// names a kind of attacker: BoulderFriendly comes from the kingdom's catapults, BoulderEnemy from
/// boulders thrown by enemies.
/// </summary>
public enum DamageSource {
	Arrow,
	Bolt,
	BoulderFriendly,
	BoulderEnemy,
	Troll,
	Ogre,
	PlayerSteed
}
