/*
 * Sets how long the screen may stay on without input; Start turns sleep off, and the static
 * methods switch between never sleeping, the system setting and fixed 60-second timeouts.
 */
using UnityEngine;

public class SleepSettings : MonoBehaviour {

	private const int treehouseTimtout = 60;
	private const int gameplayTimeout = 60;
	private const int gauntletTimtout = -2;


	public static void NeverSleep()
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	void Start ()
	{
		NeverSleep();
	}

	public static void SystemDefault()
	{
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
	}

	public static void TreehouseTimeout()
	{
		Screen.sleepTimeout = treehouseTimtout;
	}

	public static void GauntletTimeout()
	{
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
	}

	public static void GameplayTimeout()
	{
		Screen.sleepTimeout = gameplayTimeout;
	}
}
