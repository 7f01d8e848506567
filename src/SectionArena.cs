/*
 * Pushes its fight box onto the level, with any bad guys given, unless the box is already active.
 */
using System.Collections.Generic;
using UnityEngine;

public class SectionArena : SectionTouchNavigate
{
	public List<BadGuy> badGuys = new List<BadGuy>();
	
	public SectionFightBox fightBox;
	
	public override void ActivateFightBox(List<BadGuyInterface> badGuysToFight)
	{
		if (fightBox != null && !fightBox.IsSectionActive())
		{
			if (badGuysToFight.Count > 0)
			{
				fightBox.SetBadGuys(badGuysToFight);
			}
			Singleton<TheGame>.Instance.level.PushSection(fightBox);
		}
	}
}
