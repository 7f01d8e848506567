/*
 * Drives a phase-selection menu for a target level, using SaveData keys built from the level's
 * enum name. ResetMenu shows or dims each phase button depending on whether its "_Phase" key
 * exists. SetLevelPhase starts the game from an unlocked phase or from a completed lap.
 * ExitToTreehouse leaves the preview, and ShowInfoBox shows the help text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChooseLevelPhase : MonoBehaviour
{
	public GameObject PhasePanel;
	public TreeHouseLevelPreview Section;
	
	public Image[] Buttons;
	public Image[] Locks;

	private LevelLoad.KnownScenes m_TargetLevel = LevelLoad.KnownScenes.None;
	
	public void ResetMenu(LevelLoad.KnownScenes TargetLevel)
	{
		m_TargetLevel = TargetLevel;
		string TargetName = m_TargetLevel.ToString();
		
		if (Buttons.Length > 0)
			Buttons[0].gameObject.SetActive(true);
		
		Color Locked = new Color(1f,1f,1f,0.5f);
		
		// Button 0 is always enabled. Button i pairs with Locks[i-1] and counts as unlocked when
		// the key "<level>_Phase<i>" holds anything other than the -1 default. Locked buttons keep
		// their current active state but are drawn at half alpha.
		for (int i = 1; i < Buttons.Length; i++)
		{
			if (SaveData.GetInt(TargetName + "_Phase"+i.ToString(), -1) != -1)
			{
				Buttons[i].gameObject.SetActive(true);
				Buttons[i].color = Color.white;
				Locks[i-1].gameObject.SetActive(false);
			}
			else
			{
				Buttons[i].color = Locked;
				Locks[i-1].gameObject.SetActive(true);
			}
		}
		
		// Clears any earlier start choice, so a later SetLevelPhase call decides it.
		GameGlobals.Get().m_StartPhase = -1;
		SaveData.SetInt(TargetName + "_StartLap", 0);
	}
	
	public void ExitToTreehouse()
	{
		Section.m_quitPreview = true;
		InfoBox.Instance.DismissInfoBox();
		
		Singleton<SoundEffectManager>.Instance.PlayClip("Recycle_Miss");
	}

	public void ShowInfoBox()
	{
		int wasShown = SaveData.GetInt("ShownPlayPortal", 0);
		if (wasShown == 0)
			InfoBox.Instance.ShowLocalised("PlayPortal");
		else
			InfoBox.Instance.ShowLocalised("PlayPortalAfterDiscovery");
	}
	
	public void SetLevelPhase(int nPhase)
	{
		string TargetName = m_TargetLevel.ToString();
		
		Singleton<SoundEffectManager>.Instance.PlayClip("start_button_press");
		
		// Phase 0 needs no save key. An unlocked phase sets the start phase and stops a running
		// recycle game if the current level is a TreehouseLevel. A completed lap only stores
		// "<level>_StartLap" and leaves m_StartPhase as ResetMenu set it.
		if (nPhase == 0 || SaveData.GetInt(TargetName + "_Phase"+nPhase.ToString(), -1) != -1)
		{
			GameGlobals.Get().m_StartPhase = nPhase;
			Section.DoStartGame();
			
			TreehouseLevel tl = Singleton<TheGame>.Instance.level as TreehouseLevel;
			if (tl)
				tl.StopRecycleGame();
			
		}
		else if (SaveData.GetInt(TargetName + "_CompletedLap"+nPhase.ToString(), -1) != -1)
		{
			SaveData.SetInt(TargetName + "_StartLap", nPhase);
			
			Section.DoStartGame();
		}
		else
		{
			Starship.LogError("Asked to unlock phase or lap that hasn't been completed?");
			return;
		}


	}
}
