// Stand-in for Google Play Games: PlayGamesPlatform; nobody is signed in, so its saved-game client reports failure.
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static PlayGamesPlatform _instance;

        private readonly ISavedGameClient _savedGame = new SignedOutSavedGameClient();

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new PlayGamesPlatform();
                return _instance;
            }
        }

        public ISavedGameClient SavedGame
        {
            get { return _savedGame; }
        }

        /// <summary>
        /// The configuration is ignored here, unlike the real method.
        /// </summary>
        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            _instance = new PlayGamesPlatform();
        }

        /// <summary>
        /// Unlike the real Activate, this does not set Social.Active.
        /// </summary>
        public static PlayGamesPlatform Activate()
        {
            return Instance;
        }
    }
}
