/*
 * Chooses quality settings once at startup from the device type and memory, and publishes the
 * results through static fields that other components read, such as postSupported in MyTonemap.
 * Start blocks scene loading on DelayedLoadNextScene, and Update counts down three frames before
 * running detection and unblocking with the same key. Desktop, console and unknown devices get
 * quality level 5. Handheld devices get a reduced resolution and a Low or Medium tier chosen by
 * memory unless the tier is overridden.
 */
using UnityEngine;

public class QualityDetection : MonoBehaviour
{
	public enum OurQualityLevel
	{
		Low = 0,
		Medium = 1,
		High = 2,
	}

	static Quality_DeviceGPU DeviceGPU;
	/// <summary>
	/// Replaced by the memory check during detection unless overrideAndroidQualityLevel is true.
	/// </summary>
	public static OurQualityLevel androidQualityLevel = OurQualityLevel.Medium;
	public static bool overrideAndroidQualityLevel = false;

	public static bool useLowMemLevels = false;

	/// <summary>
	/// The defaults are the high-end values; only the handheld Low tier and ForceAllToSame lower
	/// them.
	/// </summary>
	public static bool postSupported = true;
	public static bool enableAdvancedParticles = true;
	public static bool enableMediumParticles = true;
	public static int numAudioVoices = 48;
	public static float shadowFadeDistanceStart = 60f;
	public static float shadowFadeDistanceEnd = 80f;
	public static bool enableIntroVideo = true;

	void ForceAllToSame()
	{
		// With this override I turn everything to the same quality regardless of device.
		QualitySettings.SetQualityLevel(1, true); //low

		// Matches the handheld Low tier except for this shader LOD cap, which the Low tier leaves
		// at 1000.
		Shader.globalMaximumLOD = 300; // old phones
		Application.targetFrameRate = 30;
		DrawingBoard.drawingRezDownsize = 2;
		TestMovePortal.backBufferDownsize = 2;
		postSupported = false;
		enableAdvancedParticles = false;
		numAudioVoices = 20;
		shadowFadeDistanceStart = 25f;
		shadowFadeDistanceEnd = 40f;
		useLowMemLevels = true;
		enableIntroVideo = false;
	}

	void Start()
	{
		// The key must match the one passed to UnblockSceneLoading in Update.
		GetComponent<DelayedLoadNextScene> ().BlockSceneLoading ("QualityDetection");
		// Update decrements first, so detection runs on the third Update; after that the counter
		// goes negative and the equality check is never true again.
		m_framesUntilRunQualityDetection = 3;
	}

	int m_framesUntilRunQualityDetection;
	void Update()
	{
		m_framesUntilRunQualityDetection--;
		if (m_framesUntilRunQualityDetection == 0) {
			RunQualityDetection ();
			GetComponent<DelayedLoadNextScene> ().UnblockSceneLoading ("QualityDetection");
		}
	}

