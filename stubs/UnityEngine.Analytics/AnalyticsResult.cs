// Stand-in for the Unity engine: AnalyticsResult, the outcome of an analytics call.
namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok,
        NotInitialized,
        AnalyticsDisabled
    }
}
