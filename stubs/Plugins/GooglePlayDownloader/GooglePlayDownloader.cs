// Stand-in for the Google Play expansion-file (OBB) downloader plugin: no Android device and no store here, so no expansion file is found and a fetch is refused.
public static class GooglePlayDownloader
{
	public static bool RunningOnAndroid()
	{
		return false;
	}

	public static string GetExpansionFilePath()
	{
		return System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "obb");
	}

	public static string GetMainOBBPath(string expansionFilePath)
	{
		return null;
	}

	public static bool FetchOBB()
	{
		return false;
	}
}
