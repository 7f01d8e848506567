/*
 * Runs a rail section in which the hero flies along a spline through m_splineFollower. Each frame
 * it pushes tuning values onto the hero and applies speed-trigger multipliers. It also watches for
 * the end of the spline and then moves on to the next section or Unity scene. It can divert the
 * hero onto an entry spline into a sub-arena: TriggerSubArena starts this, and OnUpdate finishes
 * it by pushing the arena section. MovingToForeground brings the hero back along the nearest exit
 * spline, after which the main spline cached in OnAwake is restored. In sight-seeing mode single
 * taps cycle rail, first-person and fly-by cameras on the CameraManager stack; otherwise gestures
 * go to the hero.
 */
using UnityEngine;

public class RailSceneBase : SectionBase
{
    [System.Serializable]
    public class DebugData
    {
        public Transform[] m_debugStartTransforms;
        public int m_debugStartTransformIndex = -1;
    }

    public DebugData m_debugData;

    // rail data
    public SplineFollower m_splineFollower;
    public bool m_loopSpline = false;
    public bool m_startInHoverPosition = false;

    /// <summary>
    /// Cached in OnAwake, because transits overwrite m_splineFollower.m_spline; it is put back when
    /// the hero returns to the rail.
    /// </summary>
    private Spline m_mainRailSpline;

    public float m_camStartDistance = 3f;
    public float m_camDistanceMin = 1.8f;
    public float m_camDistanceMax = 4.5f;
    public float m_camVerticalOffsetScale = 0.1f;

    public float m_heroPositionSmoothing;
    public float m_heroRotationSmoothing;
    public float m_heroBankSmoothing;
    public float m_heroYawScale = 1f;
    public float m_heroRollScale = 1f;

    protected GameObject m_optionalTargetToFace;

    public CameraBase m_firstPersonCam;
    public CameraBase m_flyByCam;
    public GameObject m_firstPersonHUD;
    public float m_flybyOffsetDistance = 20f;
    /// <summary>
    /// Rail distance at which the current fly-by camera was placed; OnUpdate re-places the camera
    /// after m_flybyDistance more travel.
    /// </summary>
    private float m_flybyStartDistance;
    public float m_flybyDistance = 40f;
    /// <summary>
    /// Offset in the rotation frame of the follower's target transform; StartFlyBy uses it or its
    /// negation at random.
    /// </summary>
    public Vector3 m_flybyOffset;
    public bool m_autoRepeatFlyby = false;

    public bool m_sightSeeingMode = false;
    public bool m_allowSightSeeingAltCameras = true;

    // enemy waves
    public RailWaveManager m_railWaveManager;

    //Hero target transform
    public Transform m_heroTargetTransform;

    /// <summary>
    /// Single taps in sight-seeing mode cycle Rail -&gt; FirstPerson -&gt; FlyBy -&gt; Rail. Rail
    /// means this class has no camera pushed; the other two modes each have one pushed camera that
    /// must be popped on leaving.
    /// </summary>
    protected enum CameraMode
    {
        Rail,
        FirstPerson,
        FlyBy
    }

    protected CameraMode m_camMode;

    /// <summary>
    /// Set by TriggerSubArena and read again when returning, to find that trigger's exit splines
    /// and arena.
    /// </summary>
    private RailSceneSubArenaTriggerData m_lastRailSceneSubArenaTrigger;
    /// <summary>
    /// True from TriggerSubArena until OnUpdate finishes the entry or the exit; while set, OnUpdate
    /// skips the end-of-spline and fly-by checks and gestures reach only the base class.
    /// </summary>
    private bool m_transitingBetweenRailAndSubArena = false;
    private bool m_transitingTowardsSubArena = false;
    /// <summary>
    /// Entry only: the hero keeps following the main rail until it passes the entry spline's first
    /// node, then this clears and the follower switches to m_transitSpline.
    /// </summary>
    private bool m_needTransferToTransitSpline = true;
    private Spline m_transitSpline;

