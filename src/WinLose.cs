/*
 * Closes the win/lose panel: resumes timing, hides the panel, shows the pause button again and,
 * when m_hasWon is set, adds 6 health points to the hero.
 */
using UnityEngine;

public class WinLose : MonoBehaviour {

	public bool m_hasWon = false;

	public void OnFinish()
	{
		TimingManager.UnPause();
		gameObject.SetActive(false);
		HUDSettings.Instance.ShowPause();

		if(m_hasWon)
		{
			Vector3 pos = Singleton<CameraManager>.Instance.theCamera.ScreenToWorldPoint(new Vector3(Screen.width*0.5f, Screen.height*0.5f));
			
			Singleton<TheGame>.Instance.hero.AddHealthPoints(6);
		}
	}
}
