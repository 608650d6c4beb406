/*
 * Sends log messages as Unity Analytics custom events, adding version, time, user, session and
 * device fields to each.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Cloud.Analytics;

public class UnityAnalyticsLogging: ILogging
{
	public UnityAnalyticsLogging() : base()
	{
		UnityAnalytics.StartSDK("YOUR_UNITY_ANALYTICS_APP_ID");
	}
	public void Log (string message)
	{
		Log (message, new Dictionary<string, object> ());
	}

	public void Log (string message, IDictionary<string, object> content)
	{
		// Add throws if the caller's dictionary already holds one of these keys, and the caller's
		// dictionary is changed in place.
		content.Add ("client_version", LoggingHelper.GetVersion ());
		content.Add ("timestamp", LoggingHelper.GetTimestamp ());
		content.Add ("user_id", LoggingHelper.GetUserId ());
		content.Add ("session_id", LoggingHelper.GetSessionId ());
		content.Add ("device_id", LoggingHelper.GetDeviceId());

        UnityAnalytics.CustomEvent(message, content);
	}

	public void LogView(string viewName) {
		Log("view_loaded", new Dictionary<string, object>() {{"view_name", viewName}});
	}
}