    /// <summary>
    /// base.HandleGesture runs exactly once on every path; the transit branch calls it early and
    /// returns so neither the hero nor the camera toggles see the gesture. Input is also skipped on
    /// the first frame after a pause ends, because m_wasPausedLastFrame is refreshed in OnUpdate.
    /// </summary>
    public override void HandleGesture(Gesture gesture)
    {
        if(!TimingManager.IsPaused && !m_wasPausedLastFrame)
        {
            if(m_transitingBetweenRailAndSubArena)
            {
                base.HandleGesture(gesture);
                return; // consume input
            }


            if (!m_sightSeeingMode)
            {
                Singleton<TheGame>.Instance.hero.HandleGesture(gesture);
            }
            else if (ShouldAllowTaps())
            {
                // Alt sight-seeing camera control
                if (gesture is TapGesture)
                {
                    TapRecognizer tap = gesture.Recognizer as TapRecognizer;

                    if (tap.RequiredTaps == 1)
                    {
                        // Alternative to double tap for switching cameras. Single tap will toggle them
                        if (m_camMode == CameraMode.Rail)
                        {
                            // Have to actually enable the hero here to allow its visibility to be disabled by
                            // the first person camera behaviours...which are badly designed
                            SetEnableHero(false);
                            // The pushed first-person camera is popped later by StartFlyBy,
                            // because the mode is no longer Rail.
                            Singleton<CameraManager>.Instance.PushCamera(m_firstPersonCam);
                            m_camMode = CameraMode.FirstPerson;
                        }
                        else if (m_camMode == CameraMode.FirstPerson)
                        {
                            // Again, have to enable the hero manually to allow
                            SetEnableHero(true);
                            StartFlyBy();
                        }
                        else if (m_camMode == CameraMode.FlyBy)
                        {
                            // Returns to Rail mode; the rail camera's rotation is then reset.
                            ExitFlyBy();

                            RailCam blenderCam = RailCam.GetActiveInstance();
                            if (blenderCam) blenderCam.Reset(); // reset to initial theta and phi
                        }
                    }
                }
            }
        }

        base.HandleGesture(gesture);
    }

    /// <summary>
    /// The first-person HUD is always shown in the opposite state to the hero's rendering.
    /// </summary>
    protected virtual void SetEnableHero(bool enable)
    {
        Singleton<TheGame>.Instance.hero.EnableRendering(enable);
        if(m_firstPersonHUD) m_firstPersonHUD.SetActive(!enable);
    }

    /// <summary>
    /// Places the fly-by camera ahead on the rail. It is called from the tap cycle and again from
    /// OnUpdate each time the hero has travelled m_flybyDistance, so it first pops whatever alt
    /// camera is on the stack and cancels any pending ExitFlyBy invoke.
    /// </summary>
    void StartFlyBy()
    {
        if (m_camMode != CameraMode.Rail)
        {
            Singleton<CameraManager>.Instance.PopCamera();
        }

        if(m_camMode == CameraMode.FlyBy)
        {
            CancelInvoke("ExitFlyBy");
        }

        SetEnableHero(true); // Again, hero gets set to invisible by first person alt camera

        // Set the flyby position
        SimpleFixedCam flyByCam = m_flyByCam as SimpleFixedCam;

        // The follower is shifted forward only while the target transform is read, then shifted
        // back. Example: with m_flybyOffsetDistance 20 the camera is placed relative to the point
        // 20 units ahead of the hero.
        m_splineFollower.OffsetByDistance(m_flybyOffsetDistance);
        Transform tt = m_splineFollower.m_targetTransform;

        Singleton<CameraManager>.Instance.PushCamera(m_flyByCam);

        // A coin flip picks which side of the rail the camera sits on, by using the offset or its
        // negation.
        if (Random.Range(0f, 100f) > 50f)
        {
            flyByCam.gameObject.transform.position = tt.position + tt.rotation * m_flybyOffset;
        }
        else
        {
            flyByCam.gameObject.transform.position = tt.position + tt.rotation * (-m_flybyOffset);
        }

        m_splineFollower.OffsetByDistance(-m_flybyOffsetDistance);
        m_camMode = CameraMode.FlyBy;
        m_flybyStartDistance = m_splineFollower.GetCurrentDistance();
    }

