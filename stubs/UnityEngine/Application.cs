// Stand-in for the Unity engine: Application (scene loading by name or build index, paths, platform answers).
using System;
using System.IO;

namespace UnityEngine
{
	public delegate void LogCallback(string condition, string stackTrace, LogType type);
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		internal static LogCallback s_logCallback;

		public static int loadedLevel => Engine.s_loadedLevel;
		public static string loadedLevelName => Engine.s_loadedLevelName;
		public static int levelCount => Engine.s_scenes.Count;
		public static bool isLoadingLevel => Engine.s_loads.Count > 0;
		public static string persistentDataPath { get { Directory.CreateDirectory(EngineHost.PersistentDataPath); return EngineHost.PersistentDataPath; } }
		public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
		public static string temporaryCachePath => Path.GetTempPath();
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static bool isEditor => false;
		public static bool isMobilePlatform => false;
		public static bool isPlaying => true;
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
		public static NetworkReachability internetReachability => NetworkReachability.NotReachable;
		public static string unityVersion => "5.4.0f3";
		public static string version => "1.0";
		public static string bundleIdentifier => "";

		static int Index(string name) => Engine.s_scenes.FindIndex(s => s.name == name);
		public static bool CanStreamedLevelBeLoaded(int levelIndex) => levelIndex >= 0 && levelIndex < levelCount;
		public static bool CanStreamedLevelBeLoaded(string levelName) => Index(levelName) >= 0;
		public static void LoadLevel(int index) => Engine.RequestLoad(index, false, new AsyncOperation());
		public static void LoadLevel(string name) => LoadLevel(Index(name));
		public static void LoadLevelAdditive(int index) => Engine.RequestLoad(index, true, new AsyncOperation());
		public static void LoadLevelAdditive(string name) => LoadLevelAdditive(Index(name));
		public static AsyncOperation LoadLevelAsync(int index) { var op = new AsyncOperation(); Engine.RequestLoad(index, false, op); return op; }
		public static AsyncOperation LoadLevelAsync(string name) => LoadLevelAsync(Index(name));
		public static AsyncOperation LoadLevelAdditiveAsync(int index) { var op = new AsyncOperation(); Engine.RequestLoad(index, true, op); return op; }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) => LoadLevelAdditiveAsync(Index(name));

		public static void RegisterLogCallback(LogCallback handler) => s_logCallback = handler;
		public static void RegisterLogCallbackThreaded(LogCallback handler) => s_logCallback = handler;
		public static void Quit() => Engine.s_quit = true;
		public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
		public static void CaptureScreenshot(string filename) => Debug.Log("CaptureScreenshot: " + filename);
		public static void CaptureScreenshot(string filename, int superSize) => CaptureScreenshot(filename);
	}
}
