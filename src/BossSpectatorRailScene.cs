/*
 * Runs the celebration rail scene after the boss. BeginSection starts the hero's celebration
 * flight and fades in from white after 0.5 s. It also attaches the flag to its anchor, hides the
 * HUD, and, when SetShouldShowCredits(true) was called beforehand, shows the credits and fireworks
 * and creates a firework audio emitter. While credits are on, OnUpdate plays random firework
 * sounds around the hero until the credits_end animation event moves to the next section.
 * EndSection clears the celebration flight and the credits HUD.
 */
using UnityEngine;

public class BossSpectatorRailScene : RailSceneBase
{
	public Transform m_flagAnchorTransform;
	public GameObject m_flag;

	public GameObject m_creditsHud;

	public GameObject m_fireworksRoot;
	public string[] m_fireworkSoundIds;

	/// <summary>
	/// Filled only when both the flag and its anchor are set, so that SetEnableHero can show and
	/// hide the flag together with the hero.
	/// </summary>
	private Renderer[] m_flagRenderers;

	private bool m_shouldShowCredits;
	/// <summary>
	/// Starts at zero, so the first firework sound plays on the first credits update; each sound
	/// after that comes 0.5 to 3 s later.
	/// </summary>
	private float m_fireworkAudioTimer;
	private Transform m_fireworkAudioTransform;

	public void SetShouldShowCredits(bool show)
	{
		m_shouldShowCredits = show;
	}

	public override void BeginSection()
	{
		TheGame.Instance.hero.animator.SetBool("CelebrationFlight", true);

		Achievements.ReportAchievement(Achievements.Achieved.TheHarderTheyFall, 100f);
		
		base.BeginSection();
		
		CameraManager.Instance.SetFadeColour(Color.white);
		CameraManager.Instance.SetFadeTo(1.0f, 0.0f);
		Invoke("DoFadeIn", 0.5f);
		
		if (m_flag != null && m_flagAnchorTransform != null)
		{
			m_flag.transform.parent = m_flagAnchorTransform;
			m_flag.transform.localPosition = Vector3.zero;
			m_flag.transform.localRotation = Quaternion.identity;
			
			m_flagRenderers = m_flag.GetComponentsInChildren<Renderer>(true);
		}
		
		// The flag is cleared after sending, so later entries to this section skip the analytics
		// event until something sets it true again.
		bool gameComplete = SaveData.GetBool("GameComplete", true);
		if (gameComplete)
		{
			analyticsSend.SendEvent(analytics_events.game_complete);
			
			SaveData.SetBool("GameComplete", false);
		}

		HUDSettings.Instance.Disable();
		
		if (m_shouldShowCredits && m_creditsHud != null) 
		{
			HUDSettings.Instance.HidePause();
			m_creditsHud.SetActive(true);
			if (m_fireworksRoot)
				m_fireworksRoot.SetActive(true);
			// The emitter is parented under the runtime root rather than this scene, and OnUpdate
			// moves it to a new spot before each firework sound.
			var emitter = new GameObject("fireworkAudioTransform");
			emitter.transform.parent = RuntimeObjects.GetRootObject().transform;
			m_fireworkAudioTransform = emitter.transform;
		}
		else if (m_fireworksRoot)
		{
			m_fireworksRoot.SetActive(false);
		}
		
		MusicManager.Instance.PlayClip(MusicManager.MusicID.BossSpectatorRail, 0.5f);
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();

		if (m_shouldShowCredits)
		{
			m_fireworkAudioTimer -= TimingManager.gameDeltaTime;
			if (m_fireworkAudioTimer <= 0.0f)
			{
				m_fireworkAudioTimer += Random.Range(0.5f, 3.0f);
				var origin = TheGame.Instance.hero.transform.position;
				// Picks a random horizontal direction, guarding against a zero vector before
				// normalizing, then scales it to 10 to 200 units. For example, (0.6, 0, 0.8)
				// scaled by 50 puts the sound 50 units from the hero at offset (30, 0, 40).
				var dir = new Vector3(Random.Range(-1.0f, 1.0f), 0.0f, Random.Range(-1.0f, 1.0f));
				if (dir.sqrMagnitude <= 0.00001f)
				{
					dir = Vector3.forward;
				}
				dir.Normalize();
				dir *= Random.Range(10.0f, 200.0f);
				m_fireworkAudioTransform.position = origin + dir;
				SoundEffectManager.Instance.PlayRandomClip(m_fireworkSoundIds, 1.0f, false, m_fireworkAudioTransform, false);
			}
		}
	}
	
	public void OnAnimationEvent(string ev)
	{
		// The event is ignored unless credits are being shown.
		if (ev == "credits_end" && m_shouldShowCredits)
		{
			if (m_creditsHud != null) m_creditsHud.SetActive(false);
			
			if (nextSection == null)
			{
				Starship.Assert(false, "Current section has no next section, and it needs one.");
			}
			else
			{
				// Records BossRail1 as the previous scene before the transition.
				HUDSettings.m_PrevScene = LevelLoad.KnownScenes.BossRail1;
				FadeAndGoToNextSection();
			}
		}
	}

	protected override void SetEnableHero(bool enable)
	{
		base.SetEnableHero(enable);
		
		// The renderer list stays null when the flag was not attached in BeginSection.
		if (m_flagRenderers == null) { return; }
		
		for (int i = 0; i < m_flagRenderers.Length; ++i)
		{
			m_flagRenderers[i].enabled = enable;
		}
	}
	
	public override void EndSection()
	{
		TheGame.Instance.hero.animator.SetBool("CelebrationFlight", false);
		// Uses the same condition as BeginSection, so the pause button is restored only if it was
		// hidden there.
		if (m_shouldShowCredits && m_creditsHud != null) {
			m_creditsHud.SetActive(false);
			HUDSettings.Instance.ShowPause();
		}
		base.EndSection();
	}
	
	void DoFadeIn()
	{
		CameraManager.Instance.SetFadeTo(0.0f, 1.0f);
	}
	
	public override void FadeAndGoToNextSection ()
	{
		base.FadeAndGoToNextSection();
	}
}
