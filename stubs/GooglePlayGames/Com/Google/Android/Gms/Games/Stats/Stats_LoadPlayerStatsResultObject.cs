// Stand-in for the Google Play services bindings: Stats_LoadPlayerStatsResultObject, named by the vendored Com.Google.Android.Gms files only.
namespace Com.Google.Android.Gms.Games.Stats
{
    public class Stats_LoadPlayerStatsResultObject
    {
    }
}
