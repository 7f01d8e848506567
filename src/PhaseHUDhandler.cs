using UnityEngine;

public class PhaseHUDhandler : MonoBehaviour
{
    // list of all child phase HUDs 
    public ChooseLevelPhase[] m_PhaseHUDs;

    //Hide all phases 
    public void Hide()
    {       
        foreach (ChooseLevelPhase childHUDs in m_PhaseHUDs)
        {
            childHUDs.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Hides all phase HUDs, then shows and resets the one that matches the level.
    /// </summary>
    public void ShowPhaseHUD(LevelLoad.KnownScenes TargetLevel)
    {
        // Start with default
        ChooseLevelPhase TargetHUD=m_PhaseHUDs[0];
        Hide();

        // Pick the correct HUD for this Level
        switch(TargetLevel)
        {
            case LevelLoad.KnownScenes.ArenaCrashSite:
                TargetHUD = m_PhaseHUDs[0];
                break;
            case LevelLoad.KnownScenes.MainRail1:
                TargetHUD = m_PhaseHUDs[1];
                break;
            case LevelLoad.KnownScenes.BossRail1:
                TargetHUD = m_PhaseHUDs[2];
                break;
            default:
                // For any other level, only the assert fires and HUD 0 is shown anyway.
                Starship.Assert(false, "No phase select menu for this level? " + TargetLevel.ToString());
                break;
        }

        //Play graphic sfx delay SFX	
        Singleton<SoundEffectManager>.Instance.PlayClip("gauntlet_delay", 1, false, null, false);	

        // Activate the correct HUD and reset it
        TargetHUD.gameObject.SetActive(true);
        TargetHUD.ResetMenu(TargetLevel);
        // Restart animation from the beginning
        Animator anim = TargetHUD.GetComponent<Animator>();
        // Enabling the Animator restarts it from its default state.
        if (anim)
        {
            anim.enabled=true;
        }    
    }
}
