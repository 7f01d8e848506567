/*
 * Base for a level's sections, which callers begin, poll and end. BeginSection records phase
 * progress, turns on the object and its listed objects, pushes the section camera and fades in.
 * While the section runs, callers ask IsSectionActive, and Update drives OnUpdate or
 * OnUpdateBackground. EndSection pops the camera, copies stateData into the level and restores
 * time scale. Derived sections override the virtual hooks and call these base methods. They end by
 * clearing m_isActive, directly or through a fade method that waits for a full fade out before
 * acting.
 */
using UnityEngine;
using System.Collections;

/// ///////////////////////////////
/// SectionBase
/// Base class for implementing distinct game sections (normally cutscenes or intro sequences)
/// ///////////////////////////////

public class SectionBase : PimpedMonoBehaviour
{
    /// <summary>
    /// Pushed onto the CameraManager stack in BeginSection and popped in EndSection, so the two
    /// must stay paired; when null, the current camera is kept.
    /// </summary>
    public CameraBase sectionCamera;
    public SectionBase nextSection;
    /// <summary>
    /// Whether the section should keep running; set by BeginSection and cleared by derived classes,
    /// the region check, a finished fade or EndSection. While false, Update does nothing.
    /// </summary>
    protected bool m_isActive = false;
    /// <summary>
    /// Guards EndSection so its teardown runs once for each BeginSection; a second EndSection call
    /// only logs.
    /// </summary>
    private bool m_isRunning = false;
    /// <summary>
    /// These three flags mark which fade transition is under way; IsFading ORs them so only one can
    /// start at a time, and each coroutine clears its own flag once the screen is fully faded.
    /// </summary>
    protected bool m_fadingToNextSection = false;
    protected bool m_fadingToPushSection = false;
    protected bool m_fadingToNewUnityScene = false;
    /// <summary>
    /// Target for LoadNextUnityScene; on the interstitial path it is stored in GameGlobals before
    /// switching to the interstitial loader.
    /// </summary>
    public LevelLoad.KnownScenes nextUnityScene = LevelLoad.KnownScenes.None;
    protected bool m_isBackground = false;
	/// <summary>
	/// Region found among the children at BeginSection; when present, leaving it clears m_isActive
	/// inside IsSectionActive.
	/// </summary>
	Region myRegion;


	[Tooltip("If this section the initial section at the start of the level, play these cutscene sections first")]
    public SectionBase[] m_introSections;
    [Tooltip("Prefered location for any intro sections to use (useful for cutscenes)")]
    public Transform m_introSectionLocation;
    protected bool IsFading
    {
        get { return m_fadingToNextSection || m_fadingToPushSection || m_fadingToNewUnityScene; }
    }

    bool m_initialised;

    /// <summary>
    /// When true, scene loads go through the interstitial loader scene rather than straight to the
    /// target.
    /// </summary>
    static bool ms_loadUsingInterstitialScene = true;

    public static int m_nLastPhase = 0;	

    [Tooltip("Set this to specify this section is the start of a phase (-1 means not a phase section)")]
    public int m_PhaseUnlock = -1;
    /// <summary>
    /// Seconds the section still reports active after m_isActive goes false; IsSectionActive counts
    /// this field itself down, so time used up is not restored for a later run.
    /// </summary>
    public float m_exitDelay;

    // Internals for tracking state
    [SerializeField]
    public SectionStateDatum[] stateData; 

    /// <summary>
    /// Both lists are applied deactivate first, then activate, so an object in both ends up active.
    /// </summary>
    public GameObject[] m_gameObjectsToDeactivate;
    public GameObject[] m_gameObjectsToActivate;

    // specific projectilemanager used for this section (if null, use global)
    public ProjectileManager m_projectileManagerToUse;
    
    // ////////
    // Virtual callback functions - these can be overridden by derived classes.
    protected virtual void OnAwake() { }
    protected virtual void OnStart() { }
    public virtual void ActivateFightBox(System.Collections.Generic.List<BadGuyInterface> badGuysToFight) { }
    protected virtual void MovingToBackground() { }
    protected virtual void MovingToForeground(SectionBase previousSection) { }
    protected virtual void OnUpdate() { }
    protected virtual void OnUpdateBackground() { }

    /// ////////
    /// Core functions
    void Awake()
    {
        Starship.Log("*** SectionBase Awake : " + gameObject.name);
        OnAwake();
    }

    void Start()
    {
        Starship.Log("*** SectionBase Start : " + gameObject.name);
        OnStart();
		
		m_initialised = true;
        m_isBackground = false; // force setting background on new sections


    }

    public bool IsInitialised()
    {
        return m_initialised;
    }

    public virtual bool CanActivate()
    {
        return true;
    }

