using UnityEngine;


public class VersionSetup
{
	public VersionSetup()
	{
	}
	

	public static string GetBundleVersion()
	{
		TextAsset ta = Resources.Load("version") as TextAsset;
		if (ta == null)
		{
			return "0.1";
		}
		return ta.text;
	}
}
