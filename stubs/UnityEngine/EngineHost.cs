// Stand-in for the Unity engine: the host's side (scenes in build order, frames, time step, paths, input).
using System;
using System.IO;

namespace UnityEngine
{
	public static class EngineHost
	{
		public static float FrameStep = 1f / 30f;
		public static string PersistentDataPath = Path.Combine(AppContext.BaseDirectory, "PersistentData");
		public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static bool QuitRequested => Engine.s_quit;

		public static NetworkReachability InternetReachability { get => Application.internetReachability; set => Application.internetReachability = value; }
		public static void Reset() => Engine.Reset();
		public static void RegisterScene(string name, Action build) => Engine.s_scenes.Add((name, build));
		public static void RunFrame() => Engine.RunFrame();
		public static void RunFrames(int n) { for (int i = 0; i < n; i++) Engine.RunFrame(); }
		public static void SetTouches(params Touch[] touches) => Input.SetTouches(touches);
		public static void SetMouse(Vector3 position, params bool[] buttons) => Input.SetMouse(position, buttons);
		public static void SetKey(KeyCode key, bool down) => Input.SetKey(key, down);
		public static void ApplicationPause(bool paused) => Engine.Broadcast("OnApplicationPause", paused, true);
		public static void ApplicationQuit() => Engine.SendQuit();
	}
}
