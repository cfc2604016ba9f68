// Stand-in for the Unity engine: Analytics, custom events that are never sent.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            return AnalyticsResult.AnalyticsDisabled;
        }
    }
}
