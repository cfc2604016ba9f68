// Stand-in for the Google Play services bindings: PlayerStats, named by the vendored Com.Google.Android.Gms files only.
namespace Com.Google.Android.Gms.Games.Stats
{
    public class PlayerStats
    {
    }
}
