// Stand-in for Google Play Games: ISavedGameMetadata, the handle of an open saved game.
namespace GooglePlayGames.BasicApi.SavedGame
{
    public interface ISavedGameMetadata
    {
    }
}
