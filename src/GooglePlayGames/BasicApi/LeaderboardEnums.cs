#if !PLATFORM_IOS
namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Specify where the player should start in the leaderboard.
    /// </summary>
    public enum LeaderboardStart
    {
#pragma warning disable 1591

        // Load the page with the top ranks first
        TopScores = 1,

        // Load the page with the player in the middle
        // of the page.
        PlayerCentered = 2,

#pragma warning restore 1591
    }

    public enum LeaderboardTimeSpan
    {
        Daily = 1,
        Weekly = 2,
        AllTime = 3,
    }
}
#endif
