/*
 * Sends each message to GameAnalytics as one design event. The event name is the message, then a
 * colon, then the content flattened to "{key=value,...}" after standard metadata keys are added.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using GameAnalyticsSDK;

public class GameAnalyticsLogging : ILogging {

	public void Log (string message)
	{
		Log(message, new Dictionary<string, object>());
	}

	public void Log (string message, IDictionary<string,object> content)
	{
		// Add throws if the dictionary already holds one of these keys, and the caller's
		// dictionary is changed in place. A null value would make ToString throw.
		content.Add ("client_version", LoggingHelper.GetVersion ());
		content.Add ("timestamp", LoggingHelper.GetTimestamp ());
		content.Add ("user_id", LoggingHelper.GetUserId ());
		content.Add ("session_id", LoggingHelper.GetSessionId ());
		content.Add ("device_id", LoggingHelper.GetDeviceId ());
		
		string contentString = "{" + string.Join (",", content.Select (kv => kv.Key.ToString () + "=" + kv.Value.ToString ()).ToArray ()) + "}";

		GameAnalytics.NewDesignEvent(message + ":" + contentString);
	}

	public void LogView (string viewName)
	{
		Log ("view_loaded", new Dictionary<string,object>(){{"view_name", viewName}});
	}
}
