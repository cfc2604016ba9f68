// Stand-in for Google Play Games: SavedGameRequestStatus.
namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum SavedGameRequestStatus
    {
        Success = 1,
        AuthenticationError = -3,
    }
}
