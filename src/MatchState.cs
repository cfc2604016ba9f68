/// <summary>
/// HasSymbolAndMatch equals 3, the bitwise OR of HasSymbol (1) and HasMatch (2); no member has the
/// value zero.
/// </summary>
internal enum MatchState {
	HasSymbol = 1,
	HasMatch = 2,
	HasSymbolAndMatch = 3
}
