// Stand-in for the Unity engine: Time, advanced by a fixed step per frame.
namespace UnityEngine
{
	public static class Time
	{
		static float s_time, s_unscaled;
		internal static float s_levelLoadTime, s_fixedTime;
		internal static bool s_inFixedStep;
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float time => s_time;
		public static float deltaTime => s_inFixedStep ? fixedDeltaTime : EngineHost.FrameStep * timeScale;
		public static float unscaledTime => s_unscaled;
		public static float unscaledDeltaTime => EngineHost.FrameStep;
		/// <summary>
		/// Advances only by the fixed frame step, like unscaledTime, whereas Unity reads the real
		/// clock.
		/// </summary>
		public static float realtimeSinceStartup => s_unscaled;
		public static float timeSinceLevelLoad => s_time - s_levelLoadTime;
		public static int frameCount { get; private set; }

		internal static void EndFrame()
		{
			s_time += deltaTime;
			s_unscaled += EngineHost.FrameStep;
			frameCount++;
		}
		internal static void Reset()
		{
			s_time = s_unscaled = s_levelLoadTime = s_fixedTime = 0f;
			frameCount = 0;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
		}
	}
}
