/*
 * Loads save-slot info, plays the intro movie only if the game has never been played and the video
 * is enabled, then loads the next scene in build order.
 */
using UnityEngine;

public class IntroSplashAndVideo : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		SaveData.LoadSlotInfo();
		int hasPlayed = SaveData.GetInt ("hasPlayedGame",0);
		bool bPlayed = false;
		if (hasPlayed == 1)
			bPlayed = true;

		if (!bPlayed && QualityDetection.enableIntroVideo)
		{
			Handheld.PlayFullScreenMovie ("intro.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput);
		}
		
		OnFMVFinished();
	}


	//A notifier called when FMV finishes
	void OnFMVFinished()
	{
		Application.LoadLevel(Application.loadedLevel + 1);
	}
}
