/*
 * Handles the mission select menu. When the section begins, it maps each unlockable object's name
 * to its progress item name. Button ids found in that map are checked against progress and stop if
 * the item is locked. Known ids then pick a scene to fade to, or close the menu for the treehouse.
 * The game-played flag and the final-cutscene flag are updated afterwards.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MissionSelect : SectionBase
{
	private Dictionary<string, string> m_unlockNames;
	
	public override void BeginSection()
	{
		base.BeginSection();

		// The first object to activate must hold the unlockable objects; inactive children are
		// included.
		GameObject unlockables = m_gameObjectsToActivate[0];
		m_unlockNames = new Dictionary<string, string>();
		UnlockableObject[] unlockObjs = unlockables.GetComponentsInChildren<UnlockableObject>(true);
		foreach (UnlockableObject obj in unlockObjs)
		{
			// Dictionary.Add throws on a repeated key, so two unlockables with the same object
			// name stop BeginSection.
			m_unlockNames.Add(obj.gameObject.name, obj.m_progressItemName);
			ProgressItem p = GameData.Get().GetProgressItem<ProgressItem>(obj.m_progressItemName);
			bool locked = p.progressState == ProgressItem.ProgressState.Locked;
		}
	}	
	
	public override void EndSection()
	{
		foreach (GameObject obj in m_gameObjectsToActivate)
		{
			obj.SetActive(false);
		}
		base.EndSection();
	}

	public override void UIButtonClicked(string id)
	{
		if (m_unlockNames.ContainsKey(id))
		{
			ProgressItem item = GameData.Get().GetProgressItem<ProgressItem>(m_unlockNames[id]);
			// A missing progress item is only logged, and the button still goes ahead.
			if (item == null)
			{
				Starship.LogError("Couldn't find ProgressItem : " + m_unlockNames[id]);
			}
			else if (item.progressState == ProgressItem.ProgressState.Locked)
			{
				Starship.Log("Item " + item.name + " is locked");
				return;
			}
		}

        Starship.LogError("THIS CODE DOESN'T WORK PROPERLY ANY MORE...");

		// Starts true so any id other than GoToTreehouse, including unknown ones, marks the game
		// as played.
		bool wasD3 = true;

		switch (id)
		{
            case "GoToArena":
                nextUnityScene = LevelLoad.KnownScenes.ArenaCrashSite;
                FadeAndLoadUnityScene();
                break;
            case "GoToRail":
                nextUnityScene = LevelLoad.KnownScenes.MainRail1;
                FadeAndLoadUnityScene();
                break;
            case "GoToSightSeeingRail":
                nextUnityScene = LevelLoad.KnownScenes.MainRail1;
                FadeAndLoadUnityScene();
                break;
            case "GoToBossFight":
                nextUnityScene = LevelLoad.KnownScenes.BossRail1;
                FadeAndLoadUnityScene();
                break;
            case "GoToTreehouse":
				// don't display the unlock screen as we don't know which entry is the value mission
				m_isActive = false;
				wasD3 = false;
				break;
		}

		if (wasD3)
			GameGlobals.Get().m_hasPlayedGame = true;
        // Every click clears this flag, whichever button was pressed.
        GameGlobals.Get().m_didJustWatchFinalCutscene = false;
	}
}
