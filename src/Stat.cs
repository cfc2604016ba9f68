/*
 * Lists the statistic keys, numbered from zero in declaration order, plus six comparison kinds;
 * inserting a member in the middle shifts the number of every later member.
 */
using UnityEngine;

public enum Stat {
	Day,
	Archers,
	Beggars,
	Farmers,
	Knights,
	Peasants,
	Trolls,
	Workers,
	HuntedDeers,
	KilledEnemies,
	DestroyedPortals,
	ClearedLand,
	FreeWallBuilt,
	LitFire,
	Galloped,
	CoinDroppedOnGround,
	CoinFellOut,
	Won,
	NumberOfGamesStarted,
	GameProgress,
	Reign,
	Land,
	BiggestStash,
	CoinsSpent,
	FastestEscapeLandOne,
	FastestEscapeLandTwo,
	FastestEscapeLandThree,
	FastestEscapeLandFour,
	FastestEscapeLandFive,
	IntroDone,
	BowsBought,
	HammersBought,
	WallsBuilt,
	BestScore
}

public enum StatComparison {
	Greater,
	LessThan,
	Equal,
	GreaterOrEqual,
	LessThanOrEqual,
	NotEqual
}
