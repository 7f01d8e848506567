/*
 * Previews the level behind a chosen totem, which must be assigned to m_targetTotem before
 * BeginSection. Begin hides UI, uses the totem's framing camera and spot, records a first find per
 * mission scene, shows the phase HUD and freezes the hero's rigidbody. The first OnUpdate opens
 * the play cloud with a looping sound. DoStartGame sets up the totem's cutscene to lead into the
 * mission and sets global flags. EndSection restores the constraints, the UI and the docked
 * thought bubble.
 */
using UnityEngine;

public class TreeHouseLevelPreview : SectionBase
{
	public Transform hotspotMoveTo_LevelLoad;
	public Transform hotspotMoveTo_WaitoutsidePortal;
	public Transform hotspotMoveTo_EnterLevel;
	public Transform childsHeadBone;
	
	public CameraBase portalJumpCamera;
	
	/// <summary>
	/// Assigned at runtime rather than saved with the scene.
	/// </summary>
	[System.NonSerialized]
	public LevelTotemInfo m_targetTotem;
	
	public ThoughtBubbleTouchControls thoughtBubble;
	public Transform thoughtBubbleFramingTransform;
	public PhaseHUDhandler	m_PhaseHUD;

	public GameObject[] m_uiToDeactivate;
	
	private bool m_activatePlaycloud = true;
	
	public float jumpInFadeOutTime = 8;

	SoundEffectManager.Emitter m_cloudSoundEmitter;

	RigidbodyConstraints m_contraintsOnEntry;
	
	/// <summary>
	/// While set, the hero and play cloud are re-placed every frame.
	/// </summary>
	public bool m_liveTweak;
	/// <summary>
	/// Setting this deactivates the section on the next update.
	/// </summary>
	public bool m_quitPreview;
	
    void DoFadeOut()
	{
		Singleton<CameraManager>.Instance.FadeOut();
	}
	
	public override void BeginSection()
	{
		foreach (GameObject g in m_uiToDeactivate)
			g.SetActive(false);

		if (MiniHUD.Instance)
		{
			MiniHUD.Instance.Hide();
		}
		
		// Set before base.BeginSection, which is called at the end of this method.
		sectionCamera = m_targetTotem.m_framingCamera;
		Singleton<TheGame>.Instance.hero.TeleportToTransform(m_targetTotem.m_playerLocation);
	
		m_activatePlaycloud = true;	
		m_quitPreview  = false;

		// The key is per mission scene, for example "FoundTotem_MainRail1".
		bool playedOnce = SaveData.GetBool("FoundTotem_" + m_targetTotem.m_missionScene.ToString(), false);
		if (!playedOnce)
		{
			SaveData.SetBool("FoundTotem_" + m_targetTotem.m_missionScene.ToString(), true);
			switch (m_targetTotem.m_missionScene)
			{
				case LevelLoad.KnownScenes.ArenaCrashSite: analyticsSend.SendEvent(analytics_events.arena_totem_found);  break;
				case LevelLoad.KnownScenes.MainRail1: analyticsSend.SendEvent(analytics_events.rail_totem_found);  break;
				case LevelLoad.KnownScenes.BossRail1: analyticsSend.SendEvent(analytics_events.boss_totem_found);  break;
				default:
					// Only three scenes have analytics events; any other asserts.
					Starship.Assert(false, "No analytics for this level? " + m_targetTotem.m_missionScene.ToString());
					break;
			}
		}

		m_PhaseHUD.ShowPhaseHUD(m_targetTotem.m_missionScene);

		HeroControlScript hero = Singleton<TheGame>.Instance.hero;

		m_contraintsOnEntry = hero.rigidbody.constraints;
		// ORs in the freezes so existing flags stay, and EndSection restores the saved value
		// exactly.
		hero.rigidbody.constraints |= RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePosition;

		base.BeginSection();
	}
	
	protected override void OnUpdate ()
	{
		if (m_liveTweak)
		{
			// for live codder debugging
			Singleton<TheGame>.Instance.hero.TeleportToTransform(m_targetTotem.m_playerLocation);
			thoughtBubble.ActivateCinematic(m_targetTotem.m_playcloudTransform, true, 1, false);
		} else if (m_activatePlaycloud)
		{
			m_activatePlaycloud = false;

			thoughtBubble.ActivateCinematic(m_targetTotem.m_playcloudTransform, false, 1, false);
			m_cloudSoundEmitter = Singleton<SoundEffectManager>.Instance.PlayClip("playcloud", 1.0f, true);
		}

		if (m_quitPreview)
		{
			m_isActive = false;
		}
	}
	
	public override void EndSection() 
	{
		HeroControlScript hero = Singleton<TheGame>.Instance.hero;
		hero.rigidbody.constraints = m_contraintsOnEntry;

		if (m_cloudSoundEmitter != null)
		{
			// Faded over 0.5 s here, against 8 s when starting the game.
			Singleton<SoundEffectManager>.Instance.StopClip(m_cloudSoundEmitter, 0.5f);
			m_cloudSoundEmitter = null;
		}
		
		foreach (GameObject g in m_uiToDeactivate)
			g.SetActive(true);

		MiniHUD.Show();
		
		thoughtBubble.ResetToDocked(1);
		
		if (m_PhaseHUD != null)
		{
			m_PhaseHUD.Hide();
		}
		
		base.EndSection();
	}

    public override void UIButtonClicked(string id)
    {
        if (id == "Finished")
        {
			return;
        }
    }
	
	public void DoStartGame()
	{
		if (m_PhaseHUD != null)
		{
			m_PhaseHUD.Hide();
		}
		if (m_targetTotem.m_cutsceneSection != null)
		{
			// The cutscene is anchored at the totem's single cutscene anchor.
			m_targetTotem.m_cutsceneSection.m_animStartTransforms = new Transform[] {
				m_targetTotem.m_cutsceneAnchor,
			};
			FadeAndPushSection(m_targetTotem.m_cutsceneSection);
			// The cutscene leads to the mission scene rather than to another section.
			m_targetTotem.m_cutsceneSection.nextSection = null;
			m_targetTotem.m_cutsceneSection.nextUnityScene = m_targetTotem.m_missionScene;
		}

		GameGlobals.Get().m_hasPlayedGame = true;
		// Also stored in save data, alongside the GameGlobals flag.
		SaveData.SetInt("hasPlayedGame", 1);

		GameGlobals.Get().m_cameFromTreehouse = true;

        GameGlobals.Get().m_totemName = m_targetTotem.m_totemName;
		
		if (m_cloudSoundEmitter != null)
		{
			Singleton<SoundEffectManager>.Instance.StopClip(m_cloudSoundEmitter, 8);
			m_cloudSoundEmitter = null;
		}
	}
	
	public override void HandleGesture(Gesture gesture)
	{
	}
}
