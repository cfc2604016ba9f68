// ReSharper disable InconsistentNaming
// ReSharper disable UnusedMember.Global
public static class AndroidConstants
{
	public const string achievement_day_xl                                  = "CgkIiOmXl44TEAIQHA";
	public const string achievement_maiden_voyage                           = "CgkIiOmXl44TEAIQHQ";
	/// <summary>
	/// Members are not grouped or sorted by prefix: achievement_, event_ and leaderboard_ entries
	/// are mixed together, so find an entry by its name rather than by its position when adding or
	/// checking one.
	/// </summary>
	public const string event_herostatspeedland4                            = "CgkIiOmXl44TEAIQCw";
	public const string event_herostatspeedland5                            = "CgkIiOmXl44TEAIQDA";
	/// <summary>
	/// Several base names appear under both the event_ and leaderboard_ prefixes, for example
	/// herostatmostdayssurvived here and on the event_ line further down. Each pair holds two
	/// different strings, so the two must not be swapped or merged.
	/// </summary>
	public const string leaderboard_herostatmostdayssurvived                = "CgkIiOmXl44TEAIQNQ";
	public const string achievement_day_lxx                                 = "CgkIiOmXl44TEAIQKg";
	public const string achievement_day_xv                                  = "CgkIiOmXl44TEAIQEQ";
	public const string achievement_day_xx                                  = "CgkIiOmXl44TEAIQEg";
	public const string achievement_day_lxxx                                = "CgkIiOmXl44TEAIQLQ";
	public const string achievement_reef_the_main                           = "CgkIiOmXl44TEAIQIA";
	public const string event_herostatlargeststash                          = "CgkIiOmXl44TEAIQBQ";
	public const string event_startland                                     = "CgkIiOmXl44TEAIQDQ";
	public const string achievement_day_c                                   = "CgkIiOmXl44TEAIQLw";
	public const string leaderboard_startland                               = "CgkIiOmXl44TEAIQOw";
	public const string achievement_crowned                                 = "CgkIiOmXl44TEAIQIw";
	public const string achievement_on_the_tenth_day_we_fought_back         = "CgkIiOmXl44TEAIQGA";
	public const string achievement_day_l                                   = "CgkIiOmXl44TEAIQJA";
	/// <summary>
	/// The numbered speedland entries are scattered: event_ numbers 1 to 3 sit here and 4 and 5 sit
	/// above, and the leaderboard_ counterparts are spread out in the same way.
	/// </summary>
	public const string event_herostatspeedland1                            = "CgkIiOmXl44TEAIQCA";
	public const string event_herostatspeedland2                            = "CgkIiOmXl44TEAIQCQ";
	public const string event_herostatspeedland3                            = "CgkIiOmXl44TEAIQCg";
	public const string achievement_on_the_second_day_i_got_a_gift          = "CgkIiOmXl44TEAIQFw";
	public const string achievement_heraldic_achievement                    = "CgkIiOmXl44TEAIQIQ";
	public const string achievement_for_five_days_i_turned_the_other_cheek  = "CgkIiOmXl44TEAIQKQ";
	public const string achievement_day_v                                   = "CgkIiOmXl44TEAIQDw";
	public const string achievement_day_x                                   = "CgkIiOmXl44TEAIQEA";
	public const string achievement_all_hands_on_deck                       = "CgkIiOmXl44TEAIQJw";
	public const string achievement_stormy_waters                           = "CgkIiOmXl44TEAIQHg";
	public const string achievement_on_the_fourth_day_we_had_a_feast        = "CgkIiOmXl44TEAIQJg";
	public const string achievement_by_the_seventh_day_i_cleared_an_acre    = "CgkIiOmXl44TEAIQGg";
	public const string leaderboard_gameprogress                            = "CgkIiOmXl44TEAIQMQ";
	public const string leaderboard_herostatmonstersdefeated                = "CgkIiOmXl44TEAIQNA";
	/// <summary>
	/// Each value is an opaque string that is passed on unchanged. Copy it exactly, because the
	/// class does no checking and a typo still compiles into a different identifier.
	/// </summary>
	public const string event_gameprogress                                  = "CgkIiOmXl44TEAIQAw";
	public const string achievement_day_xlv                                 = "CgkIiOmXl44TEAIQHw";
	public const string leaderboard_herostatspeedland1                      = "CgkIiOmXl44TEAIQNg";
	public const string achievement_by_the_sixth_day_i_was_rich             = "CgkIiOmXl44TEAIQEw";
	public const string achievement_on_the_eighth_day_i_fumbled             = "CgkIiOmXl44TEAIQKw";
	public const string leaderboard_herostatspeedland4                      = "CgkIiOmXl44TEAIQOQ";
	public const string leaderboard_herostatlargeststash                    = "CgkIiOmXl44TEAIQMw";
	public const string event_herostatmonstersdefeated                      = "CgkIiOmXl44TEAIQBg";
	public const string achievement_day_lx                                  = "CgkIiOmXl44TEAIQKA";
	public const string event_herostatcoinsspent                            = "CgkIiOmXl44TEAIQBA";
	public const string achievement_on_the_third_day_i_lit_a_fire           = "CgkIiOmXl44TEAIQJQ";
	public const string leaderboard_herostatspeedland2                      = "CgkIiOmXl44TEAIQNw";
	public const string achievement_smooth_sailing                          = "CgkIiOmXl44TEAIQIg";
	public const string event_herostatmostdayssurvived                      = "CgkIiOmXl44TEAIQBw";
	public const string leaderboard_herostatspeedland5                      = "CgkIiOmXl44TEAIQOg";
	public const string achievement_birth_of_a_reign                        = "CgkIiOmXl44TEAIQDg";
	public const string achievement_interior_decoration                     = "CgkIiOmXl44TEAIQGQ";
	public const string achievement_day_xxv                                 = "CgkIiOmXl44TEAIQFA";
	public const string achievement_day_xxxv                                = "CgkIiOmXl44TEAIQGw";
	public const string achievement_day_xxx                                 = "CgkIiOmXl44TEAIQFg";
	public const string achievement_on_the_first_day_i_built_an_army        = "CgkIiOmXl44TEAIQFQ";
	public const string achievement_day_xc                                  = "CgkIiOmXl44TEAIQLA";
	public const string leaderboard_herostatcoinsspent                      = "CgkIiOmXl44TEAIQMg";
	public const string achievement_welcome_to_android                      = "CgkIiOmXl44TEAIQMA";
	public const string achievement_on_the_ninth_day_i_first_ran            = "CgkIiOmXl44TEAIQLg";
	/// <summary>
	/// No value is computed or shared between names. Adding an identifier means adding another
	/// const line, and nothing else in the class has to change.
	/// </summary>
	public const string leaderboard_herostatspeedland3                      = "CgkIiOmXl44TEAIQOA";
}
