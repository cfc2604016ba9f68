// Stand-in for the Google Play services bindings: Status, named by the vendored Com.Google.Android.Gms files only.
namespace Com.Google.Android.Gms.Common.Api
{
    public class Status
    {
    }
}
