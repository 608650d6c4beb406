// Stand-in for the GameAnalytics SDK (no analytics service): design events are recorded in a list.
using System.Collections.Generic;

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static readonly List<string> designEvents = new List<string>();

        public static void NewDesignEvent(string eventName)
        {
            designEvents.Add(eventName);
        }
    }
}
