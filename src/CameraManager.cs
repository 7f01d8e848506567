/*
 * Keeps a stack of CameraBase instances whose top is the current camera, updates that camera and a
 * screen fade each frame, then in LateUpdate copies the camera onto theCamera and passes the fade
 * to its ScreenFade component. Pushing copies the previous camera's current view into the new one
 * so its blend modes decide whether it snaps or eases; popping deactivates the top and hands its
 * end values to the camera below. The fade level runs from 0, clear, to 1, full fade colour, and
 * moves linearly toward a target over fadeTime seconds of real time.
 */
using UnityEngine;
using System.Collections.Generic;

public class CameraManager : Singleton<CameraManager>
{
    private 	float       fadeLevel	  	= 0.0f;
    private 	float 		endFadeLevel  	= 0.0f;
    private     ScreenFade  screenFade      = null;

    [HideInInspector]
    public bool m_fadeWhilstPaused = false;

    public Camera 		theCamera;
    public ScreenRaycaster RayCaster;
    public bool         flyCamEnabled        = false;
    private bool        flyCamPrevEnabled    = false;
    public CameraBase   flyCam;

    private CameraBase 	currentCamera	= null;
    
    private float 		fadeTime		= 1.0f;
    private Color 		fadeColor 		= new Color(0, 0, 0);
    public  List<CameraBase> CameraStack   = new List<CameraBase>();


    /// <summary>
    /// While set, Update skips camera easing, fading and the fly cam toggle, but LateUpdate still
    /// applies the current camera.
    /// </summary>
    static bool m_bPauseUpdate = false;

    public static bool Paused
    {
        get { return m_bPauseUpdate; }
        set { m_bPauseUpdate = value; }
    }


	void Start()
	{
        currentCamera = null;
        m_bPauseUpdate = false;

        if (theCamera != null)
        {
            screenFade = theCamera.GetComponent<ScreenFade>();
        }
	}


	void Update() 
	{
        if (m_bPauseUpdate)
        {
            return;
        }
			
        CameraBase cameraBase = GetCurrentCamera();
        if (cameraBase != null)
        {
            cameraBase.CameraUpdate();
        }

        UpdateFade();


        if (flyCam != null)
        {
            // Comparing with the previous value makes a change of flyCamEnabled push or pop once
            // rather than every frame; popping removes whatever is on top.
            if (flyCamEnabled != flyCamPrevEnabled)
            {
                flyCamPrevEnabled = flyCamEnabled;
                if (flyCamEnabled)
                {
                    PushCamera(flyCam);
                }
                else
                {
                    PopCamera();
                }
            }
        }
	}


	void    LateUpdate()
	{
        CameraBase cameraBase = GetCurrentCamera();	
        if (cameraBase != null)
        {
            cameraBase.CameraLateUpdate();
            if (theCamera != null)
            {
    		    cameraBase.SetCamera(theCamera);

                // The bool cast uses Unity's object check, so a destroyed ScreenFade counts as
                // missing.
                if ((bool)screenFade)
                {
                    screenFade.SetScreenFade(fadeColor, fadeLevel);
                }
            }
        }

	}

	public CameraBase   GetCameraByName(string name)
	{
		// Returns the first CameraBase under the manager's GameObject whose cameraName matches, or
		// null.
		CameraBase[] cameras = gameObject.GetComponentsInChildren<CameraBase>();

		foreach (CameraBase cameraBase in cameras)
		{
			if (cameraBase.GetName() == name)
			{
				return cameraBase;
			}
		}

		return null;
	}

	// Will return null if no cameras exist
	public CameraBase 	GetCurrentCamera()
	{
			return currentCamera;
	}

	public void	PushCamera(string name)
	{
		CameraBase newCamera = GetCameraByName(name);
		if (newCamera != null)
		{
            PushCamera(newCamera, newCamera.positionBlend, newCamera.rotationBlend);
		}
	}

	public void	PushCamera(CameraBase newCamera)
	{
        PushCamera(newCamera, newCamera.positionBlend, newCamera.rotationBlend);
	}

    public void PushCamera(CameraBase newCamera, CameraBase.CameraBlendMode blend)
    {
        PushCamera(newCamera, blend, blend);
    }

    public void PushCamera(CameraBase newCamera, CameraBase.CameraBlendMode posBlend, CameraBase.CameraBlendMode rotBlend)
    {
        int pos = CameraStack.Count;

        if (pos > 32)
        {
            // Only logs; the push still happens.
            Starship.Log("Whoaaa!! More than 32 cameras? Seriously??");
        }

        // With no current camera the new one snaps to its own ends. Otherwise it starts from the
        // old view: Set snaps to its ends, while Blend and DontChange both leave the copied view
        // for CameraUpdate to ease from.
        if (currentCamera == null)
        {
            // Dummy up nothing blend
            newCamera.SetDestinationFromCamera(newCamera, CameraBase.CameraBlendMode.Set, CameraBase.CameraBlendMode.Set);
        }
        else
        {
            newCamera.SetSourceFromCamera(currentCamera);
            newCamera.SetDestinationFromCamera(newCamera, posBlend, rotBlend);
        }

        SetNewCamera(newCamera);

        CameraStack.Add(newCamera);
    }


