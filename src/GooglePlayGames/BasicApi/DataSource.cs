#if !PLATFORM_IOS
namespace GooglePlayGames.BasicApi
{
    public enum DataSource
    {
        ReadCacheOrNetwork, ReadNetworkOnly
    }
}
#endif
