// Stand-in for the Unity engine: GameCenterPlatform, the Game Center banner switch (does nothing).
namespace UnityEngine.SocialPlatforms.GameCenter
{
    public class GameCenterPlatform
    {
        public static void ShowDefaultAchievementCompletionBanner(bool value)
        {
        }
    }
}
