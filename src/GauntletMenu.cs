/*
 * Runs the in-game pause menu as a state machine advanced in LateUpdate, with a timer that
 * restarts at most transitions. Show pauses the game, hides the game HUDs and shrinks the menu to
 * zero; the menu then follows the gauntlet bone briefly, pushes and tweens the wrist camera,
 * scales in, and opens the summary HUD. External calls drive the middle: OnSummaryShown leads into
 * a timed delay, and CloseSummary starts a 180-degree spin that ends by revealing the buttons.
 * Hide unpauses at once, and the next LateUpdate restores the HUDs and music and pops the camera.
 */
using UnityEngine;
using I2.Loc;

public class GauntletMenu : MonoBehaviour 
{
	/// <summary>
	/// WaitFadeIn, CountEnemies, CountGems, TransferPoints and WaitSummary do no work in
	/// LateUpdate; the machine stays in them until OnSummaryShown or CloseSummary sets a new state.
	/// </summary>
	private enum State
	{
		Idle,
		Show,
		WaitTween,
		ShowMenu,
		Visible,
		Summary,
		WaitFadeIn,
		CountEnemies,
		CountGems,
		TransferPoints,
		WaitSummary,
		Spin,
		ShowButtons,
		Hide,
		Delay,
	};

	public GauntletMenuCamera	WristCamera;
	public GameObject			GauntletBone;
	public AnimationCurve		ShowCurve;
	public GameObject			SummaryHUD;
	public GameObject 			ButtonsHUD;
	public AnimationCurve		m_SpinCurve;
	public GameObject			m_InfoButton;
	public GameObject			m_InfoButtonDisabled;
	public GameObject			m_GameHUDs;
	

	public float Size			= 1.0f;
	public float FadeTime		= 0.3f;

	public Vector3 Offset		= new Vector3(0.0f, 0.0f, 0.0f);
	public Vector3 CameraOffset = new Vector3(1.0f, 1.0f, 1.0f);
	public Vector3 ModelRot		= new Vector3(0.0f, 90.0f, 0.0f );
	public Vector3 vCamRot		= new Vector3(0.0f, 90.0f, 0.0f );
	State	m_eState			= State.Idle;
	/// <summary>
	/// Seconds since the last reset, accumulated from Time.unscaledDeltaTime so Time.timeScale does
	/// not slow it.
	/// </summary>
	float	m_fTimer			= 0.0f;

	public float m_SpinTime		= 0.5f;
	public int m_CountRate		= 2;
	public float m_MaximumCountTime = 2.0f;
	public float m_CountDelay	= 0.066f;
	int m_TempCountRate			= 2;
	GauntletSummary	m_SummaryScript;
	float m_PrevMusicVolume = 1.0f;
	/// <summary>
	/// Once Lock sets this, Hide returns early for the rest of this instance's life; nothing shown
	/// clears it.
	/// </summary>
	bool m_locked = false;

	private static GauntletMenu m_instance;

