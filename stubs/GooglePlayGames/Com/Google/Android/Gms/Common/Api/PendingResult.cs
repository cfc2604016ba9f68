// Stand-in for the Google Play services bindings: PendingResult<R>, without the Result constraint (Result is declared in src).
namespace Com.Google.Android.Gms.Common.Api
{
    public class PendingResult<R>
    {
    }
}
