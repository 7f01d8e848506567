/*
 * On the birds_take_off event, shows the feather effects and destroys them after five seconds;
 * other events go to the base class.
 */
using UnityEngine;

public class TreehouseIntroCutscene : TreehouseSectionAnimationBase
{
	public GameObject m_featherEffects;

	public override void HandleAnimationEvent(string ev)
	{
		if (ev == "birds_take_off")
		{
			if (m_featherEffects)
			{
				m_featherEffects.SetActive(true);

				Destroy(m_featherEffects, 5);
			}
		}
		else
		{
			base.HandleAnimationEvent(ev);
		}
	}
}