	/// <summary>
	/// Found lazily with FindObjectOfType and cleared in OnDestroy; returns null when no
	/// GauntletMenu exists in the scene.
	/// </summary>
	public static GauntletMenu Instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = FindObjectOfType<GauntletMenu>();
			}
			return m_instance;
		}
	}

	/// <summary>
	/// The TRS matrix is built with unit scale, so columns 0-2 are the bone's unit X, Y and Z axes,
	/// and each offset component moves along the bone's own axis; for example, CameraOffset (1,1,1)
	/// puts the camera one unit along each of those axes from the bone.
	/// </summary>
	void UpdatePosition()
	{
		Matrix4x4 mBone = Matrix4x4.TRS( GauntletBone.transform.position, GauntletBone.transform.rotation, Vector3.one );

		Vector3 v0 = mBone.GetColumn(0);
		Vector3 v1 = mBone.GetColumn(1);
		Vector3 v2 = mBone.GetColumn(2);

		// Camera offsets

		Quaternion qCAR = GauntletBone.transform.rotation * Quaternion.Euler( vCamRot.x, vCamRot.y, vCamRot.z );

		Vector3 vCameraBase = GauntletBone.transform.position;
		Vector3 vCameraPos	= vCameraBase + v0 * CameraOffset.x + v1 * CameraOffset.y + v2 * CameraOffset.z;
		WristCamera.SetCameraPositionAndRotation( vCameraPos, qCAR );

		// Offsets
		gameObject.transform.position = GauntletBone.transform.position + v0 * Offset.x + v1 * Offset.y + v2 * Offset.z;
		
		// Multiplying after the bone rotation applies ModelRot in the bone's local space.
		gameObject.transform.rotation =  GauntletBone.transform.rotation * Quaternion.Euler( ModelRot );
	}

	void Start()
	{
		if (SummaryHUD)
		{
			m_SummaryScript = SummaryHUD.GetComponent<GauntletSummary>();
		}
	}

	public void OnSummaryShown()
	{
		m_eState = State.Summary;
		m_fTimer = 0.0f;
	}

	Quaternion m_InitialRotation;
	State m_NextState;

	/// <summary>
	/// The Delay state switches to NextState once more than one second of unscaled time has passed.
	/// </summary>
	void Delay( State NextState )
	{
		m_NextState = NextState;
		m_eState = State.Delay;
		m_fTimer = 0.0f;
	}

	void SetCountRate( int nNum )
	{
		// nNum / m_CountRate is integer division done before the float multiply; with the defaults
		// (2, 0.066, 2.0), nNum 100 gives 50 * 0.066 = 3.3 > 2, so the rate becomes (int)(100 *
		// 0.066 / 2) = 3, while nNum 20 gives 0.66 and keeps the rate at 2.
		float fTime = nNum / m_CountRate * m_CountDelay;

		if ( fTime > m_MaximumCountTime )
		{
			m_TempCountRate = (int) ( (float) nNum * m_CountDelay / m_MaximumCountTime );
		}
		else
		{
			m_TempCountRate = m_CountRate;
		}
	}

	/// <summary>
	/// The spin is relative to m_InitialRotation, which is captured when the Summary state's wait
	/// ends.
	/// </summary>
	public void CloseSummary()
	{
		m_fTimer = 0.0f;
		m_eState = State.Spin;
		SummaryHUD.SetActive( false );
	}

	void LateUpdate()
	{
		m_fTimer += Time.unscaledDeltaTime;
		HeroControlScript hero = TheGame.Instance.hero;

		if (m_SummaryScript)
		{
			m_SummaryScript.UpdateAlpha();
		}

		// Without a bone the whole machine stalls, though the timer and summary alpha still
		// update.
		if (GauntletBone)
		{
			switch(m_eState)
			{
			case State.Delay:
				if ( m_fTimer > 1.0f)
				{
					m_eState = m_NextState;
				}
				break;
			case State.Show:
				// UpdatePosition runs only in this state, so the menu follows the bone for 0.25 s
				// and then stays where it was placed.
				UpdatePosition();
				if ( m_fTimer > 0.25f )
				{
					// StartTween records the camera's current pose as the tween start, so it must
					// come after the push.
					CameraManager.Instance.PushCamera( WristCamera );
					WristCamera.StartTween();

					m_fTimer = 0.0f;
					m_eState = State.WaitTween;

					if (m_SummaryScript)
					{
						m_SummaryScript.m_PlayPoints = 0;
						m_SummaryScript.m_EnemiesKilled = 0;

						int nPoints =  GameData.Get().GetPlaypointsItem().m_numPlaypoints;
						int nNextThreshold = ProgressUI.GetPlaypointsForNextUnlock( nPoints );

						string sToDisplay = ScriptLocalization.Get("CollectedGems");

						// Both localized strings are format patterns filled with a collected/total
						// pair: orbs in the crash-site arena, kills against spawned enemies
						// elsewhere.
						if ( LevelLoad.CurrentLevel == LevelLoad.KnownScenes.ArenaCrashSite )
						{
							sToDisplay = string.Format( sToDisplay, HUDSettings.Instance.GetCollectedOrbTotal(), OrbManager.Instance.GetOrbTotal() );
						}
						else
						{
							sToDisplay = ScriptLocalization.Get("Enemieskilledinrail");
							sToDisplay = string.Format( sToDisplay, TheGame.Instance.hero.GetNumBadGuysKilled(), HUDSettings.Instance.GetBadGuySpawnCount() );
						}
						if (m_SummaryScript.m_CollectedGemsText)
						{
							m_SummaryScript.m_CollectedGemsText.text = sToDisplay;
						}
					}
				}
				break;
			case State.WaitTween:
				if ( WristCamera.IsIdle )
				{
					TutorialMessage.DuckMusic();
					SoundEffectManager.Instance.PlayClip( "gauntlet_delay" );
					m_eState = State.ShowMenu;
					m_fTimer = 0.0f;
				}
				break;
			case State.ShowMenu:
				// Scales in along ShowCurve; with FadeTime 0.3, at 0.15 s the scale is
				// ShowCurve(0.5) * Size.
				if ( m_fTimer < FadeTime )
				{
					gameObject.transform.localScale = Vector3.one * ShowCurve.Evaluate( m_fTimer / FadeTime) * Size;
				}
				else
				{
					gameObject.transform.localScale = Vector3.one * Size;

					if (m_SummaryScript)
					{
						m_SummaryScript.UpdateSummary();
					}
					
					SummaryHUD.SetActive( true );
					m_SummaryScript.Show();
					
					// Stays here until OnSummaryShown moves the machine to Summary.
					m_eState = State.WaitFadeIn;

					// 1920x1080 gives about 1.78, so the summary's horizontal anchors narrow to
					// 20%-80% of the parent; a 4:3 screen (1.33) keeps the authored anchors.
					float fCurrentAspectRatio = (float)Screen.width / (float)Screen.height;
					
					if ( fCurrentAspectRatio > 1.7f )
					{
						RectTransform rTransform = SummaryHUD.GetComponent<RectTransform>();
						
						Vector2 vTempVal = rTransform.anchorMin;
						vTempVal.x = 0.2f;
						rTransform.anchorMin = vTempVal;
						
						vTempVal = rTransform.anchorMax;
						vTempVal.x = 0.8f;
						rTransform.anchorMax = vTempVal;
					}
				}
				break;
			case State.Summary:
				// After 0.5 s the machine waits one more second in Delay and then idles in
				// WaitSummary until CloseSummary.
				if ( m_fTimer > 0.5f )
				{
					SetCountRate( m_SummaryScript.m_EnemiesKilled );
					Delay( State.WaitSummary );

					m_fTimer = 0.0f;
				
					m_InitialRotation = gameObject.transform.rotation;
				}
				break;
			case State.WaitFadeIn:
				break;
			case State.CountEnemies:
				break;
			case State.CountGems:
				break;
			case State.TransferPoints:
				break;
			case State.WaitSummary:
				break;
			case State.Spin:
				if ( m_fTimer < m_SpinTime )
				{
					// Spin

					float fCurvedValue =  m_SpinCurve.Evaluate( m_fTimer / m_SpinTime );
					// Turns about the local Z axis by 180 degrees scaled by the curve; the else
					// branch snaps to exactly 180, so the curve's end value does not affect the
					// final pose.
					gameObject.transform.rotation = m_InitialRotation * Quaternion.Euler(0.0f, 0.0f, 180 * fCurvedValue );
				}
				else
				{
					m_eState = State.ShowButtons;
					gameObject.transform.rotation = m_InitialRotation * Quaternion.Euler(0.0f, 0.0f, 180 );
				}
				break;
			// Runs for one frame: it shows the buttons, swaps in the disabled info button, hides
			// resume, and animates the treehouse button only when something is ready to craft.
			case State.ShowButtons:
				ButtonsHUD.SetActive( true );
				m_InfoButton.SetActive( false );
				m_InfoButtonDisabled.SetActive ( true );

				m_gauntletButtons = ButtonsHUD.GetComponent<GauntletButtons>();

				if (m_gauntletButtons)
				{
						m_gauntletButtons.m_ResumeButton.SetActive( false );

						Animator animator = m_gauntletButtons.m_TreehouseButton.GetComponent<Animator>();

						if (animator)
						{
							int nReadyToCraft = ProgressUI.GetReadyToCraftTotal();

							if (nReadyToCraft > 0)
							{
								animator.enabled = true;
							}
							else
							{
								animator.enabled = false;
							}
						}
				}

				{
				float fCurrentAspectRatio = (float) Screen.width / (float) Screen.height;

				// On the same wide-screen test, the buttons panel's anchors widen to 10%-90%.
				if ( fCurrentAspectRatio > 1.7f )
				{
					RectTransform rTransform = ButtonsHUD.GetComponent<RectTransform>();

					Vector2 vTempVal = rTransform.anchorMin;
					vTempVal.x = 0.1f;
					rTransform.anchorMin = vTempVal;

					vTempVal = rTransform.anchorMax;
					vTempVal.x = 0.9f;
					rTransform.anchorMax = vTempVal;
				}
				}
				
				m_eState = State.Visible;
				break;
			case State.Visible:
				
				break;
			// Pops the camera pushed in Show and collapses the menu to zero scale; the summary HUD
			// was already hidden by CloseSummary.
			case State.Hide:
				if (m_GameHUDs)
				{
					m_GameHUDs.SetActive(true);
				}

				TutorialMessage.RestoreMusic();
				m_eState = State.Idle;
				ButtonsHUD.SetActive( false );
				transform.localScale = Vector3.zero;
				CameraManager.Instance.PopCamera();
				break;
			}
		}
	}

	/// <summary>
	/// Only starts from Idle; a call in any other state just logs.
	/// </summary>
	public void Show()
	{
		if ( m_eState == State.Idle )
		{
			HUDSettings.Instance.Disable();
			m_fTimer = 0.0f;
			m_eState = State.Show;
			SoundEffectManager.Instance.PlayClip("gauntlet_start");

			transform.localScale = Vector3.zero;
			TimingManager.Pause();

			if (m_GameHUDs)
			{
				m_GameHUDs.SetActive(false);
			}
		}
		else
		{
			Starship.Log("Cannot show as not idle? " + m_eState);
		}
	}

	/// <summary>
	/// Only acts from Visible; the pause is lifted here, and the rest of the teardown happens in
	/// the Hide state on the next LateUpdate.
	/// </summary>
	public void Hide()
	{
		if (m_locked)
		{
			return;
		}
		if ( m_eState == State.Visible )
		{
			m_fTimer = 0.0f;
			TimingManager.UnPause();
			m_eState = State.Hide;
		}
		else
		{
			Starship.Log("Cannot hide as not visible? " + m_eState);
		}
	}

	private GauntletButtons m_gauntletButtons;
	
	/// <summary>
	/// A zero TimingManager.timeScale is read as the menu being open, so this toggles between Hide
	/// and Show.
	/// </summary>
	public void ShowHide()
	{
		if ( TimingManager.timeScale == 0.0f )
		{
			SleepSettings.GameplayTimeout();
			Starship.Log("Unpause");
			Hide();
		}
		else
		{
			SleepSettings.GameplayTimeout();
			Starship.Log("Pause");
			Show(); 
		}
	}

	public void Lock()
	{
		m_locked = true;
	}

	/// <summary>
	/// Clears the cache so a later Instance lookup searches the scene again.
	/// </summary>
	void OnDestroy()
	{
		m_instance = null;
	}
}
