/// <summary>
/// Thirteen unlockables with implicit values 0 to 12 in declaration order.
/// </summary>
public enum Unlockable {
	StatueArcher,
	StatueWorker,
	StatueFarmer,
	StatueKnight,
	Meadow,
	Grave,
	Cave,
	Waterfall,
	Sakura,
	Dog,
	HermitBallista,
	HermitBaker,
	HermitKnight
}