    /// <summary>
    /// No-op unless in FlyBy. Its name is referenced as a string by CancelInvoke in StartFlyBy, so
    /// renaming it changes that call's target.
    /// </summary>
    void ExitFlyBy()
    {
        if (m_camMode == CameraMode.FlyBy)
        {
            SetEnableHero(true);
            Singleton<CameraManager>.Instance.PopCamera();
            m_camMode = CameraMode.Rail;
        }
    }

    /// <summary>
    /// Taps are refused while fading to a new scene, outside sight-seeing mode, when alt cameras
    /// are disabled, while time is stopped, or while the rail camera's own sight-seeing camera is
    /// running.
    /// </summary>
    bool ShouldAllowTaps()
    {
        if(m_fadingToNewUnityScene || (!m_sightSeeingMode) || (!m_allowSightSeeingAltCameras) || (TimingManager.timeScale == 0f))
        {
            return false;
        }

        RailCam blenderCam = RailCam.GetActiveInstance();

        if (blenderCam && blenderCam.sightSeeingCamRunning)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Hides the HUD first so it is not left visible through the fade.
    /// </summary>
    public override void FadeAndLoadUnityScene()
    {
        if(m_firstPersonHUD) m_firstPersonHUD.SetActive(false);

        base.FadeAndLoadUnityScene();
    }

    /// <summary>
    /// Runs before base.OnAwake so the main spline is cached and every speed trigger, including
    /// inactive ones, knows this section before any of them can fire.
    /// </summary>
    protected override void OnAwake()
    {
        if(m_splineFollower)
        {
            m_mainRailSpline = m_splineFollower.m_spline;
        }

        m_speedTriggers = GetComponentsInChildren<RailSpeedTrigger>(true);

        foreach(RailSpeedTrigger speedTrigger in m_speedTriggers)
        {
            speedTrigger.m_railScene = this;
        }

        base.OnAwake();
    }

    /// <summary>
    /// Only a return from SectionArenaProjectileCombat starts the exit transit; it relies on
    /// m_lastRailSceneSubArenaTrigger having been set by TriggerSubArena.
    /// m_needTransferToTransitSpline is still false from the entry, so OnUpdate goes straight to
    /// checking for the end of the exit spline.
    /// </summary>
    protected override void MovingToForeground(SectionBase previousSection)
    {
        // If returning from a sub-arena, work back to the rail
        if(previousSection is SectionArenaProjectileCombat)
        {
            m_transitingBetweenRailAndSubArena = true;
            m_transitingTowardsSubArena = false;

            Transform heroTransform = Singleton<TheGame>.Instance.hero.transform;

            // return to the exit that is closest to hero position
            float closestPointSqA = float.MaxValue;
            // Chooses the exit spline whose first node is closest to the hero, comparing squared
            // distances.
            foreach (Spline exitSpline in m_lastRailSceneSubArenaTrigger.m_arenaExitSplines)
            {
                SplineNode firstNode = exitSpline.SegmentNodes[0];
                Vector3 toExit = firstNode.transform.position - heroTransform.position;
                
                float sqrxA = toExit.sqrMagnitude;
                if(sqrxA < closestPointSqA)
                {
                    closestPointSqA = sqrxA;
                    m_transitSpline = exitSpline;
                }
            }

            // The follower restarts from the very beginning of the chosen exit spline and does not
            // wrap, so reaching its length marks the exit as complete.
            m_splineFollower.m_startType = SplineFollower.StartType.StartAtDistanceOffset;
            m_splineFollower.m_startDistance = 0f;
            m_splineFollower.m_spline = m_transitSpline;
            m_splineFollower.m_wrapMode = WrapMode.Once;
            m_splineFollower.Initialise();

            // Blends back to the rail camera only when the current camera is a BlenderCam, and
            // locks its interaction until the rail resumes.
            CameraBase currentCam = Singleton<CameraManager>.Instance.GetCurrentCamera();
            if ( currentCam is BlenderCam )
            {
                BlenderCam blend = currentCam as BlenderCam;
                blend.BlendToCameraOfType<RailCam>(0.05f, 1.25f);

                RailCam railCam = RailCam.GetActiveInstance();
                if (railCam)
                {
                    railCam.ResetRotationAroundTarget();
                    railCam.DisableInteraction();
                }
            }
        }
    }

    /// <summary>
    /// Pause state of the previous frame, written in OnUpdate and read by HandleGesture.
    /// </summary>
    private bool m_wasPausedLastFrame;
    RailSpeedTrigger m_activeSpeedTrigger;
    RailSpeedTrigger[] m_speedTriggers;
    /// <summary>
    /// Seconds since the active speed trigger fired, advanced by game delta time.
    /// </summary>
    float m_heroSpeedMultTimer;
    /// <summary>
    /// Multiplier in effect when the active trigger fired; the blend-in starts from this value so
    /// speed changes do not jump.
    /// </summary>
    float m_heroSpeedMultOnTriggerActivation = 1f;
    /// <summary>
    /// Current speed multiplier; used as the starting value a new speed trigger blends from.
    /// </summary>
    float m_heroSpeedMult = 1f;           

    /// <summary>
    /// Order per frame: hero tuning, pause flag, speed trigger, then either the transit handling
    /// (which returns early) or the end-of-spline and fly-by checks.
    /// </summary>
    protected override void OnUpdate()
    {
        base.OnUpdate();

        // push smoothing data from game onto the hero
        // this allows the properties to be changed/tested from within the game editor
        // and saves doing this on every rail section prefab we create
        Singleton<TheGame>.Instance.hero.m_splineFollowerPositionSmoothing = m_heroPositionSmoothing;
        Singleton<TheGame>.Instance.hero.m_splineFollowerRotationSmoothing = m_heroRotationSmoothing;
        Singleton<TheGame>.Instance.hero.m_splineFollowerBankSmoothing = m_heroBankSmoothing;
        Singleton<TheGame>.Instance.hero.m_splineFollowerYawScale = m_heroYawScale;
        Singleton<TheGame>.Instance.hero.m_splineFollowerRollScale = m_heroRollScale;

        m_wasPausedLastFrame = TimingManager.IsPaused;

        // speed multipliers
        if(m_activeSpeedTrigger)
        {
            float newTimer = m_heroSpeedMultTimer + TimingManager.gameDeltaTime;

            RailSpeedTrigger activeTrigger = m_activeSpeedTrigger;

            if(m_activeSpeedTrigger.m_newFlightMode != RailSpeedTrigger.FlightMode.NoChange)
            {
                // The flight-mode change fires once, in the frame the timer crosses the delay.
                // Example: delay 1, timer 0.98 and a step of 0.033 give 1.013, so it fires now and
                // not again.
                if(m_heroSpeedMultTimer <= m_activeSpeedTrigger.m_flightModeChangeDelay && newTimer > m_activeSpeedTrigger.m_flightModeChangeDelay)
                {
                    if(m_activeSpeedTrigger.m_newFlightMode == RailSpeedTrigger.FlightMode.Fly)
                    {
                        Singleton<TheGame>.Instance.hero.hoverWhenFlying = false;
                    }
                    else
                    {
                        Singleton<TheGame>.Instance.hero.hoverWhenFlying = true;
                    }
                }
            }

            m_heroSpeedMultTimer = newTimer;

            // The timer is clamped to the curve's duration. For the first blendInTime seconds the
            // result is a blend from the activation multiplier toward the curve value, and
            // negative curve values count as 0. Example: activation 1, curve value 2 at t 0.1,
            // blend-in 0.2, giving blendMult 0.5 and multiplier 1.5.
            float duration = activeTrigger.speedCurveDuration;
            float blendMult = 1f;
            float trimedTimer = Mathf.Min(m_heroSpeedMultTimer, duration);
            if(trimedTimer < activeTrigger.blendInTime)
            {
                blendMult = trimedTimer / activeTrigger.blendInTime;
            }

            float speedMult = Mathf.Lerp(m_heroSpeedMultOnTriggerActivation, Mathf.Max(0f, activeTrigger.m_speedCurve.Evaluate(trimedTimer)), blendMult);

            m_splineFollower.speedMultiplier = speedMult;
            m_heroSpeedMult = speedMult;

            // The trigger is retired once its curve has finished and any pending flight-mode
            // change has been applied. The last multiplier stays on the follower until another
            // trigger fires.
            if (m_heroSpeedMultTimer >= duration)
            {
                if(m_activeSpeedTrigger.m_newFlightMode == RailSpeedTrigger.FlightMode.NoChange || m_heroSpeedMultTimer >= m_activeSpeedTrigger.m_flightModeChangeDelay)
                {
                    m_activeSpeedTrigger = null;
                }
            }
        }

        if(m_transitingBetweenRailAndSubArena)
        {
            // A non-positive dot with the hero's forward means the entry spline's first node is at
            // or behind the hero. Only then does the follower switch to that spline, at the point
            // closest to the hero. That point is turned from the normalized parameter into a
            // distance by multiplying by the spline length.
            if(m_needTransferToTransitSpline)
            {
                Transform heroTransform = Singleton<TheGame>.Instance.hero.transform;

                SplineNode firstNode = m_transitSpline.SegmentNodes[0];
                Vector3 toStart = firstNode.transform.position - heroTransform.position;
                float dot = Vector3.Dot(toStart, heroTransform.forward);
                if (dot <= 0f)
                {
                    m_needTransferToTransitSpline = false;
                    float normalizedDistance = m_transitSpline.GetClosestPointParam(heroTransform.position, 6, 0f, 0.25f, 0.01f, 0.01f);

                    m_splineFollower.m_startType = SplineFollower.StartType.StartAtDistanceOffset;
                    m_splineFollower.m_startDistance = normalizedDistance * m_transitSpline.Length;
                    m_splineFollower.m_spline = m_transitSpline;
                    m_splineFollower.m_wrapMode = WrapMode.Once;
                    m_splineFollower.Initialise();

                    RailCam railCam = RailCam.GetActiveInstance();
                    if (railCam)
                    {
                        // Returns the rail camera to its initial elevation, azimuth and distance
                        // and lowers verticalFacingScale for the transit; the return to the rail
                        // puts it back to 1.
                        Quaternion originalRotation = Quaternion.Euler(railCam.m_initialElevation, railCam.m_initialAzimuth, 0f);
                        railCam.SetRotationAroundTarget(originalRotation, railCam.m_initialDistance, 2f);
                        railCam.verticalFacingScale = 0.2f;

                        railCam.DisableInteraction();
                    }
                }
            }
            else
            {
                // Reaching the end of the entry spline is not enough on its own: the hero's main
                // animation layer must be in Flying_EndSequence. If it is still Flying, the
                // landing is started and the check waits; any other state also waits.
                bool transitComplete = false;
                if(m_transitingTowardsSubArena)
                {
                    transitComplete = m_splineFollower.GetCurrentDistance() >= m_transitSpline.Length;
                    if(transitComplete)
                    {
                        HeroControlScript heroControlScript = Singleton<TheGame>.Instance.hero;
                        AnimState.State layerState = heroControlScript.GetAnimState().GetLayerState(AnimState.Layer.Main);
                        if(layerState == AnimState.State.Flying)
                        {
                            heroControlScript.animator.SetBool("Flying", false);
                            heroControlScript.animator.SetTrigger("EndFlight");
                            transitComplete = false;
                        }
                        else if(layerState != AnimState.State.Flying_EndSequence)
                        {
                            transitComplete = false;
                        }
                    }
                }
                else
                {
                    transitComplete = m_splineFollower.GetCurrentDistance() >= m_transitSpline.Length;
                }
                
                if(transitComplete)
                {
                    if(m_transitingTowardsSubArena)
                    {
                        // Entry finished: the sub-arena section is pushed and the camera blends to
                        // the shooting-gallery camera when a BlenderCam is current.
                        ArenaCombat arenaToTrigger = m_lastRailSceneSubArenaTrigger.m_subArenaToTrigger;
                        Singleton<TheGame>.Instance.level.PushSection(arenaToTrigger);

                        CameraBase currentCam = Singleton<CameraManager>.Instance.GetCurrentCamera();
                        if(currentCam is BlenderCam)
                        {
                            BlenderCam blend = currentCam as BlenderCam;
                            blend.BlendToCameraOfType<ShootingGalleryCamera>(0.025f, 0.75f);
                        }
                    }
                    else
                    {
                        // start the rail again
                        m_splineFollower.m_startType = SplineFollower.StartType.StartAtPointNearestToTransform;
                        // Exit finished: the follower rejoins the main spline at the point nearest
                        // the hero, and enemy waves and camera interaction resume.
                        m_splineFollower.m_startTransform = Singleton<TheGame>.Instance.hero.transform;
                        m_splineFollower.m_spline = m_mainRailSpline;
                        m_splineFollower.Initialise();

                        if(m_railWaveManager)
                        {
                            m_railWaveManager.ResumeCombat();
                        }

                        RailCam railCam = RailCam.GetActiveInstance();
                        if (railCam)
                        {
                            railCam.verticalFacingScale = 1f;
                            railCam.EnableInteraction();
                        }
                    }
                    
                    m_transitingBetweenRailAndSubArena = false;
                }
            }

            // Nothing below runs during a transit, so the end of a transit spline is never taken
            // as the end of the section.
            return;
        }
        
        // check for end of spline
        if(m_splineFollower && m_splineFollower.m_spline && (m_splineFollower.GetCurrentDistance() >= m_splineFollower.m_spline.Length) && m_splineFollower.m_wrapMode != WrapMode.Loop)
        {
            if(NextValidSection())
            {
                FadeAndGoToNextSection();
            }
            else if(nextUnityScene != LevelLoad.KnownScenes.None)
            {
                FadeAndLoadUnityScene();
            }
            else
            {
                Starship.LogError("Current section has no next section, and no next Unity scene.");
            }
        }

        if(m_camMode == CameraMode.FlyBy)
        {
            // Example: a fly-by placed at distance 100 with m_flybyDistance 40 is re-placed once
            // the hero reaches 140.
            float flybyDist = m_splineFollower.GetCurrentDistance() - m_flybyStartDistance;

            if(flybyDist >= m_flybyDistance)
            {
                StartFlyBy();
            }
        }
    }

    /// <summary>
    /// Enables spawn effects and forces the hero straight into the Flying state, skipping take-off.
    /// It then starts the follower and configures the rail camera from this section's distances,
    /// targeting m_heroTargetTransform or else the hero.
    /// </summary>
    public override void BeginSection()
    {
        base.BeginSection();

        SpawnEffect.doSpawnEffects = true;

        HeroControlScript hero = Singleton<TheGame>.Instance.hero;

        hero.targetTransform = m_heroTargetTransform;
        hero.animator.SetBool("DoFlightTakeOff", false);
        hero.GetAnimState().ForceLayerState(AnimState.Layer.Main, AnimState.State.Flying);

        BeginFlying(m_startInHoverPosition);

        RailCam railCam = RailCam.GetActiveInstance();
        if (railCam)
        {
            railCam.updateLocation = true;

            railCam.m_minDistance = m_camDistanceMin;
            railCam.m_maxDistance = m_camDistanceMax;
            railCam.m_initialDistance = m_camStartDistance;
            railCam.m_verticalOffsetScale = m_camVerticalOffsetScale;

            railCam.m_sightSeeingModeActive = m_sightSeeingMode;
        
            railCam.SetTarget(m_heroTargetTransform!=null? m_heroTargetTransform :
            Singleton<TheGame>.Instance.hero.transform);

            railCam.Reset(); // reset to initial theta and phi
        }
    }

    public override void EndSection()
    {
        // Pops any alt camera this section pushed, so the camera stack is left as the section
        // found it.
        if (m_camMode != CameraMode.Rail)
        {
            m_camMode = CameraMode.Rail;
            Singleton<CameraManager>.Instance.PopCamera();
        }

        SetEnableHero(true);

        m_splineFollower.gameObject.SetActive(false);

        // When m_PhaseUnlock is 2, the value 3 is saved under the current level name followed by
        // "_Phase2".
        if(m_PhaseUnlock == 2)
        {
            SaveData.SetInt(LevelLoad.CurrentLevel.ToString()+"_Phase"+m_PhaseUnlock.ToString(), 3);
        }

        base.EndSection();
    }

    /// <summary>
    /// Reactivates the follower, because EndSection deactivates it. Wrapping is set from
    /// m_loopSpline and the follower is re-initialised before the hero starts tracking it.
    /// </summary>
    public void BeginFlying(bool startInHoverPosition)
    {
        m_splineFollower.gameObject.SetActive(true);

        m_splineFollower.m_wrapMode = m_loopSpline? WrapMode.Loop : WrapMode.Once;
        m_splineFollower.Initialise();

        RailCam railCam = RailCam.GetActiveInstance();
        if (railCam)
        {
            railCam.SetTarget(m_heroTargetTransform != null ? m_heroTargetTransform : Singleton<TheGame>.Instance.hero.transform);
        }

        Singleton<TheGame>.Instance.hero.BeginTrackingSplineFollower(m_splineFollower, m_optionalTargetToFace, startInHoverPosition);
    }

    /// <summary>
    /// During a transit this always returns true. Otherwise it is true only when the entry spline's
    /// first node lies ahead of the hero, so a hero already past the entry cannot be diverted.
    /// </summary>
    public bool CanTriggerSubArena(RailSceneSubArenaTriggerData trigger)
    {
        if(m_transitingBetweenRailAndSubArena)
        {
            return true;
        }

        Transform heroTransform = Singleton<TheGame>.Instance.hero.transform;

        SplineNode firstNode = trigger.m_arenaEntrySpline.SegmentNodes[0];
        Vector3 toStart = firstNode.transform.position - heroTransform.position;
        float dot = Vector3.Dot(toStart, heroTransform.forward);
        if (dot > 0f)
        {
            return true;
        }

        return false;
    }

    public void TriggerSubArena(RailSceneSubArenaTriggerData trigger)
    {
        // Calls made while a transit is running are ignored, so a second trigger cannot replace
        // the transit spline mid-way.
        if(m_transitingBetweenRailAndSubArena == false)
        {
            Transform heroTransform = Singleton<TheGame>.Instance.hero.transform;

            m_transitSpline = null;
            if(CanTriggerSubArena(trigger))
            {
                m_transitSpline = trigger.m_arenaEntrySpline;
            }


            if (m_transitSpline != null)
            {
                m_lastRailSceneSubArenaTrigger = trigger;

                m_transitingBetweenRailAndSubArena = true;
                m_transitingTowardsSubArena = true;
                // The follower is not switched here; OnUpdate waits until the hero passes the
                // entry spline's start.
                m_needTransferToTransitSpline = true;

                if (m_railWaveManager)
                {
                    // Waves are suspended and every active projectile is removed before the hero
                    // leaves the rail.
                    m_railWaveManager.SuspendCombat();
                }

                // remove any projectiles
                ProjectileManager.ActiveInstance.DestroyActiveProjectiles(new ProjectileType[] { ProjectileType.All });
            }
            else
            {
                Starship.LogError("Could not move to a sub-arena, as no-transit spline could be found!");
            }
        }
    }

    public void SpeedTriggerActivated(RailSpeedTrigger trigger)
    {
        // clear out any trigger with bad anim curve
        if(trigger.m_speedCurve == null || trigger.m_speedCurve.length < 2)
        {
            return;
        }

        // A new trigger replaces any active one and blends from the current multiplier. Example:
        // if the previous trigger left 1.5, the new one starts its blend at 1.5 rather than 1.
        // Curves with fewer than two keys are rejected above.
        m_activeSpeedTrigger = trigger;
        m_heroSpeedMultOnTriggerActivation = m_heroSpeedMult;
        m_heroSpeedMultTimer = 0f;
    }
}