    /// <summary>
    /// The region check runs first and can clear m_isActive, then the exit delay keeps returning
    /// true while it lasts. Example: m_exitDelay 0.3 and a game delta of 0.1 give about three more
    /// true results before false.
    /// </summary>
    public virtual bool IsSectionActive()
	{
		if (m_isActive && myRegion != null)
		{
			m_isActive = myRegion.isInRegion();
		}
			
		if (!m_isActive && m_exitDelay > 0.0f)
		{
			m_exitDelay -= TimingManager.gameDeltaTime;
			return true;
		}
		
		return m_isActive;
    }

    public bool IsSectionInBackground()
    {
        return m_isBackground;
    }

    /// <summary>
    /// Only the first call while in the foreground runs the MovingToBackground hook; afterwards
    /// Update calls OnUpdateBackground instead of OnUpdate.
    /// </summary>
    public void MoveToBackground()
    {
        if (!m_isBackground)
        {
            m_isBackground = true;
            MovingToBackground();
        }
    }

    public void ShowHideActiveList(bool bShow)
    {
        foreach (GameObject obj in m_gameObjectsToActivate)
        {
            if (obj != null)
            {
                obj.SetActive(bShow);
            }
        }
    }

    /// <summary>
    /// Does nothing unless the section is in the background; then reapplies both object lists, runs
    /// the hook with the previous section, fades in and re-enables this section's projectile
    /// manager.
    /// </summary>
    public void MoveToForeground(SectionBase previousSection)
    {
        if (m_isBackground)
        {
            foreach (GameObject obj in m_gameObjectsToDeactivate)
            {
                if (obj != null)
                {
                    obj.SetActive(false);
                }
            }

            foreach (GameObject obj in m_gameObjectsToActivate)
            {
                if (obj != null)
                {
                    obj.SetActive(true);
                }
            }

            m_isBackground = false;
            MovingToForeground(previousSection);
            Singleton<CameraManager>.Instance.FadeIn();

            if (m_projectileManagerToUse)
            {
                m_projectileManagerToUse.enabled = true;
                if (!m_projectileManagerToUse.gameObject.activeSelf)
                {
                    m_projectileManagerToUse.gameObject.SetActive(true);
                }
            }
        }
    }

    public void SetBackground(bool bgnd)
    {
        m_isBackground = bgnd;
    }

    /// <summary>
    /// Invoked half a second after BeginSection; shows the start only if HUDSettings.CurrentPhase
    /// is still above -1 then, so a section begun in between with phase -1 suppresses it.
    /// </summary>
    void ShowLevelStart()
    {
        if(HUDSettings.CurrentPhase > -1)
        HUDSettings.ShowStart(m_PhaseUnlock);
    }
    public virtual void BeginSection()
    {
        Starship.Log("*** SectionBase BeginSection : " + gameObject.name);


        HUDSettings.CurrentPhase = m_PhaseUnlock;
        if (m_PhaseUnlock != -1)
        {
            // The key is the current level, then "_Phase", then the number, set to 1; for example
            // phase 2 writes CurrentLevel + "_Phase2".
            SaveData.SetInt(LevelLoad.CurrentLevel +"_Phase"+ m_PhaseUnlock, 1);
            Singleton<TheGame>.Instance.hero.GetHealth().PhaseReset();//need to reset the shields
            Invoke("ShowLevelStart", 0.5f);
        }
        else
            HUDSettings.CancelStart();

        gameObject.SetActive(true);
        myRegion = GetComponentInChildren<Region>();
        // All run-state flags are reset here, so a section can be begun again after EndSection or
        // an interrupted fade.
        m_isActive = true;
        m_isRunning = true;
        m_isBackground = false;
        m_fadingToNextSection = false;
        m_fadingToPushSection = false;
        m_fadingToNewUnityScene = false;

        if (sectionCamera)
        {
            CameraManager.Instance.PushCamera(sectionCamera);
        }

        if (m_gameObjectsToDeactivate != null)
        {
            foreach (GameObject obj in m_gameObjectsToDeactivate)
            {
                if (obj != null)
                {
                    obj.SetActive(false);
                }
            }
        }

        if (m_gameObjectsToActivate != null)
        {
            foreach (GameObject obj in m_gameObjectsToActivate)
            {
                if (obj != null)
                {
                    obj.SetActive(true);
                }
            }
        }

        if (m_projectileManagerToUse)
        {
            m_projectileManagerToUse.enabled = true;
            if (!m_projectileManagerToUse.gameObject.activeSelf)
            {
                m_projectileManagerToUse.gameObject.SetActive(true);
            }
        }

        // A forced garbage collection runs only when the camera reports a full fade out, before
        // the fade in starts.
        if (CameraManager.Instance.FadingState() == CameraFade.FadedOut)
            System.GC.Collect();

        CameraManager.Instance.FadeIn();
    }

