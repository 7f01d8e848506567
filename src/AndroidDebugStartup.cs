/*
 * Debug start screen that shows device GPU, memory and CPU count, lets the tester pick a
 * QualityDetection level, and then loads the next scene, either normally or with the static
 * test-mode flag raised. A memory-growth step is also kept in a public static field.
 */
using UnityEngine;

public class AndroidDebugStartup : MonoBehaviour {

	private QualityDetection.OurQualityLevel [] m_qualityValues;
	private int m_currentQualityIndex = 0;

	public static bool runningTestMode = false;

	public static int testMemoryLimitIncrement;
	// Use this for initialization
	void Start () {
		// The enum values come in declaration order, so index 0 is the first declared level. The
		// override flag is raised at once.
		m_qualityValues = (QualityDetection.OurQualityLevel []) System.Enum.GetValues ( typeof (QualityDetection.OurQualityLevel ));
		QualityDetection.androidQualityLevel = m_qualityValues[m_currentQualityIndex];
		QualityDetection.overrideAndroidQualityLevel = true;
	}

	void OnGUI () {

		GUI.TextField (new Rect (20f, 20f, 1000, 100), "GPU : " + SystemInfo.graphicsDeviceName + " , " + SystemInfo.systemMemorySize + "MB, " + SystemInfo.processorCount + " CPUs");
		if (GUI.Button (new Rect (20, 120, 300, 200), QualityDetection.androidQualityLevel.ToString())) {
			// Wraps to 0 after the last level, so repeated presses cycle through every level.
			m_currentQualityIndex = (m_currentQualityIndex + 1) % m_qualityValues.Length;
			QualityDetection.androidQualityLevel = m_qualityValues[m_currentQualityIndex];
		}
		if (GUI.Button (new Rect (20, 320, 300, 200), "START")) {
			// Loads the build index after this one, so this scene must not be last in the build
			// order.
			Application.LoadLevel(Application.loadedLevel + 1);
		}
		if (GUI.Button (new Rect (Screen.width / 2 - 50, Screen.height/2 - 50, 100, 100), "TEST")) {
			runningTestMode = true;
			Application.LoadLevel(Application.loadedLevel + 1);
		}

		if (GUI.Button (new Rect (Screen.width - 320, 320, 300, 200), "growMem : " + (testMemoryLimitIncrement == 0 ? "off" : testMemoryLimitIncrement.ToString () + "MB/sec"))) {
			// Cycles through 0..49; 0 is shown as off.
			testMemoryLimitIncrement = (testMemoryLimitIncrement + 1) % 50;
		}
	}
}
