// Stand-in for Google Play Games: CommonStatusCodes, named by the vendored IClientImpl only.
namespace GooglePlayGames.BasicApi
{
    public enum CommonStatusCodes
    {
    }
}
