using UnityEngine;

/// <summary>
/// All hint keys should be added here.
/// </summary>
public enum Hint {
	/// <summary>
	/// Values are implicit, ending with GetAnotherArcher at 11. Add new hints at the end to keep
	/// existing numbers.
	/// </summary>
	LightFire,
	PromoteBeggar,
	BuyBow,
	BuyHammer,
	Run,
	BuildWall,
	RecruitAnotherBeggar,
	Introduction,
	FinalHint,
	Move,
	SkipIntro,
	GetAnotherArcher
}
