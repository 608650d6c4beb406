/*
 * Returns the text of the version resource, or 0.1 when it is missing.
 */
using UnityEngine;


public class VersionSetup
{
	public VersionSetup()
	{
	}
	

	public static string GetBundleVersion()
	{
		TextAsset versionAsset = Resources.Load("version") as TextAsset;
		if (versionAsset == null)
		{
			return "0.1";
		}
		return versionAsset.text;
	}
}
