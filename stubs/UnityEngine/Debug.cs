// Stand-in for the Unity engine: Debug (log to the console) and the engine's log callback.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static bool isDebugBuild => true;
		public static bool developerConsoleVisible { get; set; }

		[ThreadStatic] static bool s_inCallback;
		internal static void Write(LogType type, object message, string stackTrace = "")
		{
			string text = message?.ToString() ?? "Null";
			Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
			if (s_inCallback || Application.s_logCallback == null) return;
			s_inCallback = true;
			try { Application.s_logCallback(text, stackTrace, type); }
			finally { s_inCallback = false; }
		}
		public static void Log(object message) => Write(LogType.Log, message);
		public static void Log(object message, Object context) => Write(LogType.Log, message);
		public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
		public static void LogWarning(object message) => Write(LogType.Warning, message);
		public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
		public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
		public static void LogError(object message) => Write(LogType.Error, message);
		public static void LogError(object message, Object context) => Write(LogType.Error, message);
		public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
		public static void LogException(Exception exception)
		{
			string stack = exception.StackTrace ?? "";
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message + " " + stack.Split('\n')[0].Trim(), stack);
		}
		public static void LogException(Exception exception, Object context) => LogException(exception);
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
		public static void Break() => Write(LogType.Log, "Debug.Break");
		public static void DebugBreak() { }
	}
}
