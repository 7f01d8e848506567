/*
 * Runs the wrist-gauntlet pause overlay, with ShowHide calling Hide if TimingManager is paused and
 * Show if it isn't. When m_camera is set, Show pauses game time, switches to the wrist camera and
 * tints the tonemap; it always pauses audio and starts the state machine. Update then moves
 * through Show (mesh slides up), ScaleUp (reticule grows and buttons appear) and FadeIn (images
 * become opaque) to Visible, timed with real frame time. ShowHelp and HideHelp turn the reticule
 * half a turn into and out of the Help state that shows tutorials. Hide undoes Show's pausing,
 * camera, HUD and tonemap changes and returns to Idle.
 */
using UnityEngine;
using UnityEngine.UI;

public class GauntletOverlay : MonoBehaviour
{
	public Camera m_camera;
	public GauntletMenuCamera WristCamera;
	public Transform GauntletBone;
	public GameObject m_Gauntlet;
	public GameObject m_HeavyGauntlet;
	public GameObject m_HUDgauntlet;
	public GameObject m_HUDgauntletHeavy;
	
	public GameObject m_HUDbuttons;
	public GameObject m_PauseButton;
	public Sprite m_PausePlayImage;
	public float m_Saturation;
	public float m_Luminosity;
	
	public float m_CameraHeightOffset = 1.0f;
	public float m_CameraFacingOffset = 0.5f;
	
	public GameObject m_Reticule;
	public GameObject m_mesh;
	public UnityEngine.UI.Image[] m_Images;

	public AnimationCurve m_MoveCurve;
	public AnimationCurve m_SpinCurve;

	public float m_MoveDistance = 0.1f;
	public float m_MoveTime = 0.3f;
	public float m_ScaleUpTime = 0.3f;
	public float m_FadeInTime = 0.2f;
	public float m_SpinTime = 0.5f;

	public TutorialMessage m_Tutorials;
		
	private MyTonemap m_tonemap;
	
	/// <summary>
	/// Idle while hidden, Visible when the menu can be used, Help while tutorials show; the other
	/// states are timed transitions that Update advances.
	/// </summary>
	private enum State
	{
		Idle,
		Show,
		ScaleUp,
		FadeIn,
		Spin,
		BackSpin,
		Visible,
		Help
	}
	
	private State m_state = State.Idle;
  	/// <summary>
  	/// Seconds of real time since the current phase began; it is reset to zero as Show, ScaleUp,
  	/// FadeIn, Spin and BackSpin begin.
  	/// </summary>
  	private float m_fTimer = 0.0f;
	private Sprite m_PauseSprite;
	private Vector3 m_InitialPosition;
	/// <summary>
	/// Reticule scale taken from the scene in Start; the reticule is held at unit scale until
	/// ScaleUp grows it back to this value.
	/// </summary>
	private Vector3 m_InitialScale;
	/// <summary>
	/// Resting mesh position lowered by m_MoveDistance; with 0.1, the mesh starts 0.1 units below
	/// rest when Show begins.
	/// </summary>
	private Vector3 m_StartFadePosition;
	private Quaternion m_InitialRotation;
	private GauntletButtons m_gauntletButtons;
	/// <summary>
	/// Set in Awake and cleared in OnDestroy; read through the static instance property.
	/// </summary>
	private static GauntletOverlay m_instance = null;
	
	/// <summary>
	/// Press sounds; the sound manager picks one at random for each help spin, in either direction.
	/// </summary>
	private string[] strSFXIDs = (new string[]{
		"gauntlet_press_1",
		"gauntlet_press_2",
		"gauntlet_press_3",
		"gauntlet_press_4",
		"gauntlet_press_5",
		"gauntlet_press_6",
		"gauntlet_press_7",
		"gauntlet_press_8"
	} );



	void Start()
	{
		// Starts inactive; Show activates it so Update runs.
		gameObject.SetActive(false);
		
		if (m_mesh)
		{
	  		m_InitialPosition = m_mesh.transform.position;
			m_StartFadePosition = m_InitialPosition + Vector3.down * m_MoveDistance;
		}
		
		if (m_Reticule)
		{
			m_InitialScale = m_Reticule.transform.localScale;
			m_Reticule.transform.localScale = Vector3.one;
		}
		m_tonemap = Singleton<CameraManager>.Instance.theCamera.GetComponent<MyTonemap>();
		
		
		// Upright reticule orientation; Spin and BackSpin rotate relative to it.
		m_InitialRotation = m_Reticule.transform.rotation;
		
	}
	
