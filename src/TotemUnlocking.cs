/*
 * Finds the LevelTotemInfo children of this object and enables totems whose unlockable progress
 * item is no longer Locked. Awake gathers the totems once. HasTotemsToUnlock reports whether any
 * still-disabled totem could be enabled now. EnableUnlockedTotems enables them: it reveals each
 * one, sends a per-scene analytics event and marks it enabled so later calls skip it.
 */
using UnityEngine;


public class TotemUnlocking : MonoBehaviour {
	
	private LevelTotemInfo[] m_allTotems;
	
	void Awake() 
	{
		m_allTotems = gameObject.GetComponentsInChildren<LevelTotemInfo>();
	}
		
    public bool HasTotemsToUnlock()
	{
		bool hasLockedTotems = false;
		foreach (LevelTotemInfo totem in m_allTotems)
		{
			if (totem.m_totemIsEnabled) {
				continue;
			}
			 
			// A totem with no UnlockableObject counts as unlockable; one whose progress item is
			// Locked is skipped.
			UnlockableObject unlockableObject = totem.gameObject.GetComponent<UnlockableObject>();
			if (unlockableObject != null)
			{									
				ProgressItem rewardProgress =  GameData.Get().GetProgressItem<ProgressItem>( unlockableObject.m_progressItemName );
				if ( rewardProgress.progressState == ProgressItem.ProgressState.Locked ) {
					continue;
				}
			}
			
			hasLockedTotems = true;
		}	
		
		return hasLockedTotems;
	}
	
	public int UnlockedTotemCount()
	{
		int unlockedCount = 0;
		foreach (LevelTotemInfo totem in m_allTotems)
		{
			if (totem.m_totemIsEnabled) {
				unlockedCount++;
			}
		}
		
		return unlockedCount;
	}
	
	public bool EnableUnlockedTotems(bool showCutaway = false)
	{
		bool enabledTotem = false;

		// This is counted before the loop, so sparkles appear on locked totems only when an
		// earlier call already enabled one. Totems enabled during this same call do not count.
		var unlockedCount = UnlockedTotemCount();
		bool someUnlocked = false;
		if (unlockedCount > 0) 
		{
			someUnlocked = true;
		}
		
		foreach (LevelTotemInfo totem in m_allTotems)
		{
			if (totem.m_totemIsEnabled) {
				continue;
			}
			 
			UnlockableObject unlockableObject = totem.gameObject.GetComponent<UnlockableObject>();
			if (unlockableObject != null)
			{									
				ProgressItem rewardProgress =  GameData.Get().GetProgressItem<ProgressItem>( unlockableObject.m_progressItemName );
				if ( rewardProgress.progressState == ProgressItem.ProgressState.Locked ) {
                    // Show locked sparkles once other totems are unlocked
					if (someUnlocked && totem.m_LockedSparkles)
					{
						totem.m_LockedSparkles.SetActive(true);
					}
					continue;
				}
			}

			// show object with anything available
			if (showCutaway)
			{
				TreehouseShowTargetObject.ShowObject(totem.m_totemTargetObj);	
                if ( totem.m_LockedSparkles )
                {
                    totem.m_LockedSparkles.SetActive(false);
                }
							
			}
			else 
			{
				// just force visible
				CutawayCameraBase.ForceVisibleImmediate(totem.m_totemTargetObj);
			}
			
			// send appropriate analytics events            
			switch (totem.m_missionScene)
			{
				case LevelLoad.KnownScenes.ArenaCrashSite :
					analyticsSend.SendEvent(analytics_events.arena_totem_unlocked);
					break;
				case LevelLoad.KnownScenes.MainRail1 :  
					analyticsSend.SendEvent(analytics_events.rail_totem_unlocked);  
					break;
				case LevelLoad.KnownScenes.BossRail1 :
					analyticsSend.SendEvent(analytics_events.boss_totem_unlocked);
					break;
				default : 
					// Any other mission scene asserts, but the totem is still enabled below.
					Starship.Assert(false, "No analytics handliong for this totem?");					
					break;
			}		
			
			totem.m_totemIsEnabled = true;
			enabledTotem = true;	
		}	
		
		return enabledTotem;
	}
	
}
