/*
 * Drives the player's hero as a state machine whose top-level HeroState picks which handler family
 * runs: touch navigation, spline following or flying, spline-follower tracking, melee or arena
 * combat, teleport and path attack. Within a state, HeroSubState marks whether a jump, dash or
 * flight is under way. Movement requests go through MoveToPositionInternal, which stores
 * m_targetPos and m_startPos and then either starts a jump or dash or steps toward the target. A
 * jump or dash waits for its animation event to supply a duration, and the fixed-update handlers
 * then lerp the hero between the two stored positions. The class also keeps score and kill-streak
 * counters, reacts to impacts and death, and routes animation and audio events to effects.
 */
#region Using statements
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Holoville.HOTween;
using MeleeCombat;
using ProjectileCombat;

using UnityEngine.UI;
#endregion

/**
 * Script for controlling the main player's hero character
 **/
public class HeroControlScript : StateMachineBehaviourEx, HeroControlInterface
{
    /// <summary>
    /// Root object the hero's movement acts on; the transform property near the end of the class
    /// returns Hero.transform, so every transform read or write in this class moves this object and
    /// not the object holding the script.
    /// </summary>
    public GameObject Hero;

    /// <summary>
    /// Top-level states, each served by methods named after the value plus _EnterState, _Update,
    /// _FixedUpdate, _LateUpdate or _HandleGesture.
    /// </summary>
    public enum HeroState
    {
        HeroInactive,
        HeroUseTouchNavigation,
        HeroFollowSpline,
        HeroFlyAlongSpline,
        HeroInMeleeCombat,
        HeroInArenaCombat,
        HeroTeleport,
        HeroPathAttack,
        HeroTrackSplineFollower,
    };

    /// <summary>
    /// Finer state inside a top-level state; DoJump, DoDash and HeroTrackSplineFollower_StartFlying
    /// set it, and completing or aborting the manoeuvre sets it back to HeroNormal.
    /// </summary>
    public enum HeroSubState
    {
        HeroNormal,
        HeroJump,
        HeroDash,
        HeroFlying,
    }

    /// <summary>
    /// Read by the fixed and regular updates to decide whether walking, jump interpolation or dash
    /// interpolation advances this frame.
    /// </summary>
    private HeroSubState m_subState;
    public HeroSubState subState { get { return m_subState; } }

    /// <summary>
    /// Used only after a jump ends in cover, to decide from the sideways travel whether the cover
    /// pose faces left or right.
    /// </summary>
    private Vector3 m_jumpStartPos;

    /// <summary>
    /// When true, taps in touch navigation plan a NavMesh route, and the Direction animator
    /// parameter is held at zero while walking.
    /// </summary>
    public bool m_useNavMeshForMoveTo = false;

    public bool heroCanFire;

    /// <summary>
    /// Start replaces this array with the HeroAutoTargeting components on this object and expects
    /// exactly two, one per arm.
    /// </summary>
    private HeroAutoTargeting[] m_autoTargetingWeapons = new HeroAutoTargeting[2];
    
    /**
     * Accessors
     **/
    private Animator m_animHero = null;
    /// <summary>
    /// Animator found under Hero in Start; most methods use it without a null check, so they need
    /// Start to have run first.
    /// </summary>
    public Animator animator { get { return m_animHero; } }
    private ProjectileCombat.HeroProjectileCombat m_projectileCombat = null;
    private HeroFlightWhooshes m_flightWhooshes = null;
    private AnimState m_animState = null;
    private CharacterHealth m_health = null;
    private CharacterPhysics m_physics = null;
    /// <summary>
    /// Source of the velocity property, which reads it without a null check.
    /// </summary>
    private VelocityTracker m_velocityTracker = null;
    /// <summary>
    /// Chosen by ActivateAutoTargetingWeapon: the left arm's weapon on the ground and in arena
    /// combat, the right arm's while flying.
    /// </summary>
    private HeroAutoTargeting m_activeAutoTargetingWeapon = null;
    private PlayerWeaponCustomizationHack m_weaponFXColourizer = null;
    public PlayerWeaponCustomizationHack weaponFXColourizer { get { return m_weaponFXColourizer; } }
    private Transform m_targetTransform = null;
    /// <summary>
    /// Origin for working out where an impact came from while flying; Start sets it to the
    /// ProjectileTarget child if one exists, else to the hero transform.
    /// </summary>
    private Transform m_aimTarget;
    private HeroShield m_shield = null;
    public HeroShield shield { get { return m_shield; } }
    
    /// <summary>
    /// When true, OrientateToSpline turns the hero 180 degrees so it faces back along the spline.
    /// </summary>
    private bool direction = false;
    private float fireTime = 0.0f;
    /// <summary>
    /// Once firing is set, the update handlers add frame time to fireTime and clear firing when it
    /// reaches this many seconds.
    /// </summary>
    public float fireStepDownTime = 3.0f;  // Time it takes for a fire to cool down, in seconds
    private bool firing = false;
    public Transform RightWeaponAttach;

    /// <summary>
    /// Shadow objects turned off while flying and on again when flight stops or spline following
    /// begins.
    /// </summary>
    public GameObject m_shadowsRoot = null;
    
    // Jetpack/thruster effects
    private HeroFootThruster[] m_thrusterEffects = null;
    private HeroFootThrusterAudio m_thrusterAudio = null;
    /// <summary>
    /// Read when flight starts and every tracking frame; true selects the hover animation and
    /// facing logic, false the banking flight logic.
    /// </summary>
    private bool m_hoverWhenFlying = false;
    private Vector3 m_smoothedHoverAnimVel = Vector3.zero;
    /// <summary>
    /// Set in Start from the flight boots upgrade; selects the jet-dash animation, thrusters and
    /// sound in DoDash.
    /// </summary>
    private bool m_canUseJetBoots = false;

    /// <summary>
    /// When true, MoveToPositionInternal sphere-casts along the move and drops the whole request if
    /// anything on the path-raycast layers is hit.
    /// </summary>
    public bool m_testTargetPosAccessible = false;
    public float m_testTargetHeightOffset = 0.5f;

    /// <summary>
    /// A jump is chosen when the straight-line distance lies between the min and max jump
    /// distances, or when the height gap exceeds jumpMinHeightDifference.
    /// </summary>
    private bool                                                                m_allowJump = true;
    private float                                                               m_minJumpDistance = 3f;
    private float 																m_maxJumpDistance = 12;
    public float jumpMinHeightDifference = 1f;
    
    /// <summary>
    /// A dash is chosen when the distance lies between these bounds or when the height gap is below
    /// m_dashMaxHeightDifference; jumping takes priority when both are allowed.
    /// </summary>
    private float                                                               m_minDashDistance = 0.3f;
    private float 																m_maxDashDistance = 12;
    public float m_dashMaxHeightDifference = 0.2f;
    
    /// <summary>
    /// Facing kept while idle, and blended toward while walking, when m_prefersToFaceDirection is
    /// set; the multiplier is the Slerp fraction applied per call.
    /// </summary>
    private Vector3                                                             m_preferedDirection = Vector3.forward;
    private float                                                               m_preferedDirectionAdjustMultiplier = 0.1f;

    /// <summary>
    /// Spline and parameter used by the follow-spline and fly-along-spline states; m_splinePosition
    /// is a 0 to 1 parameter.
    /// </summary>
    private Spline m_targetSpline = null;
    private float m_splinePosition = 0.0f;
    
    /// <summary>
    /// Shared destination for walking, jumps, dashes, rolls and holding cover; m_startPos is where
    /// jump and dash interpolation begins.
    /// </summary>
    private Vector3                                                             m_targetPos = Vector3.zero;
    private Vector3																m_startPos = Vector3.zero;
	/// <summary>
	/// Unit vector toward the target, set when a move starts; jumps and dashes dot it with the
	/// hero's right vector to drive the Direction parameter.
	/// </summary>
	private Vector3																m_vecDirection;
    /// <summary>
    /// In walking and follow-spline states this is written to the Speed parameter;
    /// BeginFlyAlongSpline instead stores a per-frame spline parameter step in it.
    /// </summary>
    private float                                                               m_maximumVelocity = 1f;
    /// <summary>
    /// Horizontal distance at which a walk counts as arrived; MoveToPositionInternal ignores
    /// requests closer than this unless a jump or dash applies.
    /// </summary>
    private float                                                               m_moveTargetTolerance = 0.1f;
    private float                                                               m_distanceToTarget = 0f;
    /// <summary>
    /// While more waypoints are queued, getting within this horizontal distance of the current
    /// corner moves on to the next one.
    /// </summary>
    public float                                                                m_waypointTargetTolerance = 0.2f;
    /// <summary>
    /// Corners of a NavMesh route, consumed one at a time by MoveToNextQueuedPos; MoveToPosition
    /// clears it, while StopMovingToPosition leaves it as is.
    /// </summary>
    private Queue<Waypoint>                                                     m_waypoints = new Queue<Waypoint>();
    

    /// <summary>
    /// True from the start of a move until arrival, a roll, or StopMovingToPosition; walking,
    /// turning and cover logic test it.
    /// </summary>
    private bool                                                                m_isMovingToPosition = false;
    /// <summary>
    /// Set when a spline-following state reaches its end or starts at or past parameter 0.999; read
    /// through AtEndOfSpline.
    /// </summary>
    private bool                                                                m_reachedEndOfSpline = false;
    
    /// <summary>
    /// Follower the hero tracks in HeroTrackSplineFollower; the smoothed fields are seeded from its
    /// target transform when flight starts.
    /// </summary>
    private SplineFollower                                                      m_splineFollower = null;
    private Quaternion                                                          m_splineFollowerSmoothedRotation;
    private Vector3                                                             m_splineFollowerSmoothedPosition;
    private float                                                               m_splineFollowerSmoothedRollAmount;
    private float                                                               m_splineFollowerSmoothedYawAmount;

    /// <summary>
    /// Used as Lerp(target, smoothed, s), so 0.75 keeps 75 percent of last frame's value and takes
    /// 25 percent of the new target.
    /// </summary>
    [HideInInspector] public float                                              m_splineFollowerPositionSmoothing = 0.75f; // (0 to 1)
    [HideInInspector] public float                                              m_splineFollowerRotationSmoothing = 0.75f; // (0 to 1)
    [HideInInspector] public float                                              m_splineFollowerBankSmoothing = 0.75f; // (0 to 1)
    
    /// <summary>
    /// Scale factors applied to the bank roll and yaw worked out from the spline's curvature in
    /// flight.
    /// </summary>
    [HideInInspector] public float                                              m_splineFollowerRollScale = 1f;           // (0 to 1)
    [HideInInspector] public float                                              m_splineFollowerYawScale = 1f;
    
    /// <summary>
    /// Jump timing: m_waitingToJump stays true from DoJump until HeroJumpAnimationEvent supplies
    /// m_jumpDuration from the animator.
    /// </summary>
    private bool                                                                m_alignJumpToDirection = false;
    private float																m_elapsedJumpTime = 0f;
    private float																m_jumpDuration = 0f;
    private bool																m_waitingToJump = false;

    /// <summary>
    /// Dash timing mirrors the jump fields; m_dashStartPos only decides the cover facing side after
    /// a dash.
    /// </summary>
    private bool                                                                m_allowDash = false;
    private bool                                                                m_alignDashToDirection = false;
    private float																m_elapsedDashTime = 0f;
    private float																m_dashDuration = 0f;
    private bool																m_waitingToDash = false;
    private Vector3                                                             m_dashStartPos = Vector3.zero;

    /// <summary>
    /// Preferred facing for the ground; m_preferedFacingTarget is the object faced while hovering,
    /// and its last position lets its movement be subtracted from the hero's.
    /// </summary>
    private bool    m_prefersToFaceDirection = false;
    private GameObject m_preferedFacingTarget = null;
    private Vector3 m_lastPreferedFacingTargetPos = Vector3.zero; // Using this to estimate the movement of the hovering animation
    
    /// <summary>
    /// Cover pose: UpdateCover slerps toward m_coverRotation, and the right-facing flag feeds the
    /// CoverRight animator bool.
    /// </summary>
    private Quaternion                                                          m_coverRotation = Quaternion.identity;
    private bool                                                                m_inCover = false;
    private bool 																m_coverDirectionFaceRight = false;

    /// <summary>
    /// Roll state: m_rollFacing is held as the facing during the roll and m_rollDirection is the
    /// world direction used to detect passing the target.
    /// </summary>
    private bool                                                                m_isRolling = false;
    private Vector3                                                             m_rollDirection = Vector3.zero;
    private Vector3                                                             m_rollFacing = Vector3.zero;
    private bool                                                                m_rollIntoCover = false;

    /// <summary>
    /// A walk toward cover with rollIntoCover set turns into a roll once the remaining distance
    /// falls to this value.
    /// </summary>
    private float                                                               m_minRollDistance = 4f;
    /// <summary>
    /// Remaining distance over which the final walk leg slows down.
    /// </summary>
    private float                                                               m_decelerationDistance = 3.0f;
    private bool                                                                m_alignRunToDirection;
    /// <summary>
    /// The pending craft item is picked up once the remaining distance, less the move tolerance,
    /// falls below this.
    /// </summary>
    private float                                                               m_itemPickupDistance = 0.8f;
    
    /// <summary>
    /// Filled in Start with every skinned mesh renderer under this object, inactive ones included;
    /// EnableRendering toggles them.
    /// </summary>
    private Renderer[]                                                          m_heroMeshRenderers = null;
    
    private bool m_evadeEnabled = true;
    private bool m_evading = false;
    private bool m_evadeCamActive = false;
    private float m_evadeCamBlend = 0.0f;
    private Vector2 m_evadeDirection = Vector2.up;
    /// <summary>
    /// Starts large so the first swipe always passes the minimum evade interval.
    /// </summary>
    private float m_timeSinceLastEvade = 1000.0f;

    /// <summary>
    /// When false, an evade already under way eases its offset and camera blend back toward zero
    /// instead of following the curves.
    /// </summary>
    public bool evadeEnabled
    {
        get { return m_evadeEnabled; }
        set { m_evadeEnabled = value; }
    }

    // Some settings to use when doing evade control, as more and more evade suit upgrades are unlocked or not
    [System.Serializable]
    public class EvadeSettings
    {
        /// <summary>
        /// Suit upgrade that must be owned for Start to be able to pick this entry.
        /// </summary>
        public GameData.SuitUpgrade m_upgradeRequired;
        
        // Minimum time between evade actions
        public float m_evadeMinInterval = 2.0f;

