/*
 * Extends the end-phase cutscene for the final scene. It handles "show_menu" through the gauntlet
 * menu, which gets its bone, stops the stream and turns HUDSettings back on. It adds a
 * scenery-fracturing landing, a thruster shutdown and two more one-shot streams. Each event still
 * goes on to the base handler, so "show_menu" also shows m_menu when that is set.
 */
using UnityEngine;

public class BossRail1FinalCutscene : BossRail1EndPhaseCutscene
{
	public string m_streamingSoundId3;
	public string m_streamingSoundId4;
	
	public GauntletMenu m_gauntletMenu;
	public GameObject m_gauntletBone;
	
	public Transform m_landingEffectsTransform;
	
	protected override void OnAwake()
	{
		base.OnAwake();
	}

	public override void EndSection()
	{
		
		// The credits flag is set on the next section before the base ends this one.
		if (nextSection is BossSpectatorRailScene)
		{
			var spectatorRail = nextSection as BossSpectatorRailScene;
			spectatorRail.SetShouldShowCredits(true);
		}
		base.EndSection();

	}
	
	public override void HandleAnimationEvent( string ev )
	{
		switch(ev)
		{
			case "show_menu":
				if( m_gauntletMenu != null )
				{
					// The bone is assigned before Show so the menu has it when it opens.
					m_gauntletMenu.GauntletBone = m_gauntletBone;
					m_gauntletMenu.Show();
					m_gauntletMenu.Lock();
					
					if( m_streamingSoundEmitter != null )
					{
						Singleton<SoundEffectManager>.Instance.StopClip( m_streamingSoundEmitter, 0.5f );
						m_streamingSoundEmitter = null;
					}
					
					HUDSettings.Instance.gameObject.SetActive(true);
				}
				
				break;
			
			case "face_plant":
				if( m_landingEffectsTransform != null )
				{
					// Finds colliders within 10 units of the landing point; each active
					// FracturableScenery hit swaps to its fractured mesh, centred on that point.
					Collider[] hits = Physics.OverlapSphere(m_landingEffectsTransform.position, 10.0f);
					for (int i = 0; i < hits.Length; ++i)
					{
						FracturableScenery fracScenery = hits[i].gameObject.GetComponent<FracturableScenery>();
						if (fracScenery && fracScenery.gameObject.activeSelf)
						{
							fracScenery.ReplaceStaticMeshWithFractured(m_landingEffectsTransform.position, true, false);
						}
					}
				}
				break;
				
			case "thrusters_off":
				foreach( HeroFootThruster thruster in m_thrusterEffects )
				{
					thruster.DeactivateThruster();
				}
				break;
				
			case "sound_3":
				// Stops the current stream first so the new clip does not overlap it.
				if( m_streamingSoundEmitter != null )
				{
					Singleton<SoundEffectManager>.Instance.StopClip( m_streamingSoundEmitter, 0.1f );
					m_streamingSoundEmitter = null;
				}
				
				if( m_streamingSoundId3.Length > 0 )
				{
					m_synced = false;
					m_streamingSoundEmitter = Singleton<SoundEffectManager>.Instance.PlayClip( m_streamingSoundId3, 1f, false, null );
					
					if( m_streamingSoundEmitter != null )
					{
						m_streamingSoundEmitter.isLocked = true;
					}
				}
				break;
				
			case "sound_4":
				if( m_streamingSoundEmitter != null )
				{
					Singleton<SoundEffectManager>.Instance.StopClip( m_streamingSoundEmitter, 0.1f );
					m_streamingSoundEmitter = null;
				}
				
				if( m_streamingSoundId4.Length > 0 )
				{
					m_synced = false;
					m_streamingSoundEmitter = Singleton<SoundEffectManager>.Instance.PlayClip( m_streamingSoundId4, 1f, false, null );
					
					if( m_streamingSoundEmitter != null )
					{
						m_streamingSoundEmitter.isLocked = true;
					}
					
					// Music fades out over 0.5 only when a fourth stream id is set.
					Singleton<MusicManager>.Instance.Stop( 0.5f );
				}
				break;
			default:
			
				break;
		}
		
		// Events shared with the base, such as "spawn_projectile", still reach its handler here.
		base.HandleAnimationEvent( ev );
	}
}
