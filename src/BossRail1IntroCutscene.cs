/*
 * Passes animation events to the base cutscene handling, and activates the concrete hit effects
 * object on a ConcreteImpact event.
 */
using UnityEngine;

public class BossRail1IntroCutscene : CutsceneSection {

	public GameObject   m_concreteHitEffects = null;

	public override void HandleAnimationEvent(string ev)
	{
		base.HandleAnimationEvent(ev);
		if (ev == "ConcreteImpact" && m_concreteHitEffects != null)
		{
			m_concreteHitEffects.SetActive(true);
		}
	}
	
}
