/*
 * Runs the title orbit. BeginSection hides the thought bubble, starts the camera fully faded,
 * shows the splash logo at zero alpha and plays a looping, locked ambience clip. Update waits five
 * frames, then starts the camera fade-in and fades the logo up and back down. A gesture, or an
 * automatic tap in test mode, tells the camera to exit its orbit. Once the camera reports
 * finished, the section deactivates. EndSection hides the logo and stops the ambience.
 */
using UnityEngine;


public class TreeHouseCameraOrbitScene : SectionBase
{
    enum Mode
    {
        Normal,
        Finished
    }

    int mode;

	public GameObject thoughtBubbleToDeactivate;

	SoundEffectManager.Emitter m_sfxUA;
	
	// fade in stuff
	public UnityEngine.UI.Image splashScreenLogo;

	private float uiAlpha = -0.25f;
    /// <summary>
    /// Frame countdown; the fade-in block below runs exactly once, on the fifth Update, and the
    /// counter keeps decreasing after that.
    /// </summary>
    int ticksToFadeIn = 5;
	private float fadeOutTimer = 2.0f;
	/// <summary>
	/// Starts at -1, so the clamped fade-up factor stays 0 for one second and then ramps to 1 over
	/// the next second.
	/// </summary>
	private float fadeUpLogoTimer = -1.0f;

	private bool m_persistTouchToStart;


	private static byte AlphaByte(float a)
	{
		return (byte)(Mathf.Clamp01(a) * 255.0f);
	}
	
	private static void SetAlpha(UnityEngine.UI.Image panel, float a)
	{
		Color c = panel.color;
		c.a = Mathf.Clamp01(a);
		panel.color = c;
	}
	

	private void StartFadeIn()
	{
		uiAlpha = -0.25f;
	}
	
	private void DoCamFadeIn()
	{
		if (sectionCamera)
		{
			TreeHouseCam cam = sectionCamera as TreeHouseCam;
			cam.SetFadeTo(0.0f, 1.0f);
		}
	}
	
	
	

    public override void BeginSection()
    {
		thoughtBubbleToDeactivate.SetActive(false);


        mode = (int)Mode.Normal;

		// auto-tap to start
		if (AndroidDebugStartup.runningTestMode)
		{
			Invoke("TestTap", 4.0f);
		}

        base.BeginSection();

        if (sectionCamera)
        {
            TreeHouseCam cam = sectionCamera as TreeHouseCam;
            cam.SetFadeTo(1.0f, 0.0f);
        }
		
		
        if (splashScreenLogo != null)
        {
            splashScreenLogo.gameObject.SetActive(true);
            SetAlpha(splashScreenLogo, 0.0f);
        }
		
		m_sfxUA = Singleton<SoundEffectManager>.Instance.PlayClip("urban_ambience", 1.0f, true);
		if (m_sfxUA != null)
		{
			m_sfxUA.isLocked = true;
		}
	}

    public override void EndSection()
    {
        if (splashScreenLogo != null)
        {
            splashScreenLogo.gameObject.SetActive(false);
        }
		
		Singleton<SoundEffectManager>.Instance.StopClip(m_sfxUA, 0.0f);

        base.EndSection();
    }


	private void TestTap()
	{
		HandleGesture(null);
	}
	
	
	/// <summary>
	/// Ignores the gesture, which is null when it comes from TestTap.
	/// </summary>
	public override void HandleGesture(Gesture gesture)
	{
        if (sectionCamera)
		{
			TreeHouseCam cam = sectionCamera as TreeHouseCam;
			cam.ExitOrbit();
			m_persistTouchToStart = false;
			Singleton<SoundEffectManager>.Instance.PlayClip("start_button_press");
		}
	}
	
    void Update()
    {
        ticksToFadeIn--;
        if (ticksToFadeIn > 0)
        {
            return;
        }

        if (ticksToFadeIn == 0)
        {
            Invoke("StartFadeIn", 9);
            DoCamFadeIn();
        }

		// The quarter rate makes the starting 2.0 last eight seconds before the logo is switched
		// off.
		fadeOutTimer -= Time.deltaTime * 0.25f;
		
        if (splashScreenLogo != null)
        {
			if (fadeOutTimer < 0.0f)
			{
	           splashScreenLogo.gameObject.SetActive(false);
			}
			else
			{
				float fadeUp = Mathf.Clamp01(fadeUpLogoTimer);
				fadeUpLogoTimer += Time.deltaTime;
				// Alpha is the product of the two timers. For example, 1.5 s after the fade
				// starts, fadeUp is 0.5 and fadeOutTimer is 1.625, giving 0.8125; values above 1
				// are clamped by SetAlpha.
				SetAlpha(splashScreenLogo, fadeOutTimer * fadeUp);
			}
        }
		
        if (sectionCamera)
        {
            TreeHouseCam cam = sectionCamera as TreeHouseCam;
            if (mode == (int)Mode.Normal)
            {
                if (cam.isFinished())
                {
                    // Moves mode from Normal to Finished, so this check and the deactivation
                    // happen only once.
                    mode++;
                    m_isActive = false;
                }
            }
        }
    }
}
