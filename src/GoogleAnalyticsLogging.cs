/*
 * Forwards events and screen views to a Google Analytics tracker, which is built from a Resources
 * prefab on the first call and kept alive across scene loads. Events carry the same metadata keys
 * and the same "{key=value,...}" flattening as the other loggers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class GoogleAnalyticsLogging : ILogging {

    private GoogleAnalyticsV3 googleAnalytics;

    private void Init()
    {
        // Resources.Load returns null when no "GAv3" prefab exists in a Resources folder, and
        // Instantiate then throws.
        GameObject gaPrefab = Resources.Load("GAv3") as GameObject;
        GameObject instance = UnityEngine.Object.Instantiate(gaPrefab) as GameObject;
        // DontDestroyOnLoad keeps the tracker alive across scene changes, so Init runs only while
        // the field is still unset.
        UnityEngine.Object.DontDestroyOnLoad(instance);

        googleAnalytics = instance.GetComponent<GoogleAnalyticsV3>();
        googleAnalytics.androidTrackingCode = "UA-XXXXXXXX-X";
        googleAnalytics.IOSTrackingCode = "UA-XXXXXXXX-X";
        googleAnalytics.otherTrackingCode = "UA-XXXXXXXX-X";
        googleAnalytics.bundleVersion = LoggingHelper.GetVersion();
        googleAnalytics.bundleIdentifier = "com.zentalor.castlesandcannons";
        googleAnalytics.productName = "Castles&Cannons";
        googleAnalytics.sendLaunchEvent = true;
    }

    public void Log (string message)
	{
		Log(message, new Dictionary<string, object>());
	}

	public void Log (string message, IDictionary<string,object> content)
	{
        if (googleAnalytics == null)
        {
            Init();
        }

        // Add throws if the dictionary already holds one of these keys, and the caller's
        // dictionary is changed in place.
        content.Add ("client_version", LoggingHelper.GetVersion ());
		content.Add ("timestamp", LoggingHelper.GetTimestamp ());
		content.Add ("user_id", LoggingHelper.GetUserId ());
		content.Add ("session_id", LoggingHelper.GetSessionId ());
		content.Add ("device_id", LoggingHelper.GetDeviceId ());
		
		string contentString = "{" + string.Join (",", content.Select (kv => kv.Key.ToString () + "=" + kv.Value.ToString ()).ToArray ()) + "}";

        // Sent with category "app_event", the message as the action, the flattened content as the
        // label and a value of 0.
        googleAnalytics.LogEvent("app_event", message, contentString, 0);
	}

	public void LogView (string viewName)
	{
        if (googleAnalytics == null)
        {
            Init();
        }

        // Views are sent as screen hits, with no metadata attached.
        googleAnalytics.LogScreen (viewName);
	}
}