	void RunQualityDetection()
	{
		// Start with something crap, and may increase as we decide
		QualitySettings.SetQualityLevel (0, true);  // set QL to lowest, will increase later
		// Stays Unknown unless the handheld branch finds an exact GPU name match.
		DeviceGPU = Quality_DeviceGPU.Unknown;

		Application.backgroundLoadingPriority = ThreadPriority.Normal;

		Starship.Log("System info for quality setting investigation");
		Starship.Log("SystemInfo.deviceModel          : " + SystemInfo.deviceModel);
		Starship.Log("SystemInfo.operatingSystem      : " + SystemInfo.operatingSystem);
		Starship.Log("SystemInfo.graphicsDeviceVendor : " + SystemInfo.graphicsDeviceVendor);
		Starship.Log("SystemInfo.graphicsDeviceVendorID: " + SystemInfo.graphicsDeviceVendorID);
		Starship.Log("SystemInfo.graphicsDeviceName   : " + SystemInfo.graphicsDeviceName);
		Starship.Log("SystemInfo.graphicsDeviceID     : " + SystemInfo.graphicsDeviceID);
		Starship.Log("SystemInfo.graphicsMemorySize   : " + SystemInfo.graphicsMemorySize);
		Starship.Log("SystemInfo.graphicsShaderLevel  : " + SystemInfo.graphicsShaderLevel);
		Starship.Log("SystemInfo.systemMemorySize     : " + SystemInfo.systemMemorySize);
		Starship.Log("SystemInfo.processorType        :  " + SystemInfo.processorType); 
		Starship.Log("SystemInfo.processorCount       : " + SystemInfo.processorCount);
		Starship.Log("SystemInfo.deviceType          : " + SystemInfo.deviceType);
		Starship.Log("SystemInfo.supportsShadows      : " + SystemInfo.supportsShadows);
		Starship.Log("SystemInfo.supportsImageEffects : " + SystemInfo.supportsImageEffects);

		GameMetrics.AddLogItem("SystemInfo.deviceModel         : " + SystemInfo.deviceModel);
		GameMetrics.AddLogItem("SystemInfo.deviceModel         : " + SystemInfo.deviceModel);
		GameMetrics.AddLogItem("SystemInfo.operatingSystem     : " + SystemInfo.operatingSystem);
		GameMetrics.AddLogItem("SystemInfo.graphicsDeviceVendor: " + SystemInfo.graphicsDeviceVendor);
		GameMetrics.AddLogItem("SystemInfo.graphicsDeviceName  : " + SystemInfo.graphicsDeviceName);
		GameMetrics.AddLogItem("SystemInfo.graphicsShaderLevel : " + SystemInfo.graphicsShaderLevel);
		GameMetrics.AddLogItem("SystemInfo.processorType       : " + SystemInfo.processorType); 
		GameMetrics.AddLogItem("SystemInfo.processorCount      : " + SystemInfo.processorCount);
		GameMetrics.AddLogItem("SystemInfo.graphicsMemorySize  : " + SystemInfo.graphicsMemorySize);
		GameMetrics.AddLogItem("SystemInfo.systemMemorySize    : " + SystemInfo.systemMemorySize);
		GameMetrics.AddLogItem("SystemInfo.supportsShadows     : " + SystemInfo.supportsShadows);
		GameMetrics.AddLogItem("SystemInfo.supportsImageEffects: " + SystemInfo.supportsImageEffects);


		int width = Screen.width;
		int height = Screen.height;

		GameMetrics.AddLogItem("Screen dimensions: " + width + "x" + height);
		Starship.Log("Screen dimensions: " + width + "x" + height);


		// Every path keeps this value of 1000, including the handheld Low tier.
		Shader.globalMaximumLOD = 1000;
		// Covers all four DeviceType values; desktop, console and unknown all end at quality level
		// 5.
		switch (SystemInfo.deviceType)
		{
			case DeviceType.Desktop:
				Starship.Log("Detected Desktop ");
				Shader.globalMaximumLOD = 1000;
				QualitySettings.SetQualityLevel (5, true); //fantastic
				break;

			case DeviceType.Console:
			case DeviceType.Unknown:
				Starship.Log("Detected Console/ Unknown ");
				Starship.Log(" Quality: setting Fantastic for desktop ");
				GameMetrics.AddLogItem("Quality: setting Fantastic for desktop");
				QualitySettings.SetQualityLevel (5, true); //fantastic
				Shader.globalMaximumLOD = 1000;
				break;

			case DeviceType.Handheld:
			{
				int totalMemAndroid = SystemInfo.graphicsMemorySize + SystemInfo.systemMemorySize;

				Starship.Log(" Handheld device");

				// The comparisons are exact and case-sensitive, so any other name string leaves
				// DeviceGPU as Unknown.
				if (SystemInfo.graphicsDeviceName.Equals("PowerVR SGX 530"))
				{
					DeviceGPU = Quality_DeviceGPU.PowerVR;
				}
				else if (SystemInfo.graphicsDeviceName.Equals("Mali-400 MP"))
				{
					DeviceGPU = Quality_DeviceGPU.Mali400;
				}
				else if (SystemInfo.graphicsDeviceName.Equals("Mali-T628"))
				{
					DeviceGPU = Quality_DeviceGPU.Mali628;
				}

				//downsize target resolution for weaker hardware
				int desiredWidth = Mathf.Min(width, 1920) * 3 / 4; 
				int desiredHeight = Mathf.Min(height, 1080) * 3 / 4; 
				desiredWidth = Mathf.Min (desiredWidth, desiredHeight * width / height);
				desiredHeight = desiredWidth * height / width;
				Screen.SetResolution (desiredWidth, desiredHeight, true);
				// Finished setting resolution

				if (!overrideAndroidQualityLevel)
				{
					// systemMemorySize is in megabytes, so devices under about 1.1 GB get the Low
					// tier.
					if (SystemInfo.systemMemorySize < 1100)
						androidQualityLevel = OurQualityLevel.Low;
					else
						androidQualityLevel = OurQualityLevel.Medium;
				}

				switch(androidQualityLevel)
				{
				case OurQualityLevel.Low:
					// Quality index 1 with a 30 fps cap, half-resolution drawing and back buffers,
					// no post effects, fewer audio voices and shorter shadow fade distances.
					QualitySettings.SetQualityLevel (1, true);  // low
					Application.targetFrameRate = 30;
					DrawingBoard.drawingRezDownsize = 2;
					TestMovePortal.backBufferDownsize = 2;
					postSupported = false;
					enableAdvancedParticles = false;
					numAudioVoices = 20;
					shadowFadeDistanceStart = 25f;
					shadowFadeDistanceEnd = 40f;
					useLowMemLevels = true;
					enableIntroVideo = false;
					break;
				case OurQualityLevel.Medium:
					QualitySettings.SetQualityLevel (4, true);  // med
					Shader.globalMaximumLOD = 1000;
					break;
				case OurQualityLevel.High:
					QualitySettings.SetQualityLevel (5, true);  // fantastic
					Shader.globalMaximumLOD = 1000;
					break;
				}


				// Applied only on handheld devices.
				Screen.sleepTimeout = SleepTimeout.NeverSleep;
			}
			break;
		}
	}

}
