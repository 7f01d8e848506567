using UnityEngine;

/// <summary>
/// One boss phase: activates m_welvalioController for m_phase, and once that phase reports complete,
/// waits, then moves to the next section.
/// </summary>
public class BossRailPhase : RailSceneBase
{
	public WelvalioController  m_welvalioController;
	public GuiTextPanel   m_placeHolderGUI;
	public WelvalioController.Phase m_phase=0;
	public WelvalioIntro      m_Intro;

	private bool        m_phaseCompleted = false;
	private float       m_phaseCompletedTimer;

	public override void BeginSection()
	{
		SpawnEffect.doSpawnEffects = true;

		// face this way, instead of at the hero, for the first phase
		m_optionalTargetToFace = m_welvalioController.gameObject;
		if ( m_welvalioController.m_splineFollower && m_welvalioController.m_splineFollower.m_targetTransform )
			m_optionalTargetToFace = m_welvalioController.m_splineFollower.m_targetTransform.gameObject;

		// clear flag
		m_phaseCompleted = false;
		
		// make sure this fades the hero in even if the last fade didn't use FadeAndGoTo
		CameraManager.Instance.SetFadeColour( Color.white );
		CameraManager.Instance.SetFadeTo(1.0f, 0.0f);
		Invoke("DoFadeIn", 0.5f);
		
		// Activate runs before base.BeginSection, and targets m_heroTargetTransform when it is
		// set.
		m_welvalioController.Activate( m_phase, (m_heroTargetTransform != null ? m_heroTargetTransform : TheGame.Instance.hero.transform ) );
		base.BeginSection();
	}

	public override void EndSection()
	{
		base.EndSection();
		if (m_placeHolderGUI) m_placeHolderGUI.Hide();

	}
	
	/// <summary>
	/// The intro starts only once the white fade begins clearing, 0.5 s after BeginSection.
	/// </summary>
	void DoFadeIn()
	{
		CameraManager.Instance.SetFadeTo(0.0f, 1.0f);

		// start Intro cutscene
		if( m_Intro != null )
		{
			m_Intro.StartIntro();
		}

	}
	
	public override void FadeAndGoToNextSection ()
	{
		if (m_placeHolderGUI) m_placeHolderGUI.Hide();
		base.FadeAndGoToNextSection();
	}

    override protected void OnAwake()
    {
        base.OnAwake();
    }

	protected override void OnUpdate ()
	{
		base.OnUpdate ();
		if (m_phaseCompleted)
		{
			if (m_phaseCompletedTimer > 0.0f)
			{
				// Real time is used so the 3 s wait still runs out when game time is slowed or
				// paused.
				m_phaseCompletedTimer -= TimingManager.realDeltaTime;
				if (m_phaseCompletedTimer <= 0.0f)
				{
					m_phaseCompletedTimer = 0.0f;
					FadeAndGoToNextSection ();		// advance to next section
				}
			}
			// After completion the phase is no longer polled; the section only counts down and
			// then advances once.
			return;
		}

		if ( m_welvalioController.currentPhaseCompleted )
		{
			m_phaseCompleted = true;
			m_phaseCompletedTimer = 3.0f;		// wait 3 seconds to show result (and to let projectiles hide themselves)

			// clear out any remaining Welvalio projectiles
			ProjectileManager.ActiveInstance.DestroyActiveProjectiles( null );
		}
	}
}