        // Actual wobble distance curve: how much to move our position along the x/y axis over the course of the evade manoevre
        public AnimationCurve m_evadeDistanceCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.2f, 5), new Keyframe(1f, 0));
        /// <summary>
        /// Time of the distance curve's last key, cached by Init; an evade offset stops once
        /// m_timeSinceLastEvade reaches it.
        /// </summary>
        private float m_evadeDistanceCurveDuration;
        public float evadeDistanceCurveDuration { get { return m_evadeDistanceCurveDuration; } }

        // Camera roll blend on evade (0=no roll, 1=max roll). Horizontal wobbles should roll the camera.
        public AnimationCurve m_evadeCameraBlendCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.2f, 5), new Keyframe(1f, 0));
        private float m_evadeCameraBlendCurveDuration;
        public float evadeCameraBlendCurveDuration { get { return m_evadeCameraBlendCurveDuration; } }

        /// <summary>
        /// Caches the end time of both curves; each curve needs at least one key. With the default
        /// curves both durations come to 1 second.
        /// </summary>
        public void Init()
        {
            m_evadeDistanceCurveDuration = m_evadeDistanceCurve.keys[m_evadeDistanceCurve.keys.Length - 1].time;
            m_evadeCameraBlendCurveDuration = m_evadeCameraBlendCurve.keys[m_evadeCameraBlendCurve.keys.Length - 1].time;
        }
    }

    /// <summary>
    /// Start walks this array in order and keeps the last entry whose upgrade is owned; with no
    /// match m_activeEvadeSettings stays null and swipes never trigger an evade.
    /// </summary>
    public EvadeSettings[] m_evadeSettings;
    private EvadeSettings m_activeEvadeSettings = null;

    /// <summary>
    /// Craft item to collect at the end of the current walk; cleared when picked up, when movement
    /// stops, or by ClearItemToPickUp.
    /// </summary>
    private RawCraftMaterial m_ItemToPickUp;
    /// <summary>
    /// Kill streak since the hero last reached the damage step in HandleImpact; m_numBadGuysKilled
    /// counts all kills since Initialise.
    /// </summary>
    private int m_numBadGuysKilledSinceHit;
    private int m_numBadGuysKilled;

    public void ClearItemToPickUp()
    {
        m_ItemToPickUp = null;
    }

    public int GetNumBadGuysKilled()
    {
        return m_numBadGuysKilled;
    }

    /// <summary>
    /// Each kill raises both counters; the switch matches only exact streak counts, so each orb
    /// bonus fires once per streak and kills after the hundredth add nothing.
    /// </summary>
    public void KilledBadGuy()
    {
        m_numBadGuysKilledSinceHit++;
        m_numBadGuysKilled++;

        switch( m_numBadGuysKilledSinceHit )
        {
        // At 10, 50 and 100 kills without being hit, the orb manager gets bonuses of 5, 25 and 50
        // at the hero's position.
        case 10:
            Singleton<OrbManager>.Instance.OrbBonus(transform.position, 5);
            break;
        case 50:
            Singleton<OrbManager>.Instance.OrbBonus(transform.position, 25);
            break;
        case 100:
            Singleton<OrbManager>.Instance.OrbBonus(transform.position, 50);
            break;
        }
    }

    /// <summary>
    /// Cached progress item that stores the player's play points; the m_playPoints property fetches
    /// it from GameData on first use.
    /// </summary>
    private ProgressItemPlaypoints m_playpointsProgressItem = null;
    public string[] m_footstepWalkSoundIds;
    public string[] m_footstepJumpSoundIds;
    public string[] m_footstepLandSoundIds;

    private enum FootStepType
    {
        NormalLeft,
        NormalRight,
        JumpBoth,
        LandBoth,
    }

    /// <summary>
    /// Last real time each footstep type played, indexed by FootStepType, so left, right, jump and
    /// land steps are throttled separately.
    /// </summary>
    private float[] m_footStepTimes = new float[4]; // We need different timers for each foot and each type of step effect

    /// <summary>
    /// Reads and writes the saved play-point count; every write also calls
    /// RefreshProgressDependancies, so += costs a read and a refreshing write.
    /// </summary>
    private int m_playPoints
    {
        get
        {
            if (m_playpointsProgressItem == null)
            {
                m_playpointsProgressItem = GameData.Get().GetPlaypointsItem();
            }
            return m_playpointsProgressItem.m_numPlaypoints;
        }
        set
        {
            if (m_playpointsProgressItem == null)
            {
                m_playpointsProgressItem = GameData.Get().GetPlaypointsItem();
            }
            m_playpointsProgressItem.m_numPlaypoints = value;
            GameData.Get().RefreshProgressDependancies();
        }
    }

    /// <summary>
    /// Reports the points earned in this level to that level's leaderboard for the two known
    /// scenes, reports the saved total, and zeroes the level count.
    /// </summary>
    public void ApplyLevelPlaypoints()
    {
        switch( LevelLoad.CurrentLevel )
        {
            case LevelLoad.KnownScenes.ArenaCrashSite:
                Achievements.ReportScore(Achievements.ScoreBoard.PlaygemsArena, m_LevelPlayPoints);
                break;
            case LevelLoad.KnownScenes.MainRail1:
                Achievements.ReportScore(Achievements.ScoreBoard.PlaygemsRail, m_LevelPlayPoints);
                break;
        }
        Achievements.ReportScore(Achievements.ScoreBoard.PlaygemsEarned, m_playPoints);
        m_LevelPlayPoints = 0;
    }

    /// <summary>
    /// Adds to the saved total and the level total, notifies the HUD, reports score achievements
    /// and redraws the counter.
    /// </summary>
    public void AddPlayPoints(int num)
    {
        m_playPoints += num;
        
        {
            if (HUDSettings.Instance)
                HUDSettings.Instance.OnOrbCollected(num);
        }

        // The else-if chain reports only the highest tier reached, and repeats the report on every
        // call above a threshold. For example, 7990 plus 20 gives 8010, which reports HugeScore.
        if( m_playPoints >= 10000 )
        {
          Achievements.ReportAchievement( Achievements.Achieved.IncredibleScore, 100);  
        }
        else
        if (m_playPoints >= 8000)
        {
            Achievements.ReportAchievement(Achievements.Achieved.HugeScore, 100);
        }
        else
        if (m_playPoints >= 6000)
        {
            Achievements.ReportAchievement(Achievements.Achieved.BigScore, 100);
        }
        
        m_LevelPlayPoints += num;

        // Above 1000 points in a level, the achievement for that level is reported again on each
        // further award.
        if( m_LevelPlayPoints > 1000 )
        {
            switch( LevelLoad.CurrentLevel )
            {
                case LevelLoad.KnownScenes.ArenaCrashSite:
                    Achievements.ReportAchievement(Achievements.Achieved.SurvivalExpert, 100);
                    break;
                case LevelLoad.KnownScenes.MainRail1:
                    Achievements.ReportAchievement(Achievements.Achieved.Rocketman, 100);
                    break;
            }
        }

        DrawPlayPoints();
    }

    // Text: score
    public Text m_ScoreText;
    /// <summary>
    /// Points earned since the last ApplyLevelPlaypoints call.
    /// </summary>
    private int m_LevelPlayPoints;
    /// <summary>
    /// HUDSettings takes over the display when present; otherwise the saved total is written into
    /// OrbText if it exists.
    /// </summary>
    public void InitPlayPoints()
    {
        if (HUDSettings.Instance)
        {
            HUDSettings.Instance.InitPlaypoints();
            return;
        }
        
        if (OrbText.Instance != null)
        {
            OrbText.Instance.m_Text.text = m_playPoints.ToString();           
        }
    }

    /// <summary>
    /// Same choice as InitPlayPoints, but the HUD path calls the static OnAddPlaypoints instead of
    /// reinitialising.
    /// </summary>
    public void DrawPlayPoints()
    {
        if (HUDSettings.Instance)
        {
            HUDSettings.OnAddPlaypoints();
            return;
        }
        
        if (OrbText.Instance != null)
        {
            OrbText.Instance.m_Text.text = m_playPoints.ToString();
        }
    }

    public void AddHealthPoints(float num)
    {
        GetHealth().AddPoints(num);
    }

    public bool allowDash
    {
        get { return m_allowDash; }
        set { m_allowDash = value; }
    }

    public float minDashDistance
    {
        get { return m_minDashDistance; }
    }

    public float maxDashDistance
    {
        get { return m_maxDashDistance; }
        set { m_maxDashDistance = value; }
    }

    private bool m_enableAlternativeFlightAnims = false;
    private float m_timeToNextAltIdle = 10.0f;
    /// <summary>
    /// Enabling resets the wait before the first alternative flight animation to 10 seconds; the
    /// same timer fields drive the treehouse idle variations.
    /// </summary>
    public void EnableAlternativeFlightAnims( bool enable )
    {
        m_enableAlternativeFlightAnims = enable;
        if( enable == true )
            m_timeToNextAltIdle = 10.0f;   // Reset timing for alt idle animations
    }
    
    /// <summary>
    /// Acts only on a real change: thruster audio that is playing switches between hover and
    /// flight, and while flying the thrusters restart with trails only when not hovering.
    /// </summary>
    public bool hoverWhenFlying
    {
        get { return m_hoverWhenFlying; }
        set
        {
            if (value != m_hoverWhenFlying)
            {
                if (m_thrusterAudio && !m_thrusterAudio.IsStopped())
                {
                    if( value )
                        m_thrusterAudio.StartHovering();
                    else
                        m_thrusterAudio.StartFlying(0.8f);
                }
                if( m_subState == HeroSubState.HeroFlying )
                    EnableFlightThrusters(true, !value);
                
                // Stored last, since the branches above compare against the old value.
                m_hoverWhenFlying = value;
            }
        }
    }

    public float maximumVelocity
    {
        get { return m_maximumVelocity; }
        set { m_maximumVelocity = value; }
    }

    public float moveTargetTolerance
    {
        get { return m_moveTargetTolerance; }
        set { m_moveTargetTolerance = value; }
    }

    public float minRollDistance
    {
        get { return m_minRollDistance; }
        set { m_minRollDistance = value; }
    }

    public float decelerationDistance
    {
        get { return m_decelerationDistance; }
        set { m_decelerationDistance = value; }
    }

    public bool rollIntoCover
    {
        get { return m_rollIntoCover; }
        set { m_rollIntoCover = value; }
    }

    public bool alignRunToDirection
    {
        get { return m_alignRunToDirection; }
        set { m_alignRunToDirection = value; }
    }

    public bool alignJumpToDirection
    {
        get { return m_alignJumpToDirection; }
        set { m_alignJumpToDirection = value; }
    }

    public bool alignDashToDirection
    {
        get { return m_alignDashToDirection; }
        set { m_alignDashToDirection = value; }
    }
    
    /// <summary>
    /// Null unless the active weapon is currently auto-targeting.
    /// </summary>
    public GameObject currentAutoTarget
    {
        get
        {
            if (m_activeAutoTargetingWeapon && m_activeAutoTargetingWeapon.isAutoTargeting)
            {
                return m_activeAutoTargetingWeapon.currentTarget;
            }
            return null;
        }
    }
    
    public HeroAutoTargeting activeAutoTargetingWeapon
    {
        get { return m_activeAutoTargetingWeapon; }
    }
    
    public Transform targetTransform
    {
        get { return m_targetTransform; }
        set { m_targetTransform = value; }
    }
    
    #region Public Methods

    /**
     * Force the hero to the specified state
     **/
    public bool SetState(HeroState state)
    {
        // Always returns true, so callers that test the result always continue.
        currentState = state;
        return true;
    }

    /**
     * Get the state of the hero
     **/
    public HeroState GetState()
    {
        // currentState comes from the base class, and the cast assumes it holds a HeroState.
        return (HeroState) currentState;
    }

    /**
     * Get the anim state object of the hero.
     **/
    public AnimState GetAnimState()
    {
        return m_animState;
    }


    /**
     * Return whether the hero is active
     **/
    public bool IsActive()
    {
        // Reports this component's own GameObject, which Enable also toggles; movement acts on
        // Hero, which can be a different object.
        return gameObject.activeSelf;
    }
    
    public CharacterHealth GetHealth()
    {
        return m_health;
    }
    
    public Vector3 velocity
    {
        get { return m_velocityTracker.velocity; }
    }

    public void Enable(bool enable)
    {
        gameObject.SetActive(enable);
    }
    
    /// <summary>
    /// Applies to every foot thruster found in Start; trails are optional, while deactivation
    /// ignores withTrails.
    /// </summary>
    public void EnableFlightThrusters(bool enabled, bool withTrails = true)
    {
        if (m_thrusterEffects != null)
        {
            foreach (HeroFootThruster thruster in m_thrusterEffects)
            {
                // We want to include trails by default, as we now use them for jump/dash boots
                if( enabled )
                    thruster.ActivateThruster( withTrails );
                else
                    thruster.DeactivateThruster();
            }
        }
    }

    /// <summary>
    /// Entries that are now null are skipped, so renderers destroyed after Start do no harm.
    /// </summary>
    public void EnableRendering(bool enable)
    {
        foreach (Renderer rnd in m_heroMeshRenderers)
        {
            if (rnd == null)
                continue;

            rnd.enabled = enable;
        }
    }

    // Cached animator parameter IDs
    [System.NonSerialized] private int animId_Speed;
    [System.NonSerialized] private int animId_Direction;
    [System.NonSerialized] private int animId_ShotReactionDirLR;
    [System.NonSerialized] private int animId_ShotReactionDirFB;
    [System.NonSerialized] private int animId_RandomReactionBlend;
    [System.NonSerialized] private int animId_EvadeDirX;
    [System.NonSerialized] private int animId_EvadeDirY;
    [System.NonSerialized] private int animId_NormHoverSpeedLR;
    [System.NonSerialized] private int animId_NormHoverSpeedFB;
    [System.NonSerialized] private int animId_BeginCover;
    [System.NonSerialized] private int animId_EndCover;
    [System.NonSerialized] private int animId_BeginRoll;
    [System.NonSerialized] private int animId_EndRoll;
    [System.NonSerialized] private int animId_EndRollToCover;
    [System.NonSerialized] private int animId_CoverRight;
    [System.NonSerialized] private int animId_BeginShotReaction;
    [System.NonSerialized] private int animId_HeavyShotReaction;
    [System.NonSerialized] private int animId_BeginKnockDown;
    [System.NonSerialized] private int animId_BeginDash;
    [System.NonSerialized] private int animId_BeginJump;
    [System.NonSerialized] private int animId_BeginFlight;
    [System.NonSerialized] private int animId_Flying;
    [System.NonSerialized] private int animId_EndFlight;
    [System.NonSerialized] private int animId_DoEvade;
    [System.NonSerialized] private int animId_HoverWhenFlying;
    [System.NonSerialized] private int animId_DoFlightTakeOff;
    [System.NonSerialized] private int animId_UseJetDash;

    /**
     * Initialisation Function - Called first time when the Hero object comes on screen
     **/
    void Start()
    {
        // Caches hashes and components, subscribes to animation state changes, picks the evade
        // settings and weapon, builds the avatar, then calls Initialise.
        GameMetrics.LogStart("HeroControlScript.Start ");

        // Cache animation IDs
        animId_Speed					= Animator.StringToHash( "Speed" );
        animId_Direction				= Animator.StringToHash( "Direction" );
        animId_ShotReactionDirLR		= Animator.StringToHash( "ShotReactionDirLR" );
        animId_ShotReactionDirFB		= Animator.StringToHash( "ShotReactionDirFB" );
        animId_RandomReactionBlend		= Animator.StringToHash( "RandomReactionBlend" );
		animId_EvadeDirX				= Animator.StringToHash( "EvadeDirX" );
		animId_EvadeDirY				= Animator.StringToHash( "EvadeDirY" );
        animId_NormHoverSpeedLR			= Animator.StringToHash( "NormHoverSpeedLR" );
        animId_NormHoverSpeedFB			= Animator.StringToHash( "NormHoverSpeedFB" );
        animId_BeginCover				= Animator.StringToHash( "BeginCover" );
        animId_EndCover					= Animator.StringToHash( "EndCover" );
        animId_EndRoll					= Animator.StringToHash( "EndRoll" );
        animId_EndRollToCover			= Animator.StringToHash( "EndRollToCover" );
        animId_CoverRight				= Animator.StringToHash( "CoverRight" );
        animId_BeginShotReaction		= Animator.StringToHash( "BeginShotReaction" );
        animId_HeavyShotReaction		= Animator.StringToHash( "HeavyShotReaction" );
        animId_BeginKnockDown			= Animator.StringToHash( "BeginKnockDown" );
        animId_BeginRoll				= Animator.StringToHash( "BeginRoll" );
        animId_BeginDash				= Animator.StringToHash( "BeginDash" );
        animId_BeginJump				= Animator.StringToHash( "BeginJump" );
        animId_BeginFlight				= Animator.StringToHash( "BeginFlight" );
        animId_Flying					= Animator.StringToHash( "Flying" );
        animId_EndFlight				= Animator.StringToHash( "EndFlight" );
        animId_DoEvade					= Animator.StringToHash( "DoEvade" );
        animId_HoverWhenFlying			= Animator.StringToHash( "HoverWhenFlying" );
        animId_DoFlightTakeOff			= Animator.StringToHash( "DoFlightTakeOff" );
		animId_UseJetDash				= Animator.StringToHash( "UseJetDash" );
		

        // The animator comes from under Hero, while the other components are looked up on this
        // object and its children.
        m_animHero = Hero.GetComponentInChildren<Animator>();
        m_animState = GetComponentInChildren<AnimState>();
        m_shield = GetComponent<HeroShield>();
        // HandleAnimStateChange uses these notifications to abort jumps and dashes and to start
        // the spline follower after take-off.
        m_animState.OnStateChanged += HandleAnimStateChange;
        // Inactive children are included; only the first colouriser found is kept.
        PlayerWeaponCustomizationHack[] wfxcol = GetComponentsInChildren<PlayerWeaponCustomizationHack>(true);
        if (wfxcol.Length > 0)
        {
            m_weaponFXColourizer = wfxcol[0];
        }
        m_projectileCombat = GetComponent<ProjectileCombat.HeroProjectileCombat>();
        m_physics = GetComponentInChildren<CharacterPhysics>();
        m_velocityTracker = GetComponentInChildren<VelocityTracker>();
        m_flightWhooshes = GetComponentInChildren<HeroFlightWhooshes>();
        if (m_flightWhooshes != null)
        {
            // Flight whooshes stay off until flight starts.
            m_flightWhooshes.enabled = false;
        }
        
        m_thrusterEffects = GetComponentsInChildren<HeroFootThruster>(true);
        m_thrusterAudio = GetComponent<HeroFootThrusterAudio>();
        
        m_autoTargetingWeapons = GetComponents<HeroAutoTargeting>();
        // Logs the error and carries on; ActivateAutoTargetingWeapon then logs again if the needed
        // side is missing.
        if (m_autoTargetingWeapons.Length != 2)
        {
            Starship.LogError("HeroControlScript requires 2 HeroAutoTargeting components - one for each arm.");
        }
        ActivateAutoTargetingWeapon(HeroAutoTargeting.WeaponSide.Left);
        
        m_health = GetComponentInChildren<CharacterHealth>();
        
        m_aimTarget = transform;
        ProjectileTarget aimTarget = GetComponentInChildren<ProjectileTarget>();
        if (aimTarget != null)
        {
            m_aimTarget = aimTarget.transform;
        }

        m_subState = HeroSubState.HeroNormal;

        // Every entry is initialised, and the last one with an owned upgrade wins, so the array
        // should run from weakest to strongest.
        m_activeEvadeSettings = null;
        // We should find our best evade settings based on our current and future upgrades!
        foreach (EvadeSettings setting in m_evadeSettings)
        {
            setting.Init();
            if (GameData.HasSuitUpgrade(setting.m_upgradeRequired))
            {
                m_activeEvadeSettings = setting;
            }
        }
        
        // Includes inactive renderers, so parts hidden now can still be toggled later.
        m_heroMeshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>(true);
        
        if (Singleton<AvatarDefinition>.Exists())
        {
            Singleton<AvatarDefinition>.Instance.BuildSelectedAvatar(gameObject, true);
        }

        m_canUseJetBoots = GameData.HasSuitUpgrade(GameData.SuitUpgrade.Upgrade_FlightBoots_Lvl2_Both);

        // Initialise puts the machine in HeroInactive, whose enter handler moves on at once to
        // touch navigation.
        Initialise();
        System.GC.Collect();
        
        GameMetrics.LogEnd("HeroControlScript.Start ");
    }

    public AnimState.IdlePose m_defaultIdlePose;

    /**
     * Per-character "constructor"
     **/

    public void Initialise()
    {
        m_isMovingToPosition = false;

        currentState = HeroState.HeroInactive;

        heroCanFire = true;
        // Restores the idle pose set in the inspector, which also decides whether the treehouse
        // idle variations run.
        m_animState.idlePose = m_defaultIdlePose;

        // Both kill counters restart, so streak bonuses and GetNumBadGuysKilled count from here.
        m_numBadGuysKilledSinceHit = 0;
        m_numBadGuysKilled = 0;

        // Refresh Score 
        InitPlayPoints();

        EnableFlightThrusters(false, true);
    }

    /// <summary>
    /// Picks the first weapon on the requested arm; if none matches, the active weapon is left null
    /// and an error is logged.
    /// </summary>
    private void ActivateAutoTargetingWeapon(HeroAutoTargeting.WeaponSide side)
    {
        m_activeAutoTargetingWeapon = null;
        foreach (HeroAutoTargeting weapon in m_autoTargetingWeapons)
        {
            if (weapon.m_weaponSide == side)
            {
                m_activeAutoTargetingWeapon = weapon;
                break;
            }
        }

        if (m_activeAutoTargetingWeapon == null)
        {
            Starship.LogError("Could not activate auto-tagreting weapon for side " + side);
        }
    }

    public void TriggerShockwave()
    {
        EnvironmentShockwaveManager.Get().TriggerShockwave(transform.position, 1.1f, 0.3f, 25.0f, 0.7f, 0.75f);
    }

    /// <summary>
    /// Fractures every active piece of scenery within the radius, then schedules a smash for every
    /// window found under any collider hit.
    /// </summary>
    public void SupermanPunch(float radius)
    {
        Collider[] cols = Physics.OverlapSphere(transform.position, radius);
        for (int i = 0; i < cols.Length; i++)
        {
            FracturableScenery fterrain = cols[i].gameObject.GetComponent<FracturableScenery>();
            if (fterrain && fterrain.gameObject.activeSelf)
            {
                fterrain.ReplaceStaticMeshWithFractured(default(Vector3), false, true);
            }
        }
        for (int i = 0; i < cols.Length; i++)
        {
            SmashableWindow win = cols[i].GetComponentInChildren<SmashableWindow>();
            if (win)
            {
                WindowSmashManager.Get().CreateWindowSmashDelayed(win, 0.1f, 0.2f);
            }
        }
    }

    /**
     * Hero is inactive...
     **/
    protected void HeroInactive_EnterState()
    {
        // HeroInactive never lasts: entering it switches straight to touch navigation.
        currentState = HeroState.HeroUseTouchNavigation;
    }

    protected void HeroInactive_ExitState()
    {
    }

    protected void HeroInactive_Update()
    {
    }
    
    /**
     * Hero teleports...
     **/
    protected void HeroTeleport_EnterState()
    {
        // Resets the hero, zeroes the locomotion parameters, drops to the inactive state and
        // copies the pose stored by TeleportToTransform.
        Starship.Log("HeroTeleport_EnterState");
        Initialise();

        m_animHero.SetFloat(animId_Speed, 0.0f);
        m_animHero.SetFloat(animId_Direction, 0.0f);
        SetState(HeroState.HeroInactive);
        // teleportTargetTransform must be set before this state is entered, as TeleportToTransform
        // does.
        SetTransform(teleportTargetTransform);
    }

    protected void HeroTeleport_ExitState()
    {
    }

    protected void HeroTeleport_Update()
    {
    }
    
    private Transform teleportTargetTransform = null;

    /**
     * Hero controls through touch (normal, no jumping into cover or running to cover)
     **/
    protected void HeroUseTouchNavigation_EnterState()
    {
        // Touch navigation defaults: jumps at 3 units and beyond, walk speed 1, no dash, a 2 unit
        // slow-down, no roll into cover, and facing follows both running and jumping.
        allowJump = true;
        m_minJumpDistance = 3.0f;
        maximumVelocity = 1.0f;
        allowDash = false;
        decelerationDistance = 2.0f;
        rollIntoCover = false;
        alignRunToDirection = true;
        alignJumpToDirection = true;
        SetPrefersToFaceDirection(false, Vector3.forward);
        // Any walk, roll or cover pose left over from the previous state is cancelled.
        StopMovingToPosition();
        StopRolling();
        ExitCover();

        m_subState = HeroSubState.HeroNormal;
    }

    /// <summary>
    /// A tap on navigable ground walks there, by NavMesh route or directly; a tap on a living bad
    /// guy starts a melee fight box.
    /// </summary>
    protected void HeroUseTouchNavigation_HandleGesture(Gesture gesture)
    {
        SfAttributes.GamePlayType selected = GestureHelpers.GetGamePlayTypeSelectedByGesture(gesture);
        if (gesture is TapGesture && selected == SfAttributes.GamePlayType.Navigable)
        {
            if (m_useNavMeshForMoveTo)
            {
                MoveToPositionWithNavmesh(gesture.Hit.point);
            }
            else
            {
                MoveToPosition(gesture.Hit.point);
            }
        }
        else if (gesture is TapGesture && selected == SfAttributes.GamePlayType.BadGuy)
        {
            GameObject go = GestureHelpers.GetGameObjectSelectedByGesture(gesture);
			// The bad guy component is looked up on the tapped object or its parents.
			BadGuy badGuy = go.GetComponentInParent<BadGuy>();
            if (badGuy != null && !badGuy.GetHealth().isDead)
            {
                EnterFightBox(badGuy);
            }
        }
    }
    
    /// <summary>
    /// Called each fixed update on foot and each late update in arena combat; it turns the hero
    /// only when idle.
    /// </summary>
    void UpdateOnSpotRotation()
    {
        // Enforce preferred facing rotation when not in a situation which demands some other rotation
        if (!m_isMovingToPosition && !m_inCover && !m_isRolling && m_prefersToFaceDirection)
        {
            Quaternion TargetRotation = Quaternion.LookRotation(m_preferedDirection, Vector3.up);
            // Closes a fixed fraction of the remaining angle per call; at 0.1, a 90 degree gap
            // shrinks to 81 degrees after one call.
            transform.rotation = Quaternion.Slerp(transform.rotation, TargetRotation, m_preferedDirectionAdjustMultiplier);
        }
    }
    
    public void SetPrefersToFaceDirection(bool prefersToFaceDirection, Vector3 preferedDirection, float adjustSpeedMultiplier = 0.1f)
    {
        m_prefersToFaceDirection = prefersToFaceDirection;
        m_preferedDirection = preferedDirection;
        m_preferedDirectionAdjustMultiplier = adjustSpeedMultiplier;
    }

    /// <summary>
    /// Plans a NavMesh route and walks it corner by corner; falls back to a direct move when
    /// sampling or path planning fails.
    /// </summary>
    public void MoveToPositionWithNavmesh(Vector3 position, bool forceNoJump = false, RawCraftMaterial ItemToPickUp = null)
    {
        m_waypoints.Clear();
        
        // Check if our target position is actually reachable
        Vector3 usedPosition = position;
        Vector3 usedStartPosition = transform.position;
        UnityEngine.NavMeshHit startHit, destinationHit;
        // Both ends are snapped to the NavMesh within 10 units, across all areas (-1).
        bool usedStartHit = UnityEngine.NavMesh.SamplePosition(usedStartPosition, out startHit, 10f, -1);
        bool usedEndHit = UnityEngine.NavMesh.SamplePosition(position, out destinationHit, 10f, -1);
        
        if (usedEndHit)
        {
            // Even without a route, a found destination sample replaces the tapped point.
            usedPosition = destinationHit.position;
        }
        
        // Try to work out a route for the player rather than just doing direct moves to possibly unreachable points
        if (usedStartHit && usedEndHit)
        {
            // Can we get to the target?
            UnityEngine.NavMeshPath path = new UnityEngine.NavMeshPath();
            bool pathFound = UnityEngine.NavMesh.CalculatePath(startHit.position, destinationHit.position, -1, path);
            
            // If we can get to our target, we'll do a route planning thing...
            if (pathFound)
            {
                // First point is the start point, 2nd levels are the points we want headed to via MoveToPosition function...
                for (int i = 1; i < path.corners.Length; i++)
                {
                    Vector3 usedPos = path.corners[i];
                    
                    Waypoint wp = new Waypoint();
                    
                    // Only if we have a hit point, should we update the point data...
                    RaycastHit hit;
                    // Casts straight down from one unit above the corner with no length limit, and
                    // drops the waypoint onto the first surface hit.
                    if (Physics.Raycast(usedPos + Vector3.up, Vector3.up * -2.0f, out hit))
                    {
                        usedPos = hit.point;
                    }
                    
                    wp.position = usedPos;
                    wp.forceNoJump = forceNoJump;
                    // Only the last corner carries the item, so it is collected at the final
                    // destination.
                    wp.itemToPickup = i == path.corners.Length-1 ? ItemToPickUp : null;
                    
                    m_waypoints.Enqueue(wp);
                }
                
                // The first corner starts at once; UpdateMoveToPosition takes later corners as
                // each is reached.
                MoveToNextQueuedPos();
                return;
            }
        }
        
        MoveToPositionInternal(usedPosition, forceNoJump, ItemToPickUp);
    }

    private struct Waypoint
    {
        public Vector3 position;
        public bool forceNoJump;
        public RawCraftMaterial itemToPickup;
    }
    
    /// <summary>
    /// Returns false when the queue is empty; otherwise starts a direct move to the next corner.
    /// </summary>
    private bool MoveToNextQueuedPos()
    {
        if (m_waypoints.Count == 0)
        {
            return false;
        }
        Waypoint nextpos = m_waypoints.Dequeue();

        MoveToPositionInternal(nextpos.position, nextpos.forceNoJump, nextpos.itemToPickup);
        return true;
    }
    
    /// <summary>
    /// Clears any NavMesh route first, so a direct move replaces rather than joins a queued path.
    /// </summary>
    public void MoveToPosition(Vector3 position, bool forceNoJump = false, RawCraftMaterial ItemToPickUp = null)
    {
        m_waypoints.Clear();
        MoveToPositionInternal(position, forceNoJump, ItemToPickUp);
    }

    /// <summary>
    /// Starts a move toward a position, choosing jump, dash or walk; the queue is left alone, so
    /// MoveToNextQueuedPos can use it for each corner.
    /// </summary>
    public void MoveToPositionInternal(Vector3 position, bool forceNoJump = false,RawCraftMaterial ItemToPickUp = null)
    {
        if (m_testTargetPosAccessible)
        {
            // Test whether the move path will hit anything
            Vector3 dir = position - transform.position;
            Vector3 usedOffset = Vector3.up * m_testTargetHeightOffset;
            // A 0.05 radius sphere swept from the raised origin toward the target; any hit drops
            // the request and keeps the current movement state.
            RaycastHit[] hits = Physics.SphereCastAll(transform.position + usedOffset, 0.05f, dir.normalized, dir.magnitude, LayerStateMasks.GetMask(LayerStateMasks.Mask.PathRayCast));

            if( hits.Length > 0 )
            {
                // No route possible always, even for jumps
                return;
            }
        }
        
        // The target, start and item are stored before the near-target check, so a request
        // rejected below still replaces them.
        m_targetPos = position;
        m_startPos = transform.position;
        Vector3 VectorToPos = position - transform.position;
        VectorToPos.y = 0f;
        float distance = VectorToPos.magnitude;
        m_ItemToPickUp = ItemToPickUp;
		// If we are close enough and we haven't said not to jump then jump
        if ((!m_allowJump || distance < m_minJumpDistance) && ((!m_allowDash || distance < m_minDashDistance) && distance <= m_moveTargetTolerance))
            return;
        
        // If running from cover, then do so
        StopRolling();
        
        // Enable movement
        m_isMovingToPosition = true;

        // Unlike the check above, this distance includes height, so the jump and dash tests see 3D
        // distance.
        m_vecDirection = m_targetPos - transform.position;
		m_distanceToTarget = m_vecDirection.magnitude;
        float heightDifferenceToPos = Mathf.Abs( m_vecDirection.y );
		m_vecDirection = m_vecDirection / m_distanceToTarget;

		// If jumping is enabled, then jump...
		if (m_allowJump)
		{
			// && binds tighter than ||, so a height gap over jumpMinHeightDifference triggers a
			// jump even at short range; forceNoJump rules out both cases.
			if ( !forceNoJump && (m_distanceToTarget >= m_minJumpDistance && m_distanceToTarget <= m_maxJumpDistance || heightDifferenceToPos > jumpMinHeightDifference ))
			{
                // A second request during a jump does not restart it; because the target and start
                // were just replaced, the running jump carries on toward the new target from the
                // current position.
                if (m_subState != HeroSubState.HeroJump)
                {
					DoJump();
				}
				else
				{
					Starship.Log("already jumping");
				}
			}
			else
			{
				// Walking takes its first step at once rather than waiting for the next update.
				UpdateMoveToPosition();
			}
		}
		// Check the permissibility of dashing...
		else if (m_allowDash)
		{
			// With the || the height test alone qualifies a dash, so on flat ground, with a height
			// gap under 0.2, a 20 unit move dashes even though it exceeds the 12 unit maximum.
			if ( m_distanceToTarget >= minDashDistance && m_distanceToTarget <= maxDashDistance || heightDifferenceToPos < m_dashMaxHeightDifference )
			{
                if (m_subState != HeroSubState.HeroDash)
                {
					DoDash();
				}
				else
				{
					Starship.Log("already dashing");
				}
			}
			else
			{
				UpdateMoveToPosition();
			}
		}
		else
		{
			UpdateMoveToPosition();
		}

        // If in cover, exit it...
        if (IsInCover())
        {
            m_animHero.ResetTrigger(animId_BeginCover);
            m_animHero.SetTrigger(animId_EndCover);
        }
    }

    public bool IsMovingToPosition()
    {
        return m_isMovingToPosition;
    }

    public Vector3 MoveToPositionTarget()
    {
        return m_targetPos;
    }
    
    public float DistanceFromPosition()
    {
        Vector3 distance = (m_targetPos - transform.position);
        return distance.magnitude;
    }

	/// <summary>
	/// Advances the current move each tick: jump and dash substates go to their own interpolation,
	/// and walking steers, slows down, picks up items and turns the hero.
	/// </summary>
	private void 		UpdateMoveToPosition()
	{
		if ( m_isMovingToPosition )
		{
			if ( m_subState == HeroSubState.HeroJump )
			{
				Hero_JumpFixedUpdate();
			}
			else if ( m_subState == HeroSubState.HeroDash )
			{
				Hero_DashFixedUpdate();
			}
			else
			{
                // Walking works in the horizontal plane only.
                Vector3 distance = m_targetPos - transform.position;
                distance.y = 0f;
                
                Vector3 directionToMove = distance.normalized;
                float moveSpeed = m_maximumVelocity;
                float distanceLeftToMove = distance.magnitude;
                float distanceBeforeCompleted = distanceLeftToMove - m_moveTargetTolerance;
                // While more corners are queued, getting within m_waypointTargetTolerance moves
                // straight on to the next one and skips turning for this tick.
                if( m_waypoints.Count > 0 && distanceLeftToMove < m_waypointTargetTolerance)
                {
                    MoveToNextQueuedPos();
                    return;
                }
                else if( distanceBeforeCompleted > 0.0f )
                {
                    // Do deceleration...
                    {
                        // Slowing applies only on the final leg. With a 2 unit slow-down and 0.5
                        // units left, the ratio 0.25 gives 1 − 0.75² = 0.4375 of full speed, and
                        // speed never drops below 0.1.
                        if( distanceBeforeCompleted < m_decelerationDistance && m_waypoints.Count == 0 )
                        {
                            float speedMult = 1.0f - (distanceBeforeCompleted / m_decelerationDistance);
                            speedMult = 1.0f - (speedMult * speedMult);
                            moveSpeed = Mathf.Max( 0.1f, moveSpeed * speedMult );
                        }
                    }
                    
                    // Pickup item if near enough...
                    if (m_ItemToPickUp && distanceBeforeCompleted < m_itemPickupDistance)
                    {
                        if( TreeHouseWalkOutside.Instance )
                            TreeHouseWalkOutside.Instance.TapOnCraftObject( m_ItemToPickUp );
                        
                        m_ItemToPickUp = null;
                    }
                    

                    float expectedAnimSpeedMult = 1f;
                    // Speeds above 1 become animation playback rate and the Speed parameter is
                    // held at 1. For example, a maximum velocity of 2.5 plays at 2.5x with Speed
                    // set to 1.
                    if (moveSpeed > 1f)
                    {
                        // If we're moving super fast, speed up the animation instead
                        expectedAnimSpeedMult = moveSpeed;
                        moveSpeed = Mathf.Clamp01(moveSpeed);
                    }
                    m_animState.SetAnimSpeed(expectedAnimSpeedMult);
                    
                    float direction = Vector3.Dot(directionToMove, transform.forward);
                    if (direction < -0.1f && moveSpeed < 0.0f)
                    {
                        moveSpeed = -moveSpeed;
                    }
                    
                    // The sideways component of the move direction drives the Direction blend;
                    // positive means the target lies to the hero's right.
                    direction = Vector3.Dot(directionToMove, transform.right);
                    m_animHero.SetFloat(animId_Speed, moveSpeed);
                    
                    if( m_useNavMeshForMoveTo )
                        m_animHero.SetFloat(animId_Direction, 0.0f);
                    else
                        m_animHero.SetFloat(animId_Direction, direction);
                    
                    // A walk toward cover turns into a side roll once the remaining distance
                    // reaches minRollDistance, provided EnterCover was called before the move.
                    if (m_inCover && m_rollIntoCover)
                    {
                        if (distanceBeforeCompleted <= minRollDistance)
                        {
                            StopMovingToPosition();
                            StartRolling(m_targetPos);
                        }
                    }
                }
                else
                {
                    // Pickup item for any local object picker...
                    if (m_ItemToPickUp)
                    {
                        if( TreeHouseWalkOutside.Instance )
                            TreeHouseWalkOutside.Instance.TapOnCraftObject( m_ItemToPickUp );
                        
                        m_ItemToPickUp = null;
                    }
                    
                    StopMovingToPosition();
                    
                    // If we're in cover, we need to restore that state...
                    if (m_inCover)
                    {
                        // Whilst still in cover, we don't need to show the end cover animation
                        // & begin cover triggers again
                        m_animHero.ResetTrigger(animId_EndCover);

                        // Face the cover direction facing
                        {
                            float direction = Vector3.Dot(directionToMove, transform.right);
                            // A target to the hero's left, where the dot product is negative,
                            // selects the right-facing cover pose.
                            m_coverDirectionFaceRight = direction < 0.0f ? true : false;
                            m_animHero.SetBool(animId_CoverRight, m_coverDirectionFaceRight);
                        }

                        m_animHero.SetTrigger(animId_BeginCover);
                    }
                }
                
                
                // Set rotation based on direction travelling
                Quaternion TargetRotation = transform.rotation;

                // Facing follows movement. With a preferred direction, an angle under 80 degrees
                // uses it outright, 80 to 120 degrees blends, and wider angles keep the movement
                // facing.
                if( m_alignRunToDirection )
                {
                    TargetRotation = Quaternion.LookRotation(directionToMove, Vector3.up);

                    if (m_prefersToFaceDirection)
                    {
                        // As we approach our target position, we'll slowly move towards the preferred facing direction
                        Quaternion PreferedRotation = Quaternion.LookRotation(m_preferedDirection, Vector3.up);
                        
                        float angleDiff = Vector3.Angle(m_preferedDirection, directionToMove);
                        if (angleDiff < 80.0f)
                        {
                            TargetRotation = PreferedRotation;
                        }
                        else if (angleDiff < 120.0f)
                        {
                            // For example, 100 degrees gives (20 / 40) = 0.5 and then 1 − 0.25 =
                            // 0.75 of the way toward the preferred facing.
                            float interp = ((angleDiff - 80.0f) / 40.0f);
                            interp = 1.0f - interp * interp;
                            
                            TargetRotation = Quaternion.Slerp(TargetRotation, PreferedRotation, interp);
                        }
                    }
                }
                else if (m_prefersToFaceDirection)
                {
                    TargetRotation = Quaternion.LookRotation(m_preferedDirection, Vector3.up);
                }
                
                // A quarter of the remaining turn per tick, so turns ease in over several ticks.
                transform.rotation = Quaternion.Slerp(transform.rotation, TargetRotation, 0.25f);
			}
		}
	}

    /// <summary>
    /// Does nothing if no move is running; queued waypoints are kept, and the Speed parameter and
    /// animation rate are reset.
    /// </summary>
    public void StopMovingToPosition()
    {
        if (m_isMovingToPosition)
        {
            m_isMovingToPosition = false;
            
            m_ItemToPickUp = null;

            // these are important to prevent animation changes being controlled by any arbitrary cutscene
            m_animState.SetAnimSpeed(1f);
            m_animHero.SetFloat(animId_Speed, 0f);
        }
    }

    public bool IsInCover()
    {
        return m_inCover;
    }

    /// <summary>
    /// Records the pose and side. The cover animation is triggered here only when standing still
    /// outside it; otherwise arrival or UpdateCover triggers it later.
    /// </summary>
    public void EnterCover(Quaternion coverRotation, bool coverFaceRight)
    {
        m_inCover = true;
        m_coverDirectionFaceRight = coverFaceRight;
        m_coverRotation = coverRotation;

        // Begin cover...
        m_animHero.SetBool(animId_CoverRight, m_coverDirectionFaceRight);
        
        if (!IsMovingToPosition() && !IsRolling() && m_animState.GetLayerState(AnimState.Layer.Main) != AnimState.State.Cover)
        {
            // Whilst still in cover, we don't need to show the end cover animation
            // & begin cover triggers again
            m_animHero.ResetTrigger(animId_EndCover);
            m_animHero.SetTrigger(animId_BeginCover);
        }
    }
    
    /// <summary>
    /// Runs only from the arena late update. In the cover animation it holds the cover rotation and
    /// draws the hero to m_targetPos at 2 units per second; otherwise, when idle, it re-triggers
    /// cover entry.
    /// </summary>
    private void UpdateCover()
    {
        if (m_inCover)
        {
            if (m_animState.GetLayerState(AnimState.Layer.Main) == AnimState.State.Cover)
            {
                // Continue maintaining facing direction in cover state
                transform.rotation = Quaternion.Slerp(transform.rotation, m_coverRotation, 0.33f);
                
                // Also don't let the hero move away from their exact cover position
                transform.position = Vector3.MoveTowards(transform.position, m_targetPos, Time.deltaTime * 2.0f);
            }
            else if (!IsMovingToPosition() && !IsRolling())
            {
                // Whilst still in cover, we don't need to show the end cover animation
                // & begin cover triggers again
                m_animHero.ResetTrigger(animId_EndCover);
                m_animHero.SetTrigger(animId_BeginCover);
            }
        }
    }
    
    /// <summary>
    /// Clears the flag and the pending begin trigger; the exit trigger is sent only when the
    /// animator is actually in the cover state.
    /// </summary>
    public void ExitCover()
    {
        if (m_inCover)
        {
            m_inCover = false;

            // ForceLayerState in OnAnimationEvent while try to leave to the orignal neutral state so trigger will no have effect
            // reset trigger set from BeginRunning, if there is already one
            // fixes bug 61
            m_animHero.ResetTrigger(animId_BeginCover);

            // If this player has to jump from a cover state to a cover state, this check prevents the player
            // from popping back to plain neutral as the destination
            if (m_animState != null && m_animState.GetLayerState(AnimState.Layer.Main) == AnimState.State.Cover)
            {
                m_animHero.SetTrigger(animId_EndCover);
            }
        }
    }

    public bool IsRolling()
    {
        return m_isRolling;
    }
    
    /// <summary>
    /// Sets up a side roll toward target: the hero faces across the roll line and the roll runs
    /// along its right or left vector.
    /// </summary>
    public void StartRolling(Vector3 target)
    {
        StopMovingToPosition();
        Vector3 facing = transform.forward;
        if (m_prefersToFaceDirection)
        {
            facing = m_preferedDirection;
        }
            
        Vector3 rolltocover = target - transform.position;
        rolltocover.y = 0;
        // A target closer than 0.001 units horizontally is ignored; the walk has already been
        // stopped by then.
        if (rolltocover.sqrMagnitude <= 1e-06f)
        {
            return;
        }
        rolltocover.Normalize();

        int rolltodirection = 1;
        Vector3 rollingDir = Vector3.Cross(rolltocover, Vector3.up);
        // For example, with the target due east, Cross gives north; a hero facing north keeps it
        // and rolls right, with direction 1, while one facing south turns south and rolls left,
        // with direction −1, which still heads east.
        if (Vector3.Dot(rollingDir, facing) < 0f)
        {
            rollingDir = -rollingDir;
            rolltodirection = -1;
        }
            
        // Make sure we're facing exactly the right way...
        transform.rotation = Quaternion.LookRotation(rollingDir, Vector3.up);
        
        // Using the character's right vector as the direction to roll, is the safest way
        // to set up the animation because it will be in the expected facing before the animation plays
        rolltocover = transform.right;

        m_animHero.SetFloat(animId_Direction, rolltodirection);

        m_animHero.ResetTrigger(animId_EndRoll);
        m_animHero.ResetTrigger(animId_EndRollToCover);

        // The begin trigger fires only for a new roll; a call during a roll just retargets it.
        if (!m_isRolling)
        {
            m_animHero.SetTrigger(animId_BeginRoll);
            m_isRolling = true;
        }
            
        m_targetPos = target;
        m_rollFacing = rollingDir;
        m_rollDirection = rolltocover * rolltodirection;
    }
    
    /// <summary>
    /// Runs only from the arena late update; holds the roll facing and ends the roll by snapping to
    /// the target once the target no longer lies ahead along the roll direction.
    /// </summary>
    private void UpdateRolling()
    {
        if (m_isRolling)
        {
            // Hack - fix our rotation to the roll direction during the roll animation
            transform.rotation = Quaternion.LookRotation(m_rollFacing, Vector3.up);

            // Teleport to destination if rolled past our destination...
            Vector3 offsetVector = m_targetPos - transform.position;
            if (Vector3.Dot(offsetVector, m_rollDirection) <= 0f)
            {
                transform.position = m_targetPos;
                StopRolling();
            }
        }
    }

    /// <summary>
    /// Runs even when no roll is active, so callers such as MoveToPositionInternal always send an
    /// end-roll trigger and reset animator speed to 1.
    /// </summary>
    public void StopRolling()
    {
        m_isRolling = false;
        m_animHero.speed = 1.0f;

        // ForceLayerState in OnAnimationEvent while try to leave to the orignal neutral state so trigger will no be effects
        m_animHero.ResetTrigger(animId_BeginRoll);
        if (m_inCover)
        {
            m_animHero.ResetTrigger(animId_EndCover);
            m_animHero.SetTrigger(animId_EndRollToCover);
        }
        else
        {
            m_animHero.SetTrigger(animId_EndRoll);
        }
    }
    #endregion

    /// <summary>
    /// Applies a hit: reaction animation and sound, cancelling ground actions, damage, and death
    /// handling or brief invulnerability.
    /// </summary>
    public void HandleImpact(GameObject impactingObject, bool isHeavyImpact)
    {
        // Hits are ignored entirely when already dead, in cover, or shielded.
        if( ( m_health != null && m_health.isDead ) || m_inCover || ( m_shield != null && m_shield.invulnerable ) )
            return;
        
        // In Arena finish playlines for cutscenes are sometimes too close to the badguys, so their projectiles can kill him prematurely.
        if (impactingObject == gameObject)
        {
            Starship.LogError("The player is managing to shoot himself again!");
        }
        
        if (Singleton<TheGame>.Instance.level.currentSection is PlayerKnockedDownCutsceneSection)
        {
            //No Hurting player during playerknockdown cutscene
            return;
        }

        if (m_subState == HeroSubState.HeroFlying)
        {        
            // Impact direction in the hero's local frame, flattened and normalised; x drives the
            // left/right reaction blend and z the front/back one.
            Vector3 localImpactPosition = transform.InverseTransformDirection(impactingObject.transform.position - m_aimTarget.position);
            localImpactPosition.y = 0f;
            localImpactPosition.Normalize();
            
            m_animHero.SetFloat(animId_ShotReactionDirLR, localImpactPosition.x);
            m_animHero.SetFloat(animId_ShotReactionDirFB, localImpactPosition.z);
            m_animHero.SetTrigger(animId_BeginShotReaction);
            Singleton<SoundEffectManager>.Instance.PlayRandomClip(m_playerImpactSFXIds, 1f, false, transform, false);
        }
        else
        {
            if (!IsInCover())
            {
                // If the player was planning on simultaneously firing and has one out to hand,
                // then remove it, because his arms will be used for the recoil
                ProjectileCombat.HeroProjectileCombat hpc = GetHeroProjectileCombatController();
                if (hpc)
                {
                    MortarBase mrt = impactingObject.GetComponent<MortarBase>();
                    // Mortars flagged dontKillPlayer leave before any reaction or damage, but only
                    // when the projectile combat controller exists.
                    if (mrt && mrt.dontKillPlayer)
                    {
                        // Mortars designed to avoid the player do no damage and don't have the effect
                        // of interrupting the catch sequence
                        return;
                    }
                    
                    hpc.CancelMortarAiming();
                    hpc.ClearNavigationQueue();
                }

                // A random blend picks one of the reaction variations.
                m_animHero.SetFloat(animId_RandomReactionBlend, UnityEngine.Random.Range(0.0f, 1.0f));
                m_animHero.SetBool(animId_HeavyShotReaction, isHeavyImpact);
                m_animHero.SetTrigger(animId_BeginShotReaction);
                Singleton<SoundEffectManager>.Instance.PlayRandomClip(m_playerImpactSFXIds, 1f, false, transform, false);

            }
            // A hit stops a roll without the end-roll triggers and walks the rest of the way
            // instead.
            if (IsRolling())
            {
                m_isRolling = false;
                MoveToPosition(m_targetPos);
            }
        }
        
        // Hero takes damage
        if (m_health != null && !m_health.isDead)
        {
            // Reaching the damage step always resets the kill streak, even when the object carries
            // no Damage component.
            m_numBadGuysKilledSinceHit = 0;
            Damage impactDmgData = impactingObject.GetComponent<Damage>();
            if (impactDmgData)
            {
                m_health.DoDamage(impactDmgData.m_impactDamage);
            }
            
            if (m_health.isDead)
            {
                m_animHero.SetTrigger(animId_BeginKnockDown);
                // The knock-down animation plays first, and the death flow starts 0.65 seconds
                // later.
                StartCoroutine(KillPlayerDelayed(0.65f));

                // Inform the arena combat section of the player being hit, so any little to-dos in there can be managed
                ArenaCombat arenaCombatSection = Singleton<TheGame>.Instance.level.currentSection as ArenaCombat;
                if (arenaCombatSection)
                {
                    arenaCombatSection.PlayerHasBeenKilled();
                }
            }
            else if (m_shield)
            {
                m_shield.BeginInvulnerable();
            }
        }
                
        // Need to prevent the hero character from thinking that they are in the catch animation active window
        if (m_subState != HeroSubState.HeroFlying)
        {
            // On the ground, the catch window is cleared after every hit that gets this far.
            GetHeroProjectileCombatController().ClearCatch();
        }
    }

    /// <summary>
    /// After a delay: clears projectiles, sends a death analytics event for the level, then moves
    /// to the level's death section or fades back to the treehouse.
    /// </summary>
    private IEnumerator KillPlayerDelayed(float delay)
    {
        yield return new WaitForSeconds( delay );

        //Destroy all projectiles so the level restart doesn't get interrupted by anything
        ProjectileManager.ActiveInstance.DestroyActiveProjectiles(new ProjectileType[1]);

        int nPhase = HUDSettings.CurrentPhase;
        // A phase of −1 is reported as phase 0, so the event is offset by the phase index from the
        // level's base death event.
        if (nPhase == -1)
            nPhase = 0;
        
        switch ( LevelLoad.CurrentLevel )
        {
            case LevelLoad.KnownScenes.ArenaCrashSite:
                analyticsSend.SendEvent( analytics_events.death_arena1 + nPhase  );
                break;

            case LevelLoad.KnownScenes.MainRail1:
                analyticsSend.SendEvent( analytics_events.death_rail1 + nPhase );
                break;

            case LevelLoad.KnownScenes.BossRail1:
                analyticsSend.SendEvent( analytics_events.death_boss );
                break;

            default:
                analyticsSend.SendEvent( analytics_events.death_unknown );
                break;
        }
        
        // Restart the current arena after playing an animation...
        if( Singleton<TheGame>.Instance.level.deathSection != null )
        {
            // With no exit delay, the death section follows at once.
            Singleton<TheGame>.Instance.level.currentSection.m_exitDelay = 0.0f;
            Singleton<TheGame>.Instance.level.currentSection.nextSection = Singleton<TheGame>.Instance.level.deathSection;
            Singleton<TheGame>.Instance.level.currentSection.EndSection();
        }
        else
        {
            Singleton<TheGame>.Instance.level.currentSection.nextUnityScene = LevelLoad.KnownScenes.Treehouse;
            Singleton<TheGame>.Instance.level.currentSection.FadeAndLoadUnityScene();
        }
    }

    public void HandleProjectileImpact(ProjectileBase.ProjectileImpactData data)
    {
        HandleImpact(data.m_projectile.gameObject, data.m_wasHeavyImpact);
    }

    /// <summary>
    /// Handles animation events: ragdoll_player turns on the ragdoll outside fight-box sections,
    /// and the big-thrust events toggle the foot thrusters' big thrust.
    /// </summary>
    public void OnAnimationEvent(string ev)
    {
        if (ev == "ragdoll_player")
        {
            //No Ragdoll during playerknockdown
            if (Singleton<TheGame>.Instance.level.currentSection is PlayerKnockedDownCutsceneSection)
            {
                return;
            }   

            var arenaFoeInSection = Singleton<TheGame>.Instance.level.currentSection as SectionFightBox;
            if (!arenaFoeInSection)
            {
                // The hero goes inactive before the ragdoll starts, and the ragdoll takes the
                // tracked velocity so it keeps the hero's momentum.
                SetState(HeroState.HeroInactive);
                Vector3 launchVelocity = Vector3.zero;
                if (m_velocityTracker != null)
                {
                    launchVelocity = m_velocityTracker.velocity;
                }
                m_physics.EnableRagDoll(launchVelocity, false);
            }
            return;
        }
        
        if (ev == "BigThrustStart")
        {
            if (m_thrusterEffects != null)
            {
                foreach (HeroFootThruster thruster in m_thrusterEffects)
                {
                    thruster.EnableBigThrust();
                }
            }
        }
        if (ev == "BigThrustStop")
        {
            if (m_thrusterEffects != null)
            {
                foreach (HeroFootThruster thruster in m_thrusterEffects)
                {
                    thruster.DisableBigThrust();
                }
            }
        }
    }

    /// <summary>
    /// Footstep events are space-separated key=value pairs, such as "footstep=r vol=0.6", which
    /// plays a walk sound at volume 0.6; any other event goes to the sound manager unchanged.
    /// </summary>
    public virtual void OnAnimationAudioEvent(string ev)
    {
        if (ev.Contains("footstep="))
        {
            string[] FootSounds = null;
            
            string[] split = ev.Split(' ');
            char[] eq = new char[] { '=' };
            float vol = 1.0f;
            foreach (string op in split)
            {
                string[] parts = op.Split(eq);
                if( parts.Length != 2 )
                    continue;
                
                // Do all processing for the operand
                if (parts[0] == "footstep")
                {
                    float rt = Time.realtimeSinceStartup;
                    
                    FootStepType type = FootStepType.NormalLeft;
                    // An unrecognised footstep value keeps the NormalLeft timer slot and leaves
                    // FootSounds null.
                    switch(parts[1])
                    {
                        case "l":
                            type = FootStepType.NormalLeft;
                            FootSounds = m_footstepWalkSoundIds;
                        break;
                        
                        case "r":
                            type = FootStepType.NormalRight;
                            FootSounds = m_footstepWalkSoundIds;
                        break;
                        
                        case "jump":
                            type = FootStepType.JumpBoth;
                            FootSounds = m_footstepJumpSoundIds;
                        break;
                        
                        case "land":
                            type = FootStepType.LandBoth;
                            FootSounds = m_footstepLandSoundIds;
                        break;
                    }
                
                    float lt = m_footStepTimes[(int)type];
                    // A second step of the same type within 0.1 seconds of real time ends the
                    // whole event without sound.
                    if (rt - lt <= 0.1f )
                    {
                        // Too soon since last footstep, ignore this one
                        return;
                    }
                    else
                    {
                        m_footStepTimes[(int)type] = rt;
                    }
                }
                else
                if (parts[0] == "vol")
                {
                    // TryParse sets vol to 0 when the text does not parse, so a bad vol value
                    // plays the step silently.
                    float.TryParse(parts[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out vol);
                }
            }
            
            Singleton<SoundEffectManager>.Instance.PlayRandomClip(FootSounds, vol, false, transform, false);
        }
        else
        {
            Singleton<SoundEffectManager>.Instance.ProcessAnimationAudioEvent( ev, this.gameObject );
        }
    }

    /// <summary>
    /// Sound ids for random selection; jumps reuse m_dashSounds.
    /// </summary>
    private readonly string[] m_playerImpactSFXIds = { "player_heavy_impact_reaction_1", "player_heavy_impact_reaction_2", "player_heavy_impact_reaction_3", "player_heavy_impact_reaction_4" };
    private readonly string[] m_jetDashSounds = { "jet_dash_jump" };
	private readonly string[] m_dashSounds = { "Punch_Light_Slow_1", "Punch_Light_Slow_2", "Punch_Light_Slow_3" };
	private readonly string[] m_evadeSounds = { "evade_1", "evade_2", "evade_3" };

    /// <summary>
    /// The target is stored before the state change, since HeroTeleport_EnterState reads it.
    /// </summary>
    public void TeleportToTransform( Transform teleportTarget )
    {
        teleportTargetTransform = teleportTarget;
        SetState(HeroState.HeroTeleport);
    }

    /// <summary>
    /// Per-frame work for touch navigation: firing cooldown, camera target, slow-motion jump and
    /// dash steps, and treehouse idle variations.
    /// </summary>
    protected void HeroUseTouchNavigation_Update()
    {
        if (firing)
        {
            fireTime += Time.deltaTime;
            if (fireTime >= fireStepDownTime)
            {
                firing = false;
            }
        }

        HeroUseTouchNavigation_MovePlayer();
        if (GetCurrentCamera())
        {
            GetCurrentCamera().SetTarget(transform);
        }

        // When time is slowed down, a jump/dash manouver is advanced from the regular update instead of the fixed-update
        {
            // At a time scale of 0.5 or below, jumps and dashes advance here, and the fixed update
            // skips them, so exactly one path drives them; at 0.25 speed, for example, they
            // advance every frame.
            if (m_subState == HeroSubState.HeroJump)
            {
                if (Time.timeScale <= 0.5f)
                    Hero_JumpFixedUpdate();
            }
            else
            if (m_subState == HeroSubState.HeroDash)
            {
                if (Time.timeScale <= 0.5f)
                    Hero_DashFixedUpdate();
            }
        }

        // Hacks to play standing/walking in treehouse
        {
            // Only for treehouse
            if (GetAnimState().GetLayerState(AnimState.Layer.Main) == AnimState.State.Idle 
                && m_animState.idlePose == AnimState.IdlePose.Treehouse )
            {
                // Counts only in the treehouse idle pose while the main layer is idle; any other
                // state resets the timer.
                m_idleTimer += TimingManager.gameDeltaTime;
                if (m_idleTimer > m_timeToNextAltIdle)
                {
                    m_timeToNextAltIdle = Random.Range(6f, 10f);
                    m_idleTimer = 0f;
                    int anims = 0;
                    ProgressItemSuitComponent[] SuitComps =
                        GameData.Get().GetAllProgressItems<ProgressItemSuitComponent>();
                    foreach (ProgressItemSuitComponent comp in SuitComps)
                    {
                        if (comp.progressState == ProgressItem.ProgressState.Completed)
                        {
                            anims++;
                        }
                    }

                    // Greater chance of playing a cool anim the more suit parts are unlocked
                    float thing = Mathf.Clamp01(((float)(anims)) / 6f);
                    if ( thing < Random.Range(0.01f, 1.1f) )
                    {
                        animator.SetInteger("AltIdleIndex", Random.Range(0, 8));
                    }
                    else
                    {
                        animator.SetInteger("AltIdleIndex", Random.Range(8, 12));
                    }
                    
                    animator.SetTrigger("BeginAltIdle");
                }
            }
            else
            {
                m_idleTimer = 0f;
            }
        }
    }

    /// <summary>
    /// Shared by the treehouse idle variations and the alternative flight animations.
    /// </summary>
    private float m_idleTimer = 0.0f;  // Used for different idle animations

    private void HeroUseTouchNavigation_MovePlayer()
    {
	}
    
    /// <summary>
    /// At normal time scale, walking, jumping or dashing advances here according to the substate.
    /// </summary>
    protected void HeroUseTouchNavigation_FixedUpdate()
	{
        if (m_subState == HeroSubState.HeroNormal)
        {
			Hero_TouchFixedUpdate();
		}
        else if (m_subState == HeroSubState.HeroJump)
		{
            // Only if time is passing at normal speed
            if (Time.timeScale > 0.5f)
                Hero_JumpFixedUpdate();
		}
        else if (m_subState == HeroSubState.HeroDash)
		{
            // Only if time is passing at normal speed
            if (Time.timeScale > 0.5f)
                Hero_DashFixedUpdate();
		}
	}

    /// <summary>
    /// Follows the camera's spline orientation when the camera doesn't align the hero to movement,
    /// otherwise keeps the hero upright, then walks and applies the preferred facing.
    /// </summary>
    private void Hero_TouchFixedUpdate()
	{
		// Eliminate up position if not jumping
        Spline spline = null;
        if (Singleton<CameraManager>.Instance.GetCurrentCamera() != null)
        {
            spline = Singleton<CameraManager>.Instance.GetCurrentCamera().GetSpline();
            // Taken from the camera on every tick, so while a camera exists it overrides values
            // set by enter handlers or the alignRunToDirection setter.
            m_alignRunToDirection = Singleton<CameraManager>.Instance.GetCurrentCamera().AlignPlayerToMovementDirection();
        }
        if (spline != null && !m_alignRunToDirection)
		{
            OrientateToSpline(spline);
		}
		else
		{
			Vector3 euler = transform.eulerAngles;
			euler.z = 0;
			euler.x = 0;
			transform.eulerAngles = euler;
		}
		
		UpdateMoveToPosition();
        UpdateOnSpotRotation();
	}
    
    public bool InPathAttack()
    {
        return GetState() == HeroState.HeroPathAttack;
    }
    
    /// <summary>
    /// Pauses projectile combat, pushes the path-attack state and walks to the position with
    /// forceNoJump; that state's enter handler reuses the touch defaults, which also turn off
    /// dashing.
    /// </summary>
    public void BeginPathAttack(Vector3 position)
    {
		// Go to position
        GetHeroProjectileCombatController().PauseCombat();
        Call(HeroState.HeroPathAttack);
		MoveToPosition(position, true); //don't animate jump or dash
    }
    
    /// <summary>
    /// Resumes combat and pops back to the state saved by Call.
    /// </summary>
    public void EndPathAttack()
    {
        GetHeroProjectileCombatController().ResumeCombat();
        Return();
    }

    protected void HeroPathAttack_EnterState()
	{
		HeroUseTouchNavigation_EnterState();
	}
    
    protected void HeroPathAttack_FixedUpdate()
	{
		HeroUseTouchNavigation_FixedUpdate();
	}

    protected void HeroPathAttack_Update()
	{
        HeroUseTouchNavigation_MovePlayer();
	}
    
    protected void HeroPathAttack_ExitState()
	{
	}

    #region Hero Dash	
    
    /// <summary>
    /// Starts a dash: it waits for HeroDashAnimationEvent to give the duration, sets the Direction
    /// blend, and chooses jet or plain dash effects and sound.
    /// </summary>
    private void DoDash()
	{
        m_subState = HeroSubState.HeroDash;

        m_elapsedDashTime = 0f;
		m_waitingToDash = true;
        m_dashStartPos = transform.position;

		// Look vector towards position
		if ( m_alignDashToDirection )
		{
            transform.LookAt( m_targetPos );
		}
		
		float directInMotion = Vector3.Dot( m_vecDirection, transform.right );
		m_animHero.SetFloat( animId_Direction, directInMotion );
		m_animHero.SetTrigger( animId_BeginDash );

        // Determine whther character should use Dash or Jet dash, depending on whether they have equipped jetboots
		m_animHero.SetBool(animId_UseJetDash, m_canUseJetBoots);
		if( m_canUseJetBoots )
		{
			// Activate and launch jetboot effect...
	        if (m_thrusterEffects != null)
	        {
	            foreach (HeroFootThruster thruster in m_thrusterEffects)
	            {
					// Thrusters run without trails for the jet dash and are switched off when the
					// dash ends.
					thruster.ActivateThruster( false );
	                thruster.DoDashThrust();
	            }
	        }
			
			Singleton<SoundEffectManager>.Instance.PlayRandomClip(m_jetDashSounds, 1f, false, transform, true);
		}
		else
		{
			Singleton<SoundEffectManager>.Instance.PlayRandomClip(m_dashSounds, 1f, false, transform, true);
		}
	}

    /// <summary>
    /// Keeps the hero upright and, once the animation event has arrived, moves it from m_startPos
    /// to m_targetPos over the dash duration.
    /// </summary>
    private void Hero_DashFixedUpdate()
	{
		Vector3 euler = transform.eulerAngles;
        euler.z = 0f;
        euler.x = 0f;
		transform.eulerAngles = euler;
        
        if (m_waitingToDash == false)
		{
			m_elapsedDashTime += Time.deltaTime;
			// Fraction of the dash done; with a 0.5 second duration and 0.2 seconds elapsed, the
			// hero is 40 percent of the way. A zero duration finishes the dash at once.
			float interp = m_elapsedDashTime / m_dashDuration;
			if (interp >= 1.0f)
			{
				// Completion snaps to the target, returns to HeroNormal, stops the move, restores
				// cover if needed, switches off jet thrusters and updates projectile combat
				// navigation.
				interp = 1.0f;
				transform.position = m_targetPos;
				m_subState = HeroSubState.HeroNormal;
				m_elapsedDashTime = 0f;
                StopMovingToPosition();
				Vector3 distance = m_targetPos - transform.position;
				float d = distance.magnitude;
                if (d > m_moveTargetTolerance)
                {
                    MoveToPosition(m_targetPos);
                }
                else if (m_inCover)
                {
                    // If in cover: After a dash you still need to trigger the begin cover state.
                    // Need to determine whether to face the left or right cover animation again
                    // ResetTrigger in OnAnimationEvent "Hero_State_CoverIdle" will have reset, any prior value!!                    	
                    m_animHero.ResetTrigger( animId_EndCover );
					
                    // As long as we moved somehow, make sure to face the right way for the cover state thing
					if (d > 0.0001f)
					{
						float direction = Vector3.Dot(transform.position - m_dashStartPos, transform.right);
                        m_coverDirectionFaceRight = direction < 0.0f ? true : false;
                        m_animHero.SetBool(animId_CoverRight, m_coverDirectionFaceRight);
					}
					
					m_animHero.SetTrigger( animId_BeginCover );
				}
				
				if (m_canUseJetBoots)
				{
					// Switch off the jetboot effect...
			        if (m_thrusterEffects != null)
			        {
			            foreach (HeroFootThruster thruster in m_thrusterEffects)
			            {
			                thruster.DeactivateThruster();
			            }
			        }
				}
                
                // Update projectile combat navigation...
                GetHeroProjectileCombatController().UpdateNavigation();
            }
            else
            {
                transform.position = Vector3.Lerp(m_startPos, m_targetPos, interp);
            }
        }
    }

    /// <summary>
    /// Called from the dash animation; takes the clip length of the state being entered, or the
    /// current one if no transition is under way, as the dash duration and starts the
    /// interpolation.
    /// </summary>
    public void HeroDashAnimationEvent(string ev)
    {
        AnimatorStateInfo state = m_animHero.GetNextAnimatorStateInfo(0);
        // A zero name hash means there is no next state, so the current state's length is used
        // instead.
        if (state.nameHash == 0)
        {
            state = m_animHero.GetCurrentAnimatorStateInfo(0);
        }
        m_dashDuration = state.length;
        m_elapsedDashTime = 0f;
		m_waitingToDash = false;
        float directInMotion = Vector3.Dot( m_vecDirection, transform.right );
        m_animHero.SetFloat(animId_Direction, directInMotion);
    }

    #endregion
    
    #region Hero Jump
	
	public bool allowJump
	{
		get { return m_allowJump; }
		set { m_allowJump = value; }
	}
	
	public float minJumpDistance
	{
		get { return m_minJumpDistance; }
		set { m_minJumpDistance = value; }
	}
	
	public float maxJumpDistance
	{
		get { return m_maxJumpDistance; }
		set { m_maxJumpDistance = value; }
	}
	
	/// <summary>
	/// Starts a jump the same way as a dash; HeroJumpAnimationEvent supplies the duration and
	/// releases the interpolation.
	/// </summary>
	private void DoJump()
	{
        m_subState = HeroSubState.HeroJump;

        m_elapsedJumpTime = 0f;
        m_waitingToJump = true;
        m_jumpStartPos = transform.position;

        // For rail sections, the player should preferably stay facing down the general direction of the rail (camera facing)
        // And occurs in combination with "rollIntoCover". Whereas in arena, the jump should face the required direction
        // But not occur when rolling into cover - because then the item needs to get picked up, or the player needs to move
        // in combat mode and directly fire (as if thay had rolled into cover for this fire operation too)

		// Look vector towards position
		if( m_alignJumpToDirection )
		{
			transform.LookAt( m_targetPos );
		}
		
		float directInMotion = Vector3.Dot( m_vecDirection, transform.right );
		m_animHero.SetFloat( animId_Direction, directInMotion );
		m_animHero.SetTrigger( animId_BeginJump );

        Singleton<SoundEffectManager>.Instance.PlayRandomClip(m_dashSounds, 1f, false, transform, true);
	}

    /// <summary>
    /// Keeps the hero upright or on the camera spline's heading, and once released moves it from
    /// m_startPos to m_targetPos over the jump duration, ending like a dash.
    /// </summary>
    private void Hero_JumpFixedUpdate()
	{
        // Eliminate up position if not jumping
        Spline spline = null;
        if (Singleton<CameraManager>.Instance.GetCurrentCamera() != null)
        {
            spline = Singleton<CameraManager>.Instance.GetCurrentCamera().GetSpline();
        }
        if (spline != null && !m_alignJumpToDirection)
        {
            OrientateToSpline(spline);
        }
        else
        {
            Vector3 euler = transform.eulerAngles;
            euler.z = 0;
            euler.x = 0;
            transform.eulerAngles = euler;
        }

		if ( m_waitingToJump == false )
		{
			m_elapsedJumpTime += Time.deltaTime;
			float interp = m_elapsedJumpTime / m_jumpDuration;
			if ( interp >= 1.0f )
			{
				interp = 1.0f;
				transform.position = m_targetPos;
				
				m_subState = HeroSubState.HeroNormal;
				
				m_elapsedJumpTime = 0f;
                
                StopMovingToPosition();
				Vector3 distance = m_targetPos - transform.position;
				float d = distance.magnitude;
				if ( d > m_moveTargetTolerance )
				{
					MoveToPosition(m_targetPos);
				}
				else if (m_inCover)
				{
                    // If in cover: After a jump you still need to trigger the begin cover state.
                    // Need to determine whether to face the left or right cover animation again
                    // ResetTrigger in OnAnimationEvent "Hero_State_CoverIdle" will have reset, any prior value!!

					m_animHero.ResetTrigger( animId_EndCover );                 
				    if (d > 0.0001f)
				    {
				        float direction = Vector3.Dot(transform.position - m_jumpStartPos, transform.right);
                        m_coverDirectionFaceRight = direction < 0.0f ? true : false;
                        m_animHero.SetBool(animId_CoverRight, m_coverDirectionFaceRight);
				    }
					
					m_animHero.SetTrigger( animId_BeginCover );
                }
            }
            else
            {
                transform.position = Vector3.Lerp(m_startPos, m_targetPos, interp);
            }
        }
    }

    /// <summary>
    /// Called from the jump animation; works like HeroDashAnimationEvent but fills the jump timing.
    /// </summary>
    public void HeroJumpAnimationEvent(string ev)
    {
        AnimatorStateInfo state = m_animHero.GetNextAnimatorStateInfo(0);
        if (state.nameHash == 0)
        {
            state = m_animHero.GetCurrentAnimatorStateInfo(0);
        }
        m_jumpDuration = state.length;
        m_elapsedJumpTime = 0f;
        m_waitingToJump = false;
        float directInMotion = Vector3.Dot( m_vecDirection, transform.right );
        m_animHero.SetFloat(animId_Direction, directInMotion);
    }
    
    #endregion
    
    /// <summary>
    /// Reacts to main-layer animation changes: starts the spline follower when take-off turns into
    /// flight, and aborts a jump or dash whose animation was left before its timing event arrived.
    /// </summary>
    public void HandleAnimStateChange(object sender, AnimState.StateChangedEventArgs args)
    {
        if (m_subState == HeroSubState.HeroFlying)
        {
            if (GetState() == HeroState.HeroTrackSplineFollower)
            {
                if (args.m_layer == AnimState.Layer.Main &&
                    args.m_newState == AnimState.State.Flying &&
                    args.m_lastState == AnimState.State.FlyingTakeoff)
                {
                    m_splineFollower.Initialise();
                    m_splineFollower.StartFollowing();
                }
            }
        }
        else if (m_subState == HeroSubState.HeroJump)
        {
            // For an aborted jump the hero stops and walks the remaining distance; with 5 units
            // left and jumping allowed from 3, MoveToPosition starts a new jump.
            if (IsMovingToPosition() && m_waitingToJump)
            {
                if (args.m_layer == AnimState.Layer.Main && args.m_newState != AnimState.State.Jumping)
                {
                    m_subState = HeroSubState.HeroNormal;
                    m_elapsedJumpTime = 0f;
                    StopMovingToPosition();
                    Vector3 distance = m_targetPos - transform.position;
                    float d = distance.magnitude;
                    if (d > m_moveTargetTolerance)
                    {
                        MoveToPosition(m_targetPos);
                    }
                    else if (m_inCover)
                    {
                        m_animHero.ResetTrigger(animId_EndCover);
                        m_animHero.SetTrigger(animId_BeginCover);
                    }
                }
            }
        }
        else if (m_subState == HeroSubState.HeroDash)
        {            
            if (IsMovingToPosition())
            {
                if (m_waitingToDash)
                {
                    if (args.m_layer == AnimState.Layer.Main && args.m_newState != AnimState.State.Dashing)
                    {
                        m_subState = HeroSubState.HeroNormal;
                        m_elapsedDashTime = 0f;
                        StopMovingToPosition();
                        Vector3 distance = m_targetPos - transform.position;
                        float d = distance.magnitude;
                        if (d > m_moveTargetTolerance)
                        {
                            MoveToPosition(m_targetPos);
                        }
                        else if (m_inCover)
                        {
                            // If in cover: After a dash you still need to trigger the begin cover state.
                            m_animHero.ResetTrigger( animId_EndCover );
                            m_animHero.SetTrigger( animId_BeginCover );
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Enters follow-spline from the closest point on the spline; if that is already at parameter
    /// 0.999 or later, only the end flag is set.
    /// </summary>
    public void BeginFollowSpline(Spline spline, float velocity, bool orientateToSpline)
	{
        if (SetState(HeroState.HeroFollowSpline))
        {
            if (m_shadowsRoot != null)
            {
                m_shadowsRoot.SetActive(true);
            }

            // Default to the closest position on the spline
            m_splinePosition = spline.GetClosestPointParam(transform.position, 5, 0f, 1f, 0.01f, 0.01f);
            if (m_splinePosition < 0.999f)
            {
                // A negative closest-point parameter is clamped to 0.
                m_splinePosition = m_splinePosition < 0f ? 0f : m_splinePosition;
                m_maximumVelocity = velocity;
                m_targetSpline = spline;
                m_alignRunToDirection = orientateToSpline;
                m_reachedEndOfSpline = false;
            }
            else
            {
                m_reachedEndOfSpline = true;
            }
        }
	}

    protected void HeroFollowSpline_Update()
	{
		if ( firing )
		{
            fireTime += Time.deltaTime;
			if ( fireTime >= fireStepDownTime )
			{
				firing = false;
			}
		}
		
		HeroFollowSpline_MovePlayer();
		GetCurrentCamera().SetTarget( transform );
	}

    /// <summary>
    /// Keeps the hero on the spline's heading and the run animation at m_maximumVelocity until the
    /// closest point reaches 0.999, then stops and drops to the inactive state.
    /// </summary>
    private void HeroFollowSpline_MovePlayer()
	{
		float directionInMotion = 0f;
		Spline spline = Singleton<CameraManager>.Instance.GetCurrentCamera().GetSpline();
        m_alignRunToDirection = Singleton<CameraManager>.Instance.GetCurrentCamera().AlignPlayerToMovementDirection();
        if (OrientateToSpline(m_targetSpline) < 0.999f)
		{
			m_animHero.SetFloat( animId_Speed, m_maximumVelocity );
			m_animHero.SetFloat( animId_Direction, directionInMotion );
		}
		else
		{
            m_animState.SetAnimSpeed(1f);
			m_animHero.SetFloat( animId_Speed, 0f );
			SetState( HeroState.HeroInactive );
            m_reachedEndOfSpline = true;
		}
	}

    /// <summary>
    /// While tracking a follower, predicts the position timeOffset seconds ahead at the follower's
    /// current speed and returns true; otherwise returns the current position and false.
    /// </summary>
    public bool PredictFuturePosition(float timeOffset, out Vector3 futurePos)
    {
        if (GetState() == HeroState.HeroTrackSplineFollower)
        {
            // For example, a speed of 10 and an offset of 0.5 seconds give a point 5 units further
            // along, wrapped by the follower's wrap mode.
            float distanceOffset = (timeOffset * m_splineFollower.currentSpeed);
            float param = m_splineFollower.m_spline.ConvertDistanceToNormalizedParameter(m_splineFollower.GetCurrentDistance() + distanceOffset);
            param = SplineHelpers.WrapValue(param, 0.0f, 1.0f, m_splineFollower.m_wrapMode);
            futurePos = m_splineFollower.m_spline.GetPositionOnSpline(param);
            return true;
        }
        else
        {
            futurePos = transform.position;
            return false;
        }
    }
    
    public void SetEnvmapSplineFollower(SplineFollower follower)
    {
        EnvMapHandler envhandler = Hero.GetComponent<EnvMapHandler>();
        if (envhandler)
        {
            envhandler.SetSplineFollower(follower);
        }
    }
    
    /// <summary>
    /// The follower, facing target and hover flag are stored before the state change, since
    /// HeroTrackSplineFollower_EnterState reads them; the hover flag is set directly, bypassing the
    /// property's audio and thruster changes.
    /// </summary>
    public void BeginTrackingSplineFollower(SplineFollower follower, GameObject preferedFacingTarget = null, bool startInHoverPosition = true)
    {
        m_splineFollower = follower;
        m_preferedFacingTarget = preferedFacingTarget;
        m_hoverWhenFlying = startInHoverPosition;
        SetState(HeroState.HeroTrackSplineFollower);

        SetEnvmapSplineFollower(follower);
    }
    
    protected void HeroTrackSplineFollower_EnterState()
    {
        HeroTrackSplineFollower_StartFlying();
    }

    protected void HeroTrackSplineFollower_ExitState()
    {
        HeroTrackSplineFollower_StopFlying();
    }

    /// <summary>
    /// While another state is pushed on top, flight effects stop; on return, take-off is forced and
    /// the follower stopped, and HandleAnimStateChange restarts the follower once flight resumes.
    /// </summary>
    protected void HeroTrackSplineFollower_StateToBackground()
    {
        // Simple effect - fixes bug 51: Hero isn't playing anything
        HeroTrackSplineFollower_StopFlying();
    }

    protected void HeroTrackSplineFollower_StateToForeground()
    {
        // Simple effect - fixes bug 51: Hero isn't playing anything
        Singleton<TheGame>.Instance.hero.m_animHero.SetBool("DoFlightTakeOff", true);
        m_animState.ForceLayerState(AnimState.Layer.Main, AnimState.State.FlyingTakeoff);
        m_splineFollower.StopFollowing();

        HeroTrackSplineFollower_StartFlying();
    }

    /// <summary>
    /// Puts the hero into flight: animator flags, no gravity, smoothing seeded from the follower,
    /// whooshes on, shadows off, thrusters and audio started, right-arm weapon active.
    /// </summary>
    private void HeroTrackSplineFollower_StartFlying()
    {
        m_subState = HeroSubState.HeroFlying;
        m_animHero.SetBool(animId_Flying, true);
        m_animHero.SetTrigger(animId_BeginFlight);
        m_animHero.SetBool(animId_HoverWhenFlying, m_hoverWhenFlying);
        m_physics.DisableSimplePhysicsGravity();
        // Seeding from the follower's target keeps the first smoothed frames from lerping in from
        // the hero's old position.
        m_splineFollowerSmoothedRotation = m_splineFollower.m_targetTransform.rotation;
        m_splineFollowerSmoothedPosition = m_splineFollower.m_targetTransform.position;

        m_splineFollowerSmoothedRollAmount = 0.0f;
        m_splineFollowerSmoothedYawAmount = 0.0f;

        if (m_preferedFacingTarget != null)
        {
            m_lastPreferedFacingTargetPos = m_preferedFacingTarget.transform.position;
        }

        if (m_flightWhooshes != null)
        {
            m_flightWhooshes.enabled = true;
        }

        m_smoothedHoverAnimVel = Vector3.zero;

        if (m_shadowsRoot != null)
        {
            m_shadowsRoot.SetActive(false);
        }
        
        EnableFlightThrusters(true, !m_hoverWhenFlying);
        if (m_thrusterAudio != null)
        {
            if (m_hoverWhenFlying)
                m_thrusterAudio.StartHovering();
            else
                m_thrusterAudio.StartFlying(0.8f);
        }

        ActivateAutoTargetingWeapon(HeroAutoTargeting.WeaponSide.Right);
    }
    
    /// <summary>
    /// Undoes StartFlying: ground substate, gravity back, auto-targeting ended, environment map
    /// follower cleared, shadows on, thrusters and audio stopped.
    /// </summary>
    private void HeroTrackSplineFollower_StopFlying()
    {
        m_subState = HeroSubState.HeroNormal;
        if (m_flightWhooshes != null)
        {
            m_flightWhooshes.enabled = false;
        }
        m_animHero.SetBool(animId_Flying, false);
        m_animHero.SetTrigger(animId_EndFlight);
        m_physics.EnableSimplePhysicsGravity();

        if (m_activeAutoTargetingWeapon != null)
        {
            m_activeAutoTargetingWeapon.EndAutoTargeting();
        }

        SetEnvmapSplineFollower(null);

        if (m_shadowsRoot != null)
        {
            m_shadowsRoot.SetActive(true);
        }

        EnableFlightThrusters(false, true);
        if (m_thrusterAudio != null)
        {
            m_thrusterAudio.Stop();
        }
    }

    /// <summary>
    /// While tracking, a single tap on a pickable object starts auto-targeting it, and a swipe
    /// starts an evade along the swipe direction.
    /// </summary>
    protected void HeroTrackSplineFollower_HandleGesture(Gesture gesture)
    {
        if (gesture is TapGesture)
        {
            TapGesture tapGesture = gesture as TapGesture;
            TapRecognizer tapRecognizer = tapGesture.Recognizer as TapRecognizer;

            if (tapRecognizer.RequiredTaps == 1)
            {
                PickableObject po = Singleton<ObjectPicker>.Instance.PickObject(gesture.Position);
                if (po != null)
                {
                    m_activeAutoTargetingWeapon.BeginAutoTargeting(po.gameObject);
                }
            }
        }
        else if (gesture is SwipeGesture)
        {
            AnimState.State curState = m_animState.GetLayerState(AnimState.Layer.Main);

            // An evade needs evading enabled, owned evade settings, the minimum interval since the
            // last one, and the hero not already in the evade animation.
            if (m_evadeEnabled && m_activeEvadeSettings != null
                && m_timeSinceLastEvade > m_activeEvadeSettings.m_evadeMinInterval
                && curState != AnimState.State.FlyingEvading)
            {
                SwipeGesture swipeGesture = gesture as SwipeGesture;
                m_timeSinceLastEvade = 0.0f;
                m_evading = true;
                m_evadeCamActive = true;
                m_evadeDirection = swipeGesture.Move.normalized;
                m_animHero.SetFloat(animId_EvadeDirX, m_evadeDirection.x);
                m_animHero.SetFloat(animId_EvadeDirY, m_evadeDirection.y);
                // Relies on the declaration order of AnimState.State, with the flying states lying
                // between Flying and FlyingEvading. Outside that range the offset and camera roll
                // still play, but no evade animation does.
                if (curState >= AnimState.State.Flying &&
                    curState <= AnimState.State.FlyingEvading)
                {
                    m_animHero.SetTrigger(animId_DoEvade);
                }

                Singleton<SoundEffectManager>.Instance.PlayRandomClip(m_evadeSounds, 1f, false, transform, true);
            }
        }
    }
    
    private Vector3 m_evadeOffset = Vector3.zero;
    /// <summary>
    /// Each frame: moves with the smoothed follower position plus any evade offset, then faces and
    /// animates for hovering or banked flight, and runs the alternative flight idles.
    /// </summary>
    protected void HeroTrackSplineFollower_Update()
    {
        AnimState.State animState = m_animState.GetLayerState(AnimState.Layer.Main);
        // No movement is applied while taking off or landing.
        if (animState == AnimState.State.FlyingTakeoff)
        {
            // Fix bug 71: hovering has to run through over a few frames
            return;
        }
        if (animState == AnimState.State.FlyingLanding)
        {
            // Fix bug 81: Must not make any movement when landing animation is playing
            return;
        }

        // Finish doing the evading...
        m_timeSinceLastEvade += TimingManager.gameDeltaTime;
        if (m_evading)
        {
            float duration = m_activeEvadeSettings.evadeDistanceCurveDuration;
            
            if (!m_evadeEnabled)
            {
                m_evadeOffset = Vector3.Lerp(m_evadeOffset, Vector3.zero, 0.1f);
            }
            else
            {
                // The offset is the curve value along the camera's right and up axes, scaled by
                // the swipe. With the default curve, 0.2 seconds in gives a 5 unit sideways shift
                // for a horizontal swipe, falling back to 0 at 1 second.
                float distanceScale = m_activeEvadeSettings.m_evadeDistanceCurve.Evaluate(m_timeSinceLastEvade);
                Quaternion cameraRot = Singleton<CameraManager>.Instance.GetCurrentCamera().GetCameraRotation();
                m_evadeOffset = cameraRot * Vector3.right * m_evadeDirection.x * distanceScale;
                m_evadeOffset += cameraRot * Vector3.up * m_evadeDirection.y * distanceScale;
            }
            
            if (m_timeSinceLastEvade >= duration)
            {
                m_evading = false;
                m_evadeOffset = Vector3.zero;
            }
        }
        else
        {
            m_evadeOffset = Vector3.zero;
        }
        if (m_evadeCamActive)
        {
            float duration = m_activeEvadeSettings.evadeCameraBlendCurveDuration;
            
            if (!m_evadeEnabled)
            {
                m_evadeCamBlend = Mathf.Lerp(m_evadeCamBlend, 0.0f, 0.1f);
            }
            else
            {
                float roll = m_activeEvadeSettings.m_evadeCameraBlendCurve.Evaluate(m_timeSinceLastEvade);
                // The camera blend is the curve value clamped to 0 to 1, so the default curve,
                // which peaks at 5, saturates early.
                m_evadeCamBlend = Mathf.Clamp01(roll);
            }
                        
            if (m_timeSinceLastEvade >= duration)
            {
                m_evadeCamActive = false;
                m_evadeCamBlend = 0.0f;
            }
            
            // This write follows the end check, so the reset blend of 0 reaches the rail camera in
            // the same frame.
            RailCam railCam = RailCam.GetActiveInstance();
            if (railCam)
            {
                railCam.m_evadeBlend = m_evadeCamBlend;
                railCam.m_evadeDirection = m_evadeDirection;
            }
        }
        
        Vector3 forward_current = m_splineFollower.m_targetTransform.forward;
        Vector3 forward_future = m_splineFollower.m_lookaheadTransform.forward;
        Vector3 pos_current = m_splineFollower.m_targetTransform.position;

        // With 0.75 smoothing the new position is 25 percent follower and 75 percent last frame; a
        // jump from 0 to 4 first moves the hero to 1.
        m_splineFollowerSmoothedPosition = Vector3.Lerp(pos_current, m_splineFollowerSmoothedPosition, m_splineFollowerPositionSmoothing);
        // The evade offset is added after smoothing, so the dodge itself is not damped.
        transform.position = m_splineFollowerSmoothedPosition + m_evadeOffset;

        m_animHero.SetBool(animId_HoverWhenFlying, m_hoverWhenFlying);
        if (m_hoverWhenFlying)
        {
            m_activeAutoTargetingWeapon.m_doPhysicalAimingLimits = true;
            m_activeAutoTargetingWeapon.m_weaponAnimLayerOverrideEnabled = true;
            
            // Hover facing: toward the last aim while aiming, else toward the facing target, else
            // along the follower's heading with pitch and roll removed.
            Quaternion target_rot;
            if (m_activeAutoTargetingWeapon.isAiming)
            {
                Vector3 vec = m_activeAutoTargetingWeapon.lastAimVector;
                // Scaling y by 0.2 flattens pitch; an aim of (0, 1, 1) becomes (0, 0.2, 1) before
                // normalising.
                vec.y *= 0.2f;
                target_rot = Quaternion.LookRotation(vec.normalized);
            }
            else if (m_preferedFacingTarget)
            {
                Vector3 vec = m_preferedFacingTarget.transform.position - transform.position;
                vec = vec.normalized;
                vec.y *= 0.2f;
                target_rot = Quaternion.LookRotation(vec.normalized);
            }
            else
            {
                target_rot = m_splineFollower.m_targetTransform.rotation;
                Vector3 euler = target_rot.eulerAngles;
                euler.x = 0;
                euler.z = 0;
                target_rot = Quaternion.Euler(euler);
            }
            m_splineFollowerSmoothedRotation = Quaternion.Slerp(target_rot, m_splineFollowerSmoothedRotation, m_splineFollowerRotationSmoothing);
            transform.rotation = m_splineFollowerSmoothedRotation;

            if (m_preferedFacingTarget != null)
            {
                Vector3 prefTargPos = m_preferedFacingTarget.transform.position;
                Vector3 playerVelocityWorldSpace = velocity;
                Vector3 targMovement = prefTargPos - m_lastPreferedFacingTargetPos;
                // The facing target's displacement since last frame is taken from the tracked
                // velocity before the hover animation is set.
                Vector3 usedVelocityWorldSpace = (playerVelocityWorldSpace - targMovement) / TimingManager.gameDeltaTime;
                UpdateHoverAnimationFromVelocity(usedVelocityWorldSpace);
                m_lastPreferedFacingTargetPos = prefTargPos;
            }
            else
            {
                UpdateHoverAnimationFromVelocity(velocity);
            }
        }
        else
        {
            m_activeAutoTargetingWeapon.m_doPhysicalAimingLimits = false;
            m_activeAutoTargetingWeapon.m_weaponAnimLayerOverrideEnabled = false;
            
            // Roll and yaw from last frame's smoothed amounts are applied this frame; the new
            // amounts worked out below take effect next frame.
            Quaternion rollBank = Quaternion.AngleAxis(m_splineFollowerSmoothedRollAmount, Vector3.forward);
            Quaternion yawBank = Quaternion.AngleAxis(m_splineFollowerSmoothedYawAmount, Vector3.up);
            Vector3 up = m_splineFollower.m_targetTransform.up;

            // Yaw is cleared here, so the non-aiming Lerp below yields target × (1 − bank
            // smoothing); with 0.75, a 20 degree target gives 5 degrees.
            m_splineFollowerSmoothedYawAmount = 0.0f;
            
            // The heading is updated only above a speed of about 0.32, the square root of 0.1,
            // which avoids facing along a near-zero velocity.
            if (velocity.sqrMagnitude > 0.1f)
            {
                Quaternion target_rot = Quaternion.LookRotation(velocity.normalized, up) * rollBank * yawBank;
                m_splineFollowerSmoothedRotation = Quaternion.Slerp(target_rot, m_splineFollowerSmoothedRotation, m_splineFollowerRotationSmoothing);
            }

            if (m_activeAutoTargetingWeapon.isAiming)
            {
                Vector3 localToAimDir = Quaternion.Inverse(m_splineFollowerSmoothedRotation) * m_activeAutoTargetingWeapon.lastAimVector;
                localToAimDir.Normalize();

                float dp = Vector3.Dot(transform.forward, localToAimDir);

                float targetBank = 0.0f;
                // Banking toward the aim applies only when the aim points well to the side, with
                // the dot product between −0.85 and 0.85; the angle from the hero's down vector
                // over 45 degrees is reduced by 15 and signed by the aim's side, so 90 degrees
                // becomes ±75.
                if (dp < 0.85f && dp > -0.85f)
                {
                    localToAimDir.z = 0f;
                    localToAimDir.Normalize();
                    targetBank = Vector3.Angle(-transform.up, localToAimDir);
                    if (targetBank > 45f)
                    {
                        targetBank -= 15f;
                        if (localToAimDir.x < 0.0f)
                        {
                            targetBank = -targetBank;
                        }
                    }
                    else
                    {
                        targetBank = 0.0f;
                    }
                }

                m_splineFollowerSmoothedYawAmount = Mathf.Lerp(m_splineFollowerSmoothedYawAmount, 0.0f, 0.1f);
                m_splineFollowerSmoothedRollAmount = Mathf.Lerp(m_splineFollowerSmoothedRollAmount, targetBank, 0.1f);

            }
            else
            {
                // The angle between the current heading and the lookahead's right axis is 90
                // degrees on a straight spline. At 85 degrees, the roll target is 5 × 8 = 40 and
                // the yaw target 5 × 3, negated, is −15, before scaling and clamping to ±75 and
                // ±45.
                float angle_acute = Mathf.Acos(Vector3.Dot(forward_current, m_splineFollower.m_lookaheadTransform.right)) * Mathf.Rad2Deg;

                float target_rollAmount = -(angle_acute - 90) * m_splineFollowerRollScale * 8;
                target_rollAmount = Mathf.Clamp(target_rollAmount, -75f, 75f);
                m_splineFollowerSmoothedRollAmount = Mathf.Lerp(target_rollAmount, m_splineFollowerSmoothedRollAmount, m_splineFollowerBankSmoothing);

                float target_yawAmount = (angle_acute - 90) * m_splineFollowerYawScale * 3;
                target_yawAmount = Mathf.Clamp(target_yawAmount, -45f, 45f);
                m_splineFollowerSmoothedYawAmount = Mathf.Lerp(target_yawAmount, m_splineFollowerSmoothedYawAmount, m_splineFollowerBankSmoothing);
            }
            
            transform.rotation = m_splineFollowerSmoothedRotation;
        }

        // Hacks to play regular idle animations 
        if (m_enableAlternativeFlightAnims && GetAnimState().GetLayerState(AnimState.Layer.Main) == AnimState.State.Flying)
        {
            m_idleTimer += TimingManager.gameDeltaTime;
            if (m_idleTimer > m_timeToNextAltIdle)
            {
                m_timeToNextAltIdle = Random.Range(10f, 20f);
                m_idleTimer = 0f;
                animator.SetInteger("AltFlyIndex", 0);
                animator.SetTrigger("DoAltFly");
            }
        }
    }
    
    /// <summary>
    /// Turns a world velocity into the hover blend parameters: it scales by 0.2, caps the length at
    /// 1, converts to hero space and smooths by 10 percent per call. For example, (10, 0, 0)
    /// becomes (2, 0, 0) and then (1, 0, 0).
    /// </summary>
    void UpdateHoverAnimationFromVelocity(Vector3 vel)
    {
        vel *= 0.2f;
        if (vel.sqrMagnitude > 1.0f)
        {
            vel.Normalize();
        }
        vel = transform.InverseTransformDirection(vel);
        
        m_smoothedHoverAnimVel = Vector3.Lerp(m_smoothedHoverAnimVel, vel, 0.1f);

        m_animHero.SetFloat(animId_NormHoverSpeedLR, m_smoothedHoverAnimVel.x);
        m_animHero.SetFloat(animId_NormHoverSpeedFB, m_smoothedHoverAnimVel.z);
    }
    
    /// <summary>
    /// Enters fly-along-spline from the closest point; velocity / 100 becomes the spline parameter
    /// added each Update, so progress depends on frame rate and 0.5 gives 0.005 per frame.
    /// </summary>
    public void BeginFlyAlongSpline(Spline spline, float velocity)
    {
        if (SetState(HeroState.HeroFlyAlongSpline))
        {
            if (m_shadowsRoot != null)
            {
                m_shadowsRoot.SetActive(false);
            }

            // Default to the closest position on the spline
            m_splinePosition = spline.GetClosestPointParam(transform.position, 5, 0f, 1f, 0.01f, 0.01f);
            if (m_splinePosition < 0.999f)
            {
                m_splinePosition = m_splinePosition < 0f ? 0f : m_splinePosition;
                m_maximumVelocity = velocity / 100f;
                m_targetSpline = spline;
                m_alignRunToDirection = true;
                m_animHero.SetBool( animId_Flying, true );
                m_animHero.SetTrigger( animId_BeginFlight );
                m_reachedEndOfSpline = false;           // start again...
            }
            else
            {
                m_reachedEndOfSpline = true;
            }
        }
    }

    protected void HeroFlyAlongSpline_Update()
	{
		HeroFlyAlongSpline_MovePlayer();
		GetCurrentCamera().SetTarget( transform );
	}

    /// <summary>
    /// Steps the parameter and places the hero on the spline until its closest point reaches 0.999,
    /// then clears flight, drops to the inactive state and sets the end flag.
    /// </summary>
    private void HeroFlyAlongSpline_MovePlayer()
	{
		if (OrientateToSpline(m_targetSpline) < 0.999f)
		{
			m_splinePosition = m_splinePosition + m_maximumVelocity;
			transform.position = m_targetSpline.GetPositionOnSpline( m_splinePosition );
		}
		else
		{
			m_animHero.SetBool( animId_Flying, false );
			SetState( HeroState.HeroInactive );

            if (m_shadowsRoot != null)
            {
                m_shadowsRoot.SetActive(false);
            }

            m_reachedEndOfSpline = true;
        }
	}

    public bool AtEndOfSpline()
    {
        return m_reachedEndOfSpline;
    }
    
    /// <summary>
    /// Melee is refused while the shield is active or the hero is in cover.
    /// </summary>
    public bool CanBeginMeleeCombat()
    {
        if (m_shield && m_shield.IsShieldActive())
            return false;
        
        return !m_inCover;      // Cannot fight when in cover
    }

    /// <summary>
    /// Starts a one-on-one melee fight only when the current section is a SectionArena; elsewhere
    /// the tap does nothing.
    /// </summary>
    private void EnterFightBox( BadGuyInterface badguy )
    {
        SectionArena asa = Singleton<TheGame>.Instance.level.currentSection as SectionArena;
        if (asa)
        {
            List<BadGuyInterface> arenaFoes = new List<BadGuyInterface>(1);
            arenaFoes.Add(badguy);
            Singleton<TheGame>.Instance.level.BeginMeleeCombat(arenaFoes);
        }
    }

    public MeleeCombat.HeroMeleeCombat GetHeroMeleeCombatController()
    {
        // Looked up afresh on every call.
        return GetComponent<MeleeCombat.HeroMeleeCombat>();
    }
    
    /// <summary>
    /// Call pushes the melee state so that EndMeleeCombat's Return restores the state that was
    /// active before.
    /// </summary>
    public void BeginMeleeCombat()
    {
        Call(HeroState.HeroInMeleeCombat);
    }

    public void EndMeleeCombat()
    {
        Return();
    }

    /// <summary>
    /// Root motion is off for the whole melee and turned back on by the exit handler.
    /// </summary>
    protected void HeroInMeleeCombat_EnterState()
    {
        // Do not move player during cinema sequences - all movement controlled explicitly by data
        if (m_animHero != null)
        {
            m_animHero.applyRootMotion = false;
        }
        
        GetHeroMeleeCombatController().BeginCombat();
    }

    protected void HeroInMeleeCombat_ExitState()
    {
        if (m_animHero != null)
        {
            m_animHero.applyRootMotion = true;
        }
        
        GetHeroMeleeCombatController().EndCombat();
    }

    protected void HeroInMeleeCombat_Update()
    {
    }
    
    #region Arena Combat

    /// <summary>
    /// Starts projectile combat against the section's bad guys only when the current section is a
    /// SectionArenaProjectileCombat.
    /// </summary>
    private void EnterProjectileCombat()
    {
        SectionArenaProjectileCombat apc = Singleton<TheGame>.Instance.level.currentSection as SectionArenaProjectileCombat;
        if (apc)
        {
            Singleton<TheGame>.Instance.level.BeginProjectileCombat(apc.badGuys);
        }
    }

    public ProjectileCombat.HeroProjectileCombat GetHeroProjectileCombatController()
    {
        return m_projectileCombat;
    }
    
    public void BeginProjectileCombat()
    {
        Call(HeroState.HeroInArenaCombat);
    }

    public void EndProjectileCombat()
    {
        Return();
    }

    /// <summary>
    /// Arena entry clears any jump, dash, walk, roll or cover, selects the left-arm weapon and
    /// starts projectile combat.
    /// </summary>
    protected void HeroInArenaCombat_EnterState()
    {
        if (m_animHero != null)
        {
            m_animHero.applyRootMotion = true;
        }

        m_subState = HeroSubState.HeroNormal;
        StopMovingToPosition();
        StopRolling();
        ExitCover();

        ActivateAutoTargetingWeapon(HeroAutoTargeting.WeaponSide.Left);
        GetHeroProjectileCombatController().BeginCombat();
    }

    /// <summary>
    /// Combat pauses while another state is pushed over arena combat, and resumes with the left
    /// weapon reselected when it returns.
    /// </summary>
    protected void HeroInArenaCombat_StateToBackground()
    {
        GetHeroProjectileCombatController().PauseCombat();
    }

    protected void HeroInArenaCombat_StateToForeground()
    {
        GetHeroProjectileCombatController().ResumeCombat();
        ActivateAutoTargetingWeapon(HeroAutoTargeting.WeaponSide.Left);
    }

    protected void HeroInArenaCombat_ExitState()
    {
        GetHeroProjectileCombatController().EndCombat();
    }

    protected void HeroInArenaCombat_Update()
    {
    }
    
    
    /// <summary>
    /// All arena movement runs after animation: keep upright, walk, hold cover, roll, then facing;
    /// a walk that reaches roll range starts the roll that UpdateRolling checks later in the same
    /// frame.
    /// </summary>
    protected void HeroInArenaCombat_LateUpdate()
    {
        // Eliminate up position if not jumping
        Vector3 euler = transform.eulerAngles;
        euler.z = 0.0f;
        euler.x = 0.0f;
        transform.eulerAngles = euler;
        
        UpdateMoveToPosition();
        UpdateCover();
        UpdateRolling();
        UpdateOnSpotRotation();
    }
    
    protected void HeroInArenaCombat_HandleGesture(Gesture gesture)
    {
        GetHeroProjectileCombatController().HandleGesture(gesture);
    }

    /// <summary>
    /// Missile taps go to projectile combat to be caught, when that controller exists.
    /// </summary>
    public void TappedMissileCallback(ProjectileBase projectile)
    {
        if (m_projectileCombat)
        {
            m_projectileCombat.CatchMissile(projectile);
        }
    }

    #endregion

    #region Accessors

    private CameraBase GetCurrentCamera()
    {
        return Singleton<CameraManager>.Instance.GetCurrentCamera();
    }

    // The hero's transform is that of the Hero game object
    public Transform transform
    {
        get { return Hero.transform; }
    }

    /// <summary>
    /// Copies position and rotation only; scale is left as it was.
    /// </summary>
    public void SetTransform(Transform newTrans)
    {
        Hero.transform.position = newTrans.position;
        Hero.transform.rotation = newTrans.rotation;
    }

    // This makes the transform look like it is travelling up , right or down along the spline
    private float OrientateToSpline(Spline spline)
    {
        // The closest point parameter is clamped to 0 to 1 and returned as the hero's progress;
        // callers treat 0.999 or more as the end.
        float position = SplineHelpers.WrapValue(spline.GetClosestPointParam(transform.position, 5, 0f, 1f, 0.01f, 0.01f), 0f, 1f, WrapMode.Clamp);

        Quaternion orientation = spline.GetOrientationOnSpline(position);

        // Keep Same Rail Direction
        Vector3 euler = orientation.eulerAngles;
        // Only the spline's yaw is kept, so the hero stays upright on sloped or banked splines.
        euler.z = 0;
        euler.x = 0;

        {
            if (direction)
                euler.y = euler.y + 180;
            transform.eulerAngles = euler;
        }

        return position;
    }
    #endregion
    
    #region HeroControlInterface impl
    
    /// <summary>
    /// Passes the gesture to SendStateMessage; the states with a gesture handler are touch
    /// navigation, spline-follower tracking and arena combat.
    /// </summary>
    public void HandleGesture(Gesture gesture)
    {
        SendStateMessage(gesture);
    }

    /// <summary>
    /// The interface entry point forwards to the public HandleGesture, so both entry points act the
    /// same way.
    /// </summary>
    void HeroControlInterface.HandleGesture(Gesture gesture)
    {
        HandleGesture(gesture);
    }
    #endregion
}
