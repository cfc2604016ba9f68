// Stand-in for Google Play Games: TokenClient, named by the vendored IClientImpl only.
namespace GooglePlayGames
{
    public interface TokenClient
    {
    }
}
