// Stand-in for the Unity engine: Debug (log to the console) and the engine's log callback.
using System;

namespace UnityEngine
{
	public static class Debug
	{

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
		public static void LogError(object message) => Write(LogType.Error, message);
		public static void LogException(Exception exception)
		{
			string stack = exception.StackTrace ?? "";
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message + " " + stack.Split('\n')[0].Trim(), stack);
		}
		/// <summary>
		/// Only logs here, and DebugBreak below does nothing; Unity pauses the editor.
		/// </summary>
		public static void Break() => Write(LogType.Log, "Debug.Break");
		public static void DebugBreak() { }
	}
}
