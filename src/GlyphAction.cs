public enum GlyphAction {
	/// <summary>
	/// Run is pinned to 4, so no member has 3. SkipIntro is 5 and PayAlt is 6.
	/// </summary>
	Move, Throw, Pay, Run = 4, SkipIntro, PayAlt
}
