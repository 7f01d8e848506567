using UnityEngine;

/// <summary>
/// Manages time scale changes, and keeps the fixed timestep in sync
/// </summary>
public class TimingManager : MonoBehaviour 
{
	/// <summary>
	/// Created on first use under the persistent root and kept across scene loads, so every static
	/// call shares one instance.
	/// </summary>
	private static TimingManager ms_instance = null;
	
	//stores the current time scale
	public static float timeScale
	{
		get
		{
			return UnityEngine.Time.timeScale;
		}
	}
	
	//stores the delta unscaled time for the current frame
	public static float realDeltaTime
	{
		get
		{
			return UnityEngine.Time.unscaledDeltaTime;
		}
	}
	
	//stores the delta game scaled time for the current frame 
	public static float gameDeltaTime
	{
		get
		{
			return UnityEngine.Time.deltaTime;
		}
	}
	
	/// <summary>
	/// Captured only while still zero, so the first value survives a disable and enable.
	/// </summary>
	private float			m_originalFixedDeltaTime	= 0.0f;		// Fixed delta time time value used by the Unity engine

	private float			m_startScale				= 1.0f;
	private float			m_targetScale				= 1.0f;
	
	private bool			m_scalingTime				= false;
	private float			m_scalingDuration			= 0.0f;
	private float			m_scalingElapsed			= 0.0f;
	private bool			m_bPaused					= false;
	private int				m_numUpdatesSincePaused		= 0;

	//changes the time scale gradually (or snaps) to the target
	public static void SetTimeScale(float scale, float duration = 0.0f)
	{		
		instance.SetTimeScaleInternal(scale, duration);
	}
	
	//gets the singleton TimingManager
	private static TimingManager instance
	{
		get
		{
			if (ms_instance != null)
			{
				return ms_instance;
			}
			
			// Create a game object so that we have something to attach the component to
			var gameObj = new GameObject("TimingManager");
			gameObj.transform.parent = PersistentRuntimeObjects.GetRootObject().transform;
			DontDestroyOnLoad(gameObj);
			
			// Add the component and store it in the member variable
			ms_instance = gameObj.AddComponent<TimingManager>();
			
			return ms_instance;
		}
	}
	
	private float m_PreviousTimescale = 1f;
    public static bool IsPaused
    {
        get
        {
            return instance.m_bPaused;
        }
    }
    public static bool IsPausedRecently
    {
        // Excpanded to include 5 frames to ignore to simplfy logic in a few scripts. Previously levelmanager had to ignore 5 frames after the game became unpaused to prevent poor screen fade duraction due to some strange interaction with how Unity deals with timeScale==0. This solves it.
        get
        {
            // The counter resets every Update while paused, so this stays true for five Updates
            // after unpausing.
            return instance.m_bPaused || instance.m_numUpdatesSincePaused < 5;
        }
    }    
    
    public static void Pause()
    {
        if (!instance.m_bPaused)
        {
            // Saved only on the first call, so a repeated Pause cannot store the zero scale.
            instance.m_PreviousTimescale = timeScale;
            // Must run before the flag is set, because SetTimeScaleInternal ignores requests while
            // paused.
            SetTimeScale(0, 0f);
            instance.m_bPaused = true;
        }
    }
    
    public static void UnPause()
    {
        // Cleared first so the following SetTimeScale is not ignored.
        instance.m_bPaused = false;
        SetTimeScale(instance.m_PreviousTimescale, 0f);
    }
    
    public static void Reset()
    {
        instance.m_PreviousTimescale = 1f;
        UnPause();
    }

	private void OnEnable()
	{
		// Store the Unity engine values -- might not be necessary, but just in case
		if (m_originalFixedDeltaTime <= 0.0f) 
		{
			m_originalFixedDeltaTime = UnityEngine.Time.fixedDeltaTime;		// Fixed time delta value Unity engine uses
		}
		
	}
	
	private void OnDisable() 
	{
		// Reset the stored engine values before it is turned off, just in case
		UnityEngine.Time.timeScale = 1.0f;
		UnityEngine.Time.fixedDeltaTime = m_originalFixedDeltaTime;
	}

	private void Update() 
	{
		if (m_scalingTime)
		{
			// Track time
			m_scalingElapsed += realDeltaTime;
			// Start 1, target 0.25, half elapsed gives a scale of 0.625.
			float percentage = m_scalingElapsed / m_scalingDuration;
			if (percentage >= 1.0f)
			{
				percentage = 1.0f;
				m_scalingTime = false;
			}
		
			// Figure the new scale out
			float newScale = m_startScale + (m_targetScale - m_startScale) * percentage;
		
			// Set the time scale
			UnityEngine.Time.timeScale = newScale;
		
			// Also adjust the fixed delta so that the physics engine updates at the correct scale
 			UnityEngine.Time.fixedDeltaTime = instance.m_originalFixedDeltaTime * UnityEngine.Time.timeScale;
		}
		if (m_bPaused)
		{
		    m_numUpdatesSincePaused = 0;
		}
		else 
	    {
		    m_numUpdatesSincePaused++;
		}
	}
	
	private void SetTimeScaleInternal(float scale, float duration)
	{		
		// Requests made while paused are dropped, not queued.
		if (m_bPaused)
		    return;

		if (duration <= 0.0f)
		{
			// Set the time scale
			UnityEngine.Time.timeScale = scale;
		
			// Also adjust the fixed delta so that the physics engine updates at the correct scale
 			UnityEngine.Time.fixedDeltaTime = instance.m_originalFixedDeltaTime * UnityEngine.Time.timeScale;
			
			m_scalingTime = false;
		}
		else
		{
			// Do the interpolation thing
			m_scalingTime = true;
			m_startScale  = UnityEngine.Time.timeScale;
			m_targetScale = scale;
			m_scalingDuration = duration;
			m_scalingElapsed = 0.0f;
		}
		
	}
}
