// Stand-in for the Unity engine: IUserProfile, a social platform user.
namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }
}
