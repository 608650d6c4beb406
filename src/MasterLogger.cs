/*
 * Sends each call on to three loggers in turn. It catches any exception and logs it as a warning,
 * so one failing logger does not stop the rest.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MasterLogger : ILogging {
	private static readonly List<ILogging> loggers = new List<ILogging>() {new UnityAnalyticsLogging(), new GameAnalyticsLogging(), new PinkertonLoggerWrapper()};

	public void Log (string message)
	{
		Log(message, null);
	}

	public void Log (string message, IDictionary<string, object> content)
	{
		loggers.ForEach((x) => {
			try
			{
				// Each logger gets its own copy of the content because loggers add metadata with
				// Add. A shared dictionary would throw on the second logger's duplicate keys and
				// would change the caller's dictionary.
				x.Log(message, content == null ? new Dictionary<string, object>() : new Dictionary<string, object>(content));
			}
			catch(System.Exception e)
			{
				Debug.LogWarning(e.Message);
			}
		});
	}

	public void LogView (string viewName)
	{
	    loggers.ForEach((x) => {
			try
			{
				x.LogView(viewName);
			}
			catch(System.Exception e)
			{
				Debug.LogWarning(e.Message);
			}
		});
	}
}
