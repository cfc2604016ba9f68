using UnityEngine;

/// <summary>
/// What dealt a hit. A Damageable is damaged only by the sources it is not immune to, so a source
/// names a kind of attacker.
/// </summary>
public enum DamageSource {
	Arrow,
	Bolt,
	Boulder,
	Catapult,
	BoulderFriendly,
	BoulderEnemy,
	Troll,
	Ogre,
	PlayerSteed
}
