// Stand-in for Google Play Games: SavedGameMetadataUpdate and its Builder.
using System;

namespace GooglePlayGames.BasicApi.SavedGame
{
    public struct SavedGameMetadataUpdate
    {
        public class Builder
        {
            /// <summary>
            /// Unlike the real builder, these With methods discard the values passed to them.
            /// </summary>
            public Builder WithUpdatedPlayedTime(TimeSpan newPlayedTime)
            {
                return this;
            }

            public Builder WithUpdatedDescription(string description)
            {
                return this;
            }

            public Builder WithUpdatedPngCoverImage(byte[] newPngCoverImage)
            {
                return this;
            }

            public SavedGameMetadataUpdate Build()
            {
                return new SavedGameMetadataUpdate();
            }
        }
    }
}