	void SetImageAlpha(float fAlpha)
	{
		// Null entries are skipped, and only the alpha channel changes, so each image keeps its
		// tint.
		foreach (Image image in m_Images) 
		{
			if (image)
			{
				var color = image.color;
				color.a = fAlpha;
				image.color = color;
			}
		}		
	}
	
	void Update()
	{
		// Real frame time instead of game time, since Show pauses the TimingManager while these
		// animations run.
		m_fTimer += TimingManager.realDeltaTime;
		switch (m_state)
		{
			case State.Show:
			if (m_mesh)
			{
				// The curve is sampled at normalised time: with m_MoveTime 0.3, it is sampled at
				// 0.5 after 0.15 s. The phase ends only when the curve's value reaches 1, so the
				// curve needs to end at 1 or above.
				float fLerp = m_MoveCurve.Evaluate(m_fTimer/m_MoveTime);
				if (fLerp < 1.0f)
				{
 					m_mesh.transform.position = Vector3.Lerp(m_StartFadePosition, m_InitialPosition, fLerp);
				}
				else
				{
					m_mesh.transform.position = m_InitialPosition;
					m_fTimer = 0.0f;
					m_state = State.ScaleUp;
					// Music is ducked only after the mesh finishes sliding; if there is no mesh,
					// this call is skipped.
					TutorialMessage.DuckMusic();
				}
			}
			else
			{
				m_fTimer = 0.0f;
				m_state = State.ScaleUp;
			}
			break;

			case State.ScaleUp:
			if (m_Reticule)
			{
				float fLerp = m_MoveCurve.Evaluate(m_fTimer/m_ScaleUpTime);
				if (fLerp < 1.0f)
				{
					// Also uses m_MoveCurve, this time over m_ScaleUpTime, to grow the reticule
					// from unit scale to its scene scale.
					m_Reticule.transform.localScale = Vector3.Lerp(Vector3.one, m_InitialScale, fLerp);
				}
				else
				{
					m_Reticule.transform.localScale = m_InitialScale;
					m_HUDbuttons.SetActive(true);
					GauntletButtons buttons = m_HUDbuttons.GetComponent<GauntletButtons>();
					
					// wait until the UI is visible.
					Animator treehouseButtonAnimator = buttons.m_TreehouseButton.GetComponent<Animator>();
					// The treehouse button's animator runs only while ProgressUI's ready-to-craft
					// total is above zero.
					if(treehouseButtonAnimator)
					{
						int missionsReadyToBeCrafted = ProgressUI.GetReadyToCraftTotal() ;
						if(missionsReadyToBeCrafted > 0)
						{
							treehouseButtonAnimator.enabled = true ;
						}
						else
						{
							treehouseButtonAnimator.enabled = false ;
						}
					}
					
					// Images are set fully transparent before FadeIn, so they don't appear at
					// their scene alpha for a frame.
					SetImageAlpha(0.0f);
					m_fTimer = 0.0f;
					m_state = State.FadeIn;
				}
			}
			else
			{
				m_HUDbuttons.SetActive(true);
				SetImageAlpha(0.0f);
				m_fTimer = 0.0f;
				m_state = State.FadeIn;
			}
			break;

			case State.FadeIn:
			// With no images, the fade is skipped and the menu becomes Visible at once.
			if (m_Images.Length > 0)
			{
				float fLerp = m_MoveCurve.Evaluate(m_fTimer/m_FadeInTime);
				if (fLerp < 1.0f)
				{
					SetImageAlpha(fLerp);
				}
				else
				{
					SetImageAlpha(1.0f);
					m_state = State.Visible;
				}
			}
			else
			{
				m_state = State.Visible;
			}
			break;
			
			
			case State.Spin:
			// Spin and BackSpin end on elapsed time rather than on the curve value, so the curve
			// only shapes the turn.
			if (m_fTimer < m_SpinTime)
			{
				float fLerp = m_SpinCurve.Evaluate(m_fTimer/m_SpinTime);
				// Turns the reticule from 0 to -180 degrees about its z axis; the 180 lock below
				// gives the same orientation as -180.
				m_Reticule.transform.rotation = m_InitialRotation * Quaternion.Euler(0.0f, 0.0f, -180.0f * fLerp);
			}
			else
			{
				m_state = State.Help;
				
				// lock to a good angle for tutorial text to be readable.
				m_Reticule.transform.rotation = m_InitialRotation * Quaternion.Euler(0.0f, 0.0f, 180.0f);
				m_Tutorials.gameObject.SetActive(true);
				if (LevelLoad.CurrentLevel == LevelLoad.KnownScenes.ArenaCrashSite) 
				{
					TutorialMessage.Instance.m_TutorialSet = 2; // extra top row for boss level
				}
				else if (LevelLoad.CurrentLevel != LevelLoad.KnownScenes.MainRail1) 
				{
					TutorialMessage.Instance.m_TutorialSet = 0; // summary, skills, toys for other levels	
				}
				// if LevelLoad.KnownScenes.MainRail1 : don't change TutorialSet to restore last-used tab
				TutorialMessage.Instance.StartTutorial(true);
				GauntletButtons buttons = m_HUDbuttons.GetComponent<GauntletButtons>();
				buttons.m_BackButton.SetActive(true);
				
			}
			break;

			case State.BackSpin:
			if (m_fTimer < m_SpinTime)
			{
				float fLerp = m_SpinCurve.Evaluate(m_fTimer/m_SpinTime);
				// Runs from -180 back to 0 degrees, the reverse of Spin.
				m_Reticule.transform.rotation = m_InitialRotation * Quaternion.Euler(0.0f, 0.0f, -180.0f + 180.0f * fLerp);
			}
			else
			{
				m_state = State.Visible;
				m_Reticule.transform.rotation = m_InitialRotation * Quaternion.Euler(0.0f, 0.0f, 0.0f);
				// Buttons hidden by ShowHelp return only once the reticule is upright again.
				m_HUDbuttons.SetActive(true);
			}
			break;
		
		}
	}

