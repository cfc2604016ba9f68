// Stand-in for Google Play Games: PlayerStats, named by the vendored IClientImpl only.
namespace GooglePlayGames.BasicApi
{
    public class PlayerStats
    {
    }
}
