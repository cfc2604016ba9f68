public enum GlyphAction {
	/// <summary>
	/// Begin is 3 and Run 4, both pinned. SkipIntro is 5 and PayAlt is 6.
	/// </summary>
	Move, Throw, Pay, Begin = 3, Run = 4, SkipIntro, PayAlt
}
