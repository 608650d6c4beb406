// Stand-in for the Unity engine: UnityEngine.Cloud.Analytics (records events), UnityEngine.Assertions and UnityEngine.SocialPlatforms (not the engine; nothing is sent).
using System.Collections.Generic;

namespace UnityEngine.Cloud.Analytics
{
    public static class UnityAnalytics
    {
        // Stand-in additions so that tests can see what was started and sent.
        public static string appId;
        public static readonly List<KeyValuePair<string, Dictionary<string, object>>> events = new List<KeyValuePair<string, Dictionary<string, object>>>();

        public static void StartSDK(string appId) { UnityAnalytics.appId = appId; }

        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            events.Add(new KeyValuePair<string, Dictionary<string, object>>(customEventName, eventData == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventData)));
        }
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}

namespace UnityEngine.SocialPlatforms
{
    // Named by a using directive only; nothing of it is called.
    public interface ISocialPlatform { }
}
