// Stand-in for the Unity engine: Application (scene loading by name or build index, paths, platform answers).
using System;
using System.IO;

namespace UnityEngine
{
	public delegate void LogCallback(string condition, string stackTrace, LogType type);
	public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork = 2 }

	public static class Application
	{
		internal static LogCallback s_logCallback;

		public static int loadedLevel => Engine.s_loadedLevel;
		public static string loadedLevelName => Engine.s_loadedLevelName;
		public static string persistentDataPath { get { Directory.CreateDirectory(EngineHost.PersistentDataPath); return EngineHost.PersistentDataPath; } }
		public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
		public static int targetFrameRate { get; set; } = -1;
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
		public static NetworkReachability internetReachability { get; internal set; }

		static int Index(string name) => Engine.s_scenes.FindIndex(s => s.name == name);
		public static bool CanStreamedLevelBeLoaded(string levelName) => Index(levelName) >= 0;
		public static void LoadLevel(int index) => Engine.RequestLoad(index, false, new AsyncOperation());
		public static void LoadLevel(string name) => LoadLevel(Index(name));
		public static void LoadLevelAdditive(string name) => Engine.RequestLoad(Index(name), true, new AsyncOperation(), name);
		public static AsyncOperation LoadLevelAsync(int index) { var op = new AsyncOperation(); Engine.RequestLoad(index, false, op); return op; }
		public static AsyncOperation LoadLevelAsync(string name) => LoadLevelAsync(Index(name));

		public static void RegisterLogCallback(LogCallback handler) => s_logCallback = handler;
		/// <summary>
		/// Only logs the URL here; Unity opens it in the system browser.
		/// </summary>
		public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
		/// <summary>
		/// Only logs here; Unity writes a screenshot image to the file.
		/// </summary>
		public static void CaptureScreenshot(string filename) => Debug.Log("CaptureScreenshot: " + filename);
	}
}
