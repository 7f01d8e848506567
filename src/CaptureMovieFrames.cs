/*
 * Stub capture hook: Instance always returns null and IsCapturing always returns false.
 */
using UnityEngine;

public class CaptureMovieFrames : MonoBehaviour 
{
	public static CaptureMovieFrames Instance
	{
		get
		{
			return null;
		}
	}
    public static bool IsCapturing()
	{
		return false;
	}
}