	public void ShowHelp()
	{
		// Buttons are hidden even when the state isn't Visible, and in that case no spin starts.
		m_HUDbuttons.SetActive(false);
		if (m_state == State.Visible)
		{
			Singleton<SoundEffectManager>.Instance.PlayRandomClip(strSFXIDs);
			m_fTimer = 0.0f;
			m_state = State.Spin;
		}
	}
	
	public void HideHelp()
	{
		// Ignored unless help is fully open, so a back press during the Spin transition does
		// nothing.
		if (m_state == State.Help)
		{
			Singleton<SoundEffectManager>.Instance.PlayRandomClip(strSFXIDs);
			TutorialMessage.Instance.HideGauntletHelp();
			m_fTimer = 0.0f;
			m_state = State.BackSpin;			
		}
	}
	
	//-------------------------------------------------------------------------------
	private void SetCamera()
	{
		if (WristCamera) 
		{
		     Singleton<CameraManager>.Instance.PushCamera( WristCamera );
			
			// The camera sits m_CameraHeightOffset above the gauntlet bone and
			// m_CameraFacingOffset ahead along the hero's facing. With the defaults 1.0 and 0.5, a
			// bone at (0,1,0) on a hero facing +z gives (0,2,0.5).
			Vector3 cameraPosition = GauntletBone.transform.position;
			Matrix4x4 m = Matrix4x4.TRS(Singleton<TheGame>.Instance.hero.transform.position, Singleton<TheGame>.Instance.hero.transform.rotation, Vector3.one);
			// Column 2 of the matrix is the hero's local z axis, its forward direction.
			Vector3 forward = m.GetColumn(2);
			cameraPosition.y += m_CameraHeightOffset;
			cameraPosition += forward * m_CameraFacingOffset;

			WristCamera.SetCameraPositionAndRotation(cameraPosition, Singleton<TheGame>.Instance.hero.transform.rotation);
		}
		
		// sync glove and hud
		if (m_Gauntlet && m_HUDgauntlet)
		{
			// The HUD gauntlet copies the three DstColor shader colours from the worn gauntlet, so
			// both match.
			Color dst1 = m_Gauntlet.GetComponent<Renderer>().material.GetColor("DstColor1");
			Color dst2 = m_Gauntlet.GetComponent<Renderer>().material.GetColor("DstColor2");
			Color dst3 = m_Gauntlet.GetComponent<Renderer>().material.GetColor("DstColor3");

			
			m_HUDgauntlet.GetComponent<Renderer>().material.SetColor("DstColor1", dst1);
			m_HUDgauntlet.GetComponent<Renderer>().material.SetColor("DstColor2", dst2);
			m_HUDgauntlet.GetComponent<Renderer>().material.SetColor("DstColor3", dst3);
			if (m_HUDgauntletHeavy && m_HeavyGauntlet)
			{
				m_HUDgauntletHeavy.GetComponent<Renderer>().material.SetColor("DstColor1", dst1);
				m_HUDgauntletHeavy.GetComponent<Renderer>().material.SetColor("DstColor2", dst2);
				m_HUDgauntletHeavy.GetComponent<Renderer>().material.SetColor("DstColor3", dst3);

			
				// The heavy HUD gauntlet is shown only while the worn heavy gauntlet is active in
				// the hierarchy.
				m_HUDgauntletHeavy.SetActive(m_HeavyGauntlet.activeInHierarchy);
			}
		}
	}
	
