// Stand-in for Google Play Games: the saved-game client while nobody is signed in; every request fails.
using System;

namespace GooglePlayGames.BasicApi.SavedGame
{
    internal class SignedOutSavedGameClient : ISavedGameClient
    {
        public void OpenWithAutomaticConflictResolution(string filename, Enum source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            callback(SavedGameRequestStatus.AuthenticationError, null);
        }

        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
        {
            completedCallback(SavedGameRequestStatus.AuthenticationError, null);
        }

        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            callback(SavedGameRequestStatus.AuthenticationError, null);
        }

        /// <summary>
        /// This does nothing, unlike the real client, which removes the saved game.
        /// </summary>
        public void Delete(ISavedGameMetadata metadata)
        {
        }
    }
}
