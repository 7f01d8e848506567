/*
 * Plays the last cutscene section. It sets GameGlobals' m_didJustWatchFinalCutscene when the
 * section begins and again after it ends, and starts the thrusters. Animation events turn the
 * thrusters off, show the to-be-continued object, or fade to black and then call
 * FadeAndLoadUnityScene by name.
 */
using UnityEngine;

public class BossRail1ReallyFinalCutscene : CutsceneSection
{
	public GameObject m_ToBeContinued;
	/// <summary>
	/// Filled in OnAwake from the animator's children, including inactive ones.
	/// </summary>
	private HeroFootThruster[] m_thrusterEffects;

	protected override void OnAwake()
	{
		base.OnAwake();
		
		if( anim != null )
		{
			m_thrusterEffects = anim.GetComponentsInChildren<HeroFootThruster>( true );
		}
	}
	
	public override void BeginSection()
	{
		base.BeginSection();

		GameGlobals.Get().m_didJustWatchFinalCutscene = true;
		
		foreach( HeroFootThruster thruster in m_thrusterEffects )
		{
			thruster.ActivateThruster(false);
		}
	}
	
	public override void EndSection()
	{
		
		base.EndSection();
		GameGlobals.Get().m_didJustWatchFinalCutscene = true;
	}
	
	public override void HandleAnimationEvent( string ev )
	{
		switch(ev)
		{			
			case "thrusters_off":
				foreach( HeroFootThruster thruster in m_thrusterEffects )
				{
					thruster.DeactivateThruster();
				}
				break;
				
			case "to_be_continued":
				if (m_ToBeContinued)
				{
					m_ToBeContinued.SetActive(true);
				}
				break;
				
			case "final_fade":
				Singleton<CameraManager>.Instance.SetFadeColour(Color.black);
				Singleton<CameraManager>.Instance.SetFadeTo(1.0f, 3);
				// Called by name 4 seconds later, one more than the fade's second argument of 3.
				Invoke ("FadeAndLoadUnityScene", 4);
				break;
				
			default:
			
				break;
		}
		
		base.HandleAnimationEvent( ev );
	}
}
