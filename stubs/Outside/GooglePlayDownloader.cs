// Stand-in for the Google Play expansion-file downloader (no Google Play): the expansion file is present, nothing to fetch.
using System.IO;
using UnityEngine;

public static class GooglePlayDownloader
{
    public static string GetExpansionFilePath()
    {
        return Path.Combine(Application.persistentDataPath, "obb");
    }

    public static string GetMainOBBPath(string expansionFilePath)
    {
        if (expansionFilePath == null)
            return null;
        return Path.Combine(expansionFilePath, "main.obb");
    }

    public static void FetchOBB()
    {
    }
}