	private void Show()
	{
		// Activating the object lets Update run the opening animation.
		gameObject.SetActive(true);
		AudioListener.pause = true;

		SleepSettings.GauntletTimeout();

		// Without m_camera, the pause, camera, tonemap and pause-button steps are skipped, but the
		// state machine still starts.
		if(m_camera != null)
		{
			if (CharacterIntroductions.Instance)
			{
				CharacterIntroductions.Instance.HideIntro();
			}		
			
			TimingManager.Pause();
			
			m_camera.gameObject.SetActive(true);
			m_gauntletButtons = m_HUDbuttons.GetComponent<GauntletButtons>();
			
			if (m_tonemap)
			{
				// Hide puts back the tonemap's stored original values.
				m_tonemap.Saturation = m_Saturation;
				m_tonemap.lumMul = m_Luminosity;
			}

			
			if (m_PauseButton)
			{
				m_PauseButton.SetActive(false);
			}
			SetCamera();

		}
		m_gauntletButtons.m_ResumeButton.SetActive(true);
		HUDSettings.Instance.Disable();

		m_fTimer = 0.0f;
		m_state = State.Show;

		Singleton<SoundEffectManager>.Instance.PlayClip("gauntlet_start");
     	if (m_mesh) 
	  	{
	  		// Resets the animated pieces, so every open replays the slide, scale and fade from the
	  		// start.
	  		m_mesh.transform.position = m_StartFadePosition;
	    }
		if (m_Reticule)
		{	
			m_Reticule.transform.localScale = Vector3.one;
		}
		m_HUDbuttons.SetActive(false);
		
		
		// The default is true, so the first open with nothing saved sends the pause-menu analytics
		// event and stores false; later opens skip the event.
		bool didPause = SaveData.GetBool("FoundPauseMenu", true);
		if(didPause) {
			SaveData.SetBool("FoundPauseMenu", false);
            analyticsSend.SendEvent( analytics_events.pause_menu_used);
		}
		
		// If aspect ratio is > 16:9, move the ui together from both edges to fill in the gap.
		if (((float)Screen.width/(float)Screen.height) > 1.7f) 
		{
			RectTransform transform = m_HUDbuttons.GetComponent<RectTransform>();
			Vector2 anchorMin = transform.anchorMin;
			anchorMin.x = 0.1f;
			transform.anchorMin = anchorMin;
			
			Vector2 anchorMax = transform.anchorMax;
			anchorMax.x = 0.9f;
			transform.anchorMax = anchorMax;
		}
	}
	
	private void Hide()
	{
		AudioListener.pause = false;

		SleepSettings.GameplayTimeout();

		if(m_camera != null)
		{
			TimingManager.UnPause();
			m_HUDbuttons.SetActive(false);
		
			m_camera.gameObject.SetActive(false);
			// Removes the wrist camera that SetCamera pushed during Show.
			Singleton<CameraManager>.Instance.PopCamera();
			m_PauseButton.SetActive(true);

			HUDSettings.Instance.Enable();
		
			TutorialMessage.RestoreMusic();
			if (m_tonemap)
			{
				m_tonemap.Saturation = m_tonemap.originalSaturation;
				m_tonemap.lumMul = m_tonemap.originalLumMul;
			}

			
		}
		
		// CanForcePause requires Idle.
		m_state = State.Idle;
	}
	
	public void ShowHide()
	{
		if(m_camera != null)
		{
			// The paused flag doubles as the open flag: if time is paused, the overlay is open and
			// gets closed.
			if (TimingManager.IsPaused) 
			{
				Hide();
			}
			else 
			{
				Show();
			}
		
			Singleton<SoundEffectManager>.Instance.PlayClip("start_button_press");
		
		}
	}
	
	public bool CanForcePause()
	{
		// True only when the overlay is hidden, time isn't paused and the pause button is active
		// in the hierarchy.
		return (m_camera != null && m_PauseButton != null && m_PauseButton.activeInHierarchy &&
				m_state == State.Idle && !TimingManager.IsPaused);
	}
	
	public bool CanForceResume()
	{
		// Resuming is allowed only from the Visible menu, not during transitions or while help is
		// open.
		return (m_camera != null && m_state == State.Visible &&
				TimingManager.IsPaused);
	}
	
	public static GauntletOverlay instance { get { return m_instance; } }

	void OnDestroy()
	{
		m_instance = null; 
	}
	void Awake()
	{
		// save off instance so we can get at it later.
		m_instance = this;
	}

}