    public void     PopCamera()
    {
        int pos = CameraStack.Count;
        if (pos > 1)
        {
            // Both axes use the position blend of the camera that will become current; with one or
            // no camera DontChange is passed.
            PopCamera(CameraStack[pos - 2].positionBlend);
        }
        else
        {
            PopCamera(CameraBase.CameraBlendMode.DontChange);
        }
    }

    public void     PopCamera(CameraBase.CameraBlendMode blend)
    {
        PopCamera(blend, blend);
    }

    public void     PopCamera(CameraBase.CameraBlendMode posBlend, CameraBase.CameraBlendMode rotBlend)
    {
        int pos = CameraStack.Count;

        if (pos > 0)
        {
            pos--;

            CameraBase cameraBase = CameraStack[pos];
            cameraBase.gameObject.SetActive(false);
            CameraStack.RemoveAt(pos);

            if (pos > 0)
            {
                // The camera below takes the popped camera's end values under the given modes and
                // becomes current.
                CameraBase prevCameraBase = CameraStack[pos - 1];
                prevCameraBase.SetDestinationFromCamera(cameraBase, posBlend, rotBlend);
                SetNewCamera(prevCameraBase);
            }
        }
        else
        {
      		Starship.Log("Whoaaa!! You can't pop a camera you didn't push.");
        }
    }


    private void SetNewCamera(CameraBase cameraBase)
    {
        // The hook runs before activation, RayCaster's first slot is pointed at theCamera, and
        // ScreenFade is looked up again on every switch.
        cameraBase.CameraMakeActive();
        if (RayCaster)
        {
            RayCaster.Cameras[0] = theCamera;
        }
        cameraBase.gameObject.SetActive(true);
        currentCamera = cameraBase;

        if (theCamera)
        {
            screenFade = theCamera.GetComponent<ScreenFade>();
        }
    }

	// ################
	// Screenfade stuff
	// ################

	public float 	GetFadeLevel()
	{
		return fadeLevel;
	}

	public bool 	IsFading()
	{
		CameraFade cameraFade = FadingState();
		return (cameraFade == CameraFade.FadingIn || cameraFade == CameraFade.FadingOut); 
	}

	public void		FadeOut()
    {
		endFadeLevel = 1.0f;
	}

	public void 	FadeIn()
        {
		endFadeLevel = 0.0f;
	}

	public void 	SetFadeTo(float fadeLevel)
    {
		endFadeLevel = fadeLevel;
	}

	public void 	SetFadeTo(float fadeLevel, float time)
    {
		endFadeLevel = fadeLevel;
		fadeTime     = time;
	}

	public CameraFade 	FadingState()
    {
		// A rising level counts as fading out and a falling one as fading in; the exact equality
		// holds once UpdateFade clamps fadeLevel onto endFadeLevel.
		if (fadeLevel < endFadeLevel)
        {
			return CameraFade.FadingOut;
		}
		else if (fadeLevel > endFadeLevel)
        {
			return CameraFade.FadingIn;
		}
		else
        {
            if (endFadeLevel == 0.0f)
            {
                return CameraFade.FadedIn;
            }
            else if (endFadeLevel == 1.0f)
            {
				return CameraFade.FadedOut;
			}
			else
            {
				return CameraFade.PartiallyFaded;
			}
		}
	}

    public void         SetFadeColour(Color newFadeColour)
    {
        fadeColor = newFadeColour;
    }

    public void         FlashScreen()
    {
        // Jumps to full fade colour and clears over 0.3 seconds; fadeTime stays 0.3 for later
        // fades until SetFadeTo with a time changes it.
        fadeLevel = 1.0f;
		endFadeLevel = 0.0f;
        fadeTime = 0.3f;
    }

    public void         UpdateFade()
    {
        if (TimingManager.IsPaused && !m_fadeWhilstPaused)
        {
            return;
        }

        // A fadeTime no longer than one frame snaps to the target; otherwise the level steps by
        // realDeltaTime/fadeTime and is clamped, e.g. fadeTime 1 with 0.02 s frames takes 50
        // frames from 0 to 1.
        if (fadeTime <= TimingManager.realDeltaTime)
        {
            fadeLevel = endFadeLevel;
        }
        else if (fadeLevel < endFadeLevel)
        {
            fadeLevel += TimingManager.realDeltaTime / fadeTime;
            if (fadeLevel > endFadeLevel)
            {
                fadeLevel = endFadeLevel;
            }
        }
        else if (fadeLevel > endFadeLevel)
        {
            fadeLevel -= TimingManager.realDeltaTime / fadeTime;
            if (fadeLevel < endFadeLevel)
            {
                fadeLevel = endFadeLevel;
            }
        }
    }

}
