// Stand-in for the Unity engine: Screen, Resolution, SleepTimeout and SystemInfo (the host may set the values; defaults are plain).
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public struct Resolution
	{
		public int width, height;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static Resolution[] resolutions => new[] { new Resolution { width = width, height = height } };
		/// <summary>
		/// The fullscreen argument is ignored; Unity also switches full-screen mode.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width; Screen.height = height;
		}
	}

	public enum DeviceType { Unknown, Handheld, Console, Desktop }

	public static class SystemInfo
	{
		public static DeviceType deviceType { get; set; } = DeviceType.Desktop;
		public static string deviceModel { get; set; } = "PC";
		public static int systemMemorySize { get; set; } = (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
		public static int processorCount { get; set; } = Environment.ProcessorCount;
		public static string processorType { get; set; } = RuntimeInformation.ProcessArchitecture.ToString();
		public static string operatingSystem { get; set; } = RuntimeInformation.OSDescription;
		public static string graphicsDeviceName { get; set; } = "Null Device";
		public static string graphicsDeviceVendor { get; set; } = "";
		public static int graphicsDeviceVendorID { get; set; }
		public static int graphicsDeviceID { get; set; }
		public static int graphicsMemorySize { get; set; }
		public static int graphicsShaderLevel { get; set; } = 30;
		public static bool supportsShadows { get; set; } = true;
		public static bool supportsImageEffects { get; set; } = true;
		public static bool supportsRenderTextures { get; set; } = true;
		public static bool supportsComputeShaders { get; set; }
		/// <summary>
		/// The format argument is ignored and every format gets the one flag, while Unity answers
		/// for each format separately.
		/// </summary>
		public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => supportsRenderTextures;
	}
}
