/*
 * Pop-up that pauses the game, desaturates the main camera's tonemap and ducks music while shown,
 * undoing all three in Hide. Its two choice handlers act only after LoopForResponse has armed
 * them.
 */
using UnityEngine;
using Arabic_Support;

public class UnlockMessage : MonoBehaviour {

	public  UnityEngine.UI.Text       m_TitleText;

	public void Show()
	{
		MyTonemap tonemap = Camera.main.GetComponent<MyTonemap>();
		
		tonemap.Saturation = 0.0f;

		gameObject.SetActive(true);
		HUDSettings.Instance.HidePause();
		TimingManager.Pause();
		m_waiting = false;
		TutorialMessage.DuckMusic();
	}

	public void Hide()
	{
		MyTonemap tonemap = Camera.main.GetComponent<MyTonemap>();
		
		tonemap.Saturation = tonemap.originalSaturation;
		
		HUDSettings.Instance.ShowPause();
		
		gameObject.SetActive(false);
		TimingManager.UnPause();
		TutorialMessage.RestoreMusic();
		
	}

	private string[] strSFXIDs = new string[] {"gauntlet_press_1", "gauntlet_press_2", "gauntlet_press_3", "gauntlet_press_4", "gauntlet_press_5",
		"gauntlet_press_6", "gauntlet_press_7", "gauntlet_press_8" };

	
	/// <summary>
	/// Set by LoopForResponse, cleared by Show and by either choice, so a second press is ignored.
	/// </summary>
	public bool m_waiting = false;


	public void LoopForResponse()
	{
		m_waiting = true;
	}
	
	public void OnGotoTreehouse()
	{
		if(m_waiting)
		{
			Singleton<SoundEffectManager>.Instance.PlayRandomClip(strSFXIDs);
			
			analyticsSend.SendEvent(analytics_events.choose_returntotreehouse);
			m_waiting = false;
			HUDSettings.ExitToTreehouse();
		}
	}

	public void OnResumeGame()
	{
		if(m_waiting)
		{
			Singleton<SoundEffectManager>.Instance.PlayRandomClip(strSFXIDs);
			
			analyticsSend.SendEvent(analytics_events.choose_resume);
			m_waiting = false;
			// Resuming does not call Hide directly; it fires the Animator's Dismiss trigger.
			GetComponent<Animator>().SetTrigger("Dismiss");
		}
	}
}