    public virtual void EndSection()
    {
        Starship.Log("*** SectionBase EndSection : " + gameObject.name);
        if (m_isRunning)
        {
            GameGlobals.Get().m_previousSectionName = name;
            gameObject.SetActive(false);
            m_isActive = false;
            m_isRunning = false;

            if (sectionCamera)
            {
                CameraManager.Instance.PopCamera();
            }

            // Store section state data on exit
            foreach (SectionStateDatum datum in stateData)
            {
                // Each datum overwrites the level's entry for its key, so two data with the same
                // key leave the later one.
                Singleton<TheGame>.Instance.level.sectionStateData[datum.key] = datum;
            }

			if (Singleton<BulletTimeEffects>.Exists())
			{
				Singleton<BulletTimeEffects>.Instance.ExitBulletTime();
			}
            TimingManager.SetTimeScale(1.0f, 0.0f);
        }
    }

    // by default - return nextSection
    public virtual SectionBase NextValidSection()
    {
        // Walks the nextSection chain recursively and returns the first section whose CanActivate
        // is true, or null at the end. Example: A to B to C, where B refuses, returns C. A loop of
        // sections that all refuse never returns.
        if(nextSection != null)
        {
            if (nextSection.CanActivate())
            {
                return nextSection;
            }

            return nextSection.NextValidSection();
        }

        return null;
    }

    public virtual void UIButtonClicked(string id)
    {
        switch (id)
        {
            case "Next":
                EndSection();
                break;

            default:
                Starship.Log("Unhandled UI button click: id = " + id);
                break;
        }
    }

    /// <summary>
    /// Fades out and, once the fade level reaches 1, clears m_isActive so IsSectionActive reports
    /// the end after any exit delay. Ignored while any fade transition runs.
    /// </summary>
    public virtual void FadeAndGoToNextSection()
    {
        if (!IsFading)
        {
            m_fadingToNextSection = true;
            Singleton<CameraManager>.Instance.FadeOut();
            StartCoroutine(GoToNextSectionAfterFade());
        }
    }

    private IEnumerator GoToNextSectionAfterFade()
    {
        // Checked once per frame at end of frame; Unity stops the coroutine if the object is
        // deactivated first.
        while (Singleton<CameraManager>.Instance.GetFadeLevel() < 1.0f)
        {
            yield return new WaitForEndOfFrame();
        }
        m_fadingToNextSection = false;
        m_isActive = false;
    }

    /// <summary>
    /// Same fade, then asks the level to push the given section; this section's m_isActive is left
    /// unchanged.
    /// </summary>
    public virtual void FadeAndPushSection(SectionBase section)
    {
        if (!IsFading)
        {
            m_fadingToPushSection = true;
            Singleton<CameraManager>.Instance.FadeOut();
            StartCoroutine(PushSectionAfterFade(section));
        }
    }

    private IEnumerator PushSectionAfterFade(SectionBase section)
    {
        while (Singleton<CameraManager>.Instance.GetFadeLevel() < 1.0f)
        {
            yield return new WaitForEndOfFrame();
        }
        m_fadingToPushSection = false;

        Singleton<TheGame>.Instance.level.PushSection(section);
    }
    
    public virtual void FadeAndLoadUnityScene()
    {
        if (!IsFading)
        {
            m_fadingToNewUnityScene = true;
            Singleton<CameraManager>.Instance.FadeOut();
            StartCoroutine(LoadUnitySceneAfterFade());
        }
    }

    private IEnumerator LoadUnitySceneAfterFade()
    {
        while (Singleton<CameraManager>.Instance.GetFadeLevel() < 1.0f)
        {
            yield return new WaitForEndOfFrame();
        }
        m_fadingToNewUnityScene = false;

        LoadNextUnityScene();
    }

    protected void LoadNextUnityScene()
    {
        SleepSettings.NeverSleep();
        if (!ms_loadUsingInterstitialScene)
        {
            // Backup load directly to target level, without an extra interstitial
            Singleton<LevelLoad>.Instance.SwitchScene(nextUnityScene, true);
        }
        else
        {
            // Load from interstitial scene
            GameGlobals.Get().m_nextScene = nextUnityScene;
            Singleton<LevelLoad>.Instance.SwitchScene(LevelLoad.KnownScenes.InterstitialLoader, true);
        }
    }

    public virtual void HandleGesture(Gesture gesture)
    {
    }

    /// ////////
    /// Callbacks
    void Update()
    {
        if (!m_isActive)
        {
            return;
        }

        if (m_isBackground)
        {
            OnUpdateBackground();
        }
        else
        {
            OnUpdate();
        }
    }
    /// <summary>
    /// Writes the save key for the phase after this one; for example phase 2 writes CurrentLevel +
    /// "_Phase3". Sections with -1 write nothing.
    /// </summary>
    public void ForceUnlockNextPhase()
    {
        if (m_PhaseUnlock >-1)
        {
            SaveData.SetInt(LevelLoad.CurrentLevel + "_Phase" + (m_PhaseUnlock+1), 1);
        }
    }
}
