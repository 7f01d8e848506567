using UnityEngine;
using System.Collections.Generic;

public class ArenaImmediateFight : SectionArena
{
	public BadGuy badGuyToFight;
	public bool exitOnAllDead;	// just instantly end if everyone is killed

	public override void BeginSection()
	{
		HeroControlScript hero = Singleton<TheGame>.Instance.hero;
		hero.SetState(HeroControlScript.HeroState.HeroUseTouchNavigation);

		// The hero state is set before base setup runs.
		base.BeginSection();

		// need to wait till badguyMeleeCombat are initialised to spawn in
		TryBeginInitialFight();
	}

	protected override void OnUpdate() 
	{
		base.OnUpdate();
	}

	public override bool IsSectionActive()
	{
		if (exitOnAllDead)
		{
			// use the bad guy we specified first - he may not have been added to the badguys list yet
			if (badGuyToFight != null && badGuyToFight.GetMeleeCombat() != null && !badGuyToFight.GetHealth().isDead)
			{
				return true;
			}
			
			foreach (BadGuyInterface badGuy in badGuys)
			{
				if (!badGuy.GetHealth().isDead)
				{
					return true;
				}
			}
		}
		else
		{
			return base.IsSectionActive();
		}
		
		
		// With exitOnAllDead the section ends only when the specified foe and every listed bad guy
		// are dead.
		return false;
	}

	public override void EndSection()
	{
		base.EndSection();
	}

	public override void HandleGesture(Gesture gesture)
	{
		Singleton<TheGame>.Instance.hero.HandleGesture(gesture);	
	}


	
	// try and spawn in the initial fight
	// this may need to wait till the 'fight box' has been initialised
	void TryBeginInitialFight()
	{
		// Starts only when no fight box is already active; a dead or unset badGuyToFight starts
		// nothing.
		if (!fightBox.IsSectionActive())
		{
			if (badGuyToFight != null && !badGuyToFight.GetHealth().isDead)
			{
				HeroControlScript hero = Singleton<TheGame>.Instance.hero;

				List<BadGuyInterface> combatants = new List<BadGuyInterface>(1);
				combatants.Add(badGuyToFight);
				hero.GetHeroMeleeCombatController().SetCombatants(combatants);

				ActivateFightBox(combatants);				
			}			
		}
	}	
}
