/*
 * Supplies the metadata that the loggers attach to events: it caches the bundle version and a
 * per-session GUID. It also holds the global Logger, which InitLogger sets to a MasterLogger.
 */
using UnityEngine;
using System;

public static class LoggingHelper
{
	private static string version = string.Empty;
	private static string sessionId = string.Empty;

	public static string GetVersion()
	{
		if (version == string.Empty)
		{
			version = VersionSetup.GetBundleVersion();
		}
		return version;
	}

	public static string GetSessionId()
	{
		// A new GUID is made lazily after each ClearSessionId, which starts a new session id.
		if (sessionId == string.Empty)
		{
			sessionId = System.Guid.NewGuid().ToString();
		}
		return sessionId;
	}

	public static void ClearSessionId()
	{
		sessionId = string.Empty;
	}

	public static long GetUserId()
	{
		return ClientConfig.uid;
	}

	public static string GetDeviceId()
	{
		return SystemInfo.deviceUniqueIdentifier;
	}

	public static double GetTimestamp()
	{
		return Helper.GetTimestamp();
	}

	public static ILogging Logger;

	public static void InitLogger()
	{
		Logger = new MasterLogger ();
	}
}
