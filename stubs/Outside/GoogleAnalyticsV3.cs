// Stand-in for the Google Analytics V3 plugin (no analytics service): events and screens are recorded in lists.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour
{
    public struct LoggedEvent
    {
        public string category;
        public string action;
        public string label;
        public long value;
    }

    public static readonly List<LoggedEvent> loggedEvents = new List<LoggedEvent>();
    public static readonly List<string> loggedScreens = new List<string>();

    public string androidTrackingCode;
    public string IOSTrackingCode;
    public string otherTrackingCode;
    public string productName;
    public string bundleIdentifier;
    public string bundleVersion;
    public bool sendLaunchEvent;

    /// <summary>
    /// Only adds to loggedEvents; the plugin sends the event to Google Analytics.
    /// </summary>
    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
    {
        loggedEvents.Add(new LoggedEvent { category = eventCategory, action = eventAction, label = eventLabel, value = value });
    }

    public void LogScreen(string title)
    {
        loggedScreens.Add(title);
    }
}
