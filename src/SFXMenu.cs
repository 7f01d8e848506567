/*
 * Runs the sound options menu. Enabling it pauses timing, hides the mini HUD, and labels music and
 * sound effects ON only when their volume is exactly 1. The toggles switch each volume between 0
 * and 1 and store it in PlayerPrefs. Close restores the mini HUD and resumes timing.
 */
using UnityEngine;
using UnityEngine.UI;
public class SFXMenu : MonoBehaviour
{

	public Text m_MusicText;
	public Text m_SFXText;

	public void OnEnable()
	{
		TimingManager.Pause();
		Singleton<SoundEffectManager>.Instance.PlayClip("paper_menu_appear",1.0f,false,null,false);
		if(MiniHUD.Instance)
			MiniHUD.Instance.Hide();
		// Any volume other than exactly 1, such as 0.5, is labelled OFF.
		if (Singleton<MusicManager>.Instance.musicVolume==1)
		{
			m_MusicText.text = I2.Loc.ScriptLocalization.Get("Music")+ I2.Loc.ScriptLocalization.Get("ON"); 
		}
		else
		{
			m_MusicText.text =I2.Loc.ScriptLocalization.Get("Music") + I2.Loc.ScriptLocalization.Get("OFF"); 


		}
		if (Singleton<SoundEffectManager>.Instance.sfxVolume==1)
		{
			m_SFXText.text = I2.Loc.ScriptLocalization.Get("SoundFX")+ I2.Loc.ScriptLocalization.Get("ON"); 
		}
		else
		{
			m_SFXText.text =I2.Loc.ScriptLocalization.Get("SoundFX") + I2.Loc.ScriptLocalization.Get("OFF"); 
		}

		// The flag defaults to true and is then cleared, so the radio-found event is sent only on
		// the first opening for this save data.
		bool foundRadio = SaveData.GetBool("FoundRadio",true);
		if(foundRadio)
		{
			SaveData.SetBool("FoundRadio",false);
			analyticsSend.SendEvent(analytics_events.radio_found);
		}

	}
	public void ToggleMusic()
	{
		// Only a volume of exactly 0 turns music on; any other value, such as 0.5, is set to 0.
		if (Singleton<MusicManager>.Instance.musicVolume==0)
		{
			Singleton<MusicManager>.Instance.musicVolume = 1;
			m_MusicText.text = I2.Loc.ScriptLocalization.Get("Music")+ I2.Loc.ScriptLocalization.Get("ON");
			PlayerPrefs.SetFloat("MusicVolume",1);

		}
		else
		{
			Singleton<MusicManager>.Instance.musicVolume = 0;
			m_MusicText.text = I2.Loc.ScriptLocalization.Get("Music")+I2.Loc.ScriptLocalization.Get("OFF");
			PlayerPrefs.SetFloat("MusicVolume",0);

		}
		PlayerPrefs.Save();
	}
	public void ToggleSFX()
	{
		// Follows the music rule: exactly 0 becomes 1, and anything else becomes 0.
		if (Singleton<SoundEffectManager>.Instance.sfxVolume==0)
		{
			Singleton<SoundEffectManager>.Instance.sfxVolume = 1;
			PlayerPrefs.SetFloat("SFXVolume",1);
			m_SFXText.text = I2.Loc.ScriptLocalization.Get("SoundFX")+ I2.Loc.ScriptLocalization.Get("ON");

		}
		else
		{
			Singleton<SoundEffectManager>.Instance.sfxVolume = 0;
			PlayerPrefs.SetFloat("SFXVolume",0);
			m_SFXText.text =I2.Loc.ScriptLocalization.Get("SoundFX") + I2.Loc.ScriptLocalization.Get("OFF");

		}
		PlayerPrefs.Save();
	}
	public void Close()
	{
		Singleton<SoundEffectManager>.Instance.PlayClip("craft_menu_cross",1.0f,false,null,false);
		MiniHUD.Show();
		TimingManager.UnPause();
		gameObject.SetActive(false);
	}

}
