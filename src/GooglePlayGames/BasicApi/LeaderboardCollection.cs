#if (UNITY_ANDROID || UNITY_IPHONE)
namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// What kind of leaderboard we want to view.
    /// </summary>
    public enum LeaderboardCollection
    {
#pragma warning disable 1591

        // Sorted by maximum ever score attained.
        Public = 1,  // UNMANAGED

        // Leaderboard is sorted by the latest score of players in their social circle.
        Social = 2,  // UNMANAGED

#pragma warning restore 1591
    }
}
#endif
