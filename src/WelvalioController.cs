/*
 * Runs a multi-phase boss that rides a spline, exposes weak spots and fires timed rounds from
 * vents. Awake sets the damage level from completed upgrades and configures every weak spot across
 * all phases. Activate(phase) chooses that phase's data, enables only its weak spots, resets its
 * weapon timers and rebuilds vent effects. Update follows the spline target, totals remaining hits
 * and marks the phase complete once all its weak spots are destroyed. Until then it fires each
 * weapon whenever that weapon's timer runs out. LateUpdate aims the eye bone at the hero, and the
 * animation audio handler plays footsteps no more than once per 0.1 seconds for each foot.
 */
using UnityEngine;
using System.Collections.Generic;

public class WelvalioController : MonoBehaviour
{
    public enum Phase
    {
        Phase1,
        Phase2,
        Phase3
    }

    [System.Serializable]
    public class WeaponData
    {
        public GameObject m_launchVent;

        public bool m_useHeavyWeapon;
        [HideInInspector]
        public float m_timeUntilNextFire;
        public float m_delayBeforeFirstRound = 2.0f;
        /// <summary>
        /// Interval at the start of a phase, blended toward the final interval as the phase's weak
        /// spots lose hits.
        /// </summary>
        public float m_initialTimeBetweenRounds = 10.0f;
        public float m_finalTimeBetweenRounds = 7.0f;
    }

    [System.Serializable]
    public class WeakspotData
    {
        public float m_timeInactive;
        public float m_timeActiveUnhit;
        public float m_timeActiveHit;
        public int m_numHitsRequired;
        public int m_numGems;
        public WelvalioWeakspot m_weakSpot;
    }

    [System.Serializable]
    public class PhaseData
    {
        public Phase m_phase;
        public WeaponData[] m_weaponData;

        public WeakspotData[] m_weakSpotData;
    }

    [System.Serializable]
    public class DamageUpgrade
    {
        public int m_damageAmount;
        public string m_unlockItemName;
    }

    public DamageUpgrade[] m_damageUpgrades;

    public int m_defaultDamage = 1;
    /// <summary>
    /// Passed to every weak spot in Awake. It starts at m_defaultDamage and may be raised by
    /// completed upgrades.
    /// </summary>
    private int m_currentDamageLevel = 1;

    public PhaseData[] m_phaseData;

    public SplineFollower m_splineFollower;

    public Weapon m_lightProjectileWeapon;
    public Weapon m_heavyProjectileWeapon;

    Transform m_heroTargetTransform;

    Phase m_phase;
    PhaseData m_currentPhaseData;

    bool m_currentPhaseCompleted;

    WelvalioWeakspot[] m_allWeakspots;
    public CharacterHealth health { get { return m_health; } }
    /// <summary>
    /// Holds one vent effect per distinct launch vent in the active phase. The list is destroyed
    /// and rebuilt on each Activate.
    /// </summary>
    List<GameObject> m_weaponVentFX = new List<GameObject>( 4 );

    Animator m_animator;
    CharacterHealth m_health;
    Collider[] m_colliders;

    public GameObject m_weaponVentEffectsPrefab;
    public GameObject m_weaponFireEffectsPrefab;

    /// <summary>
    /// The remaining count is recalculated every frame in Update from each weak spot's own
    /// remaining hits.
    /// </summary>
    int m_totalWeakspotHitsRequired; // for all phases
    int m_numWeakspotHitsRemaining;
    int m_totalWeakspotHitsRequiredThisPhase;
    /// <summary>
    /// Counts only weak spots that are not yet destroyed. It drives the fire-rate progress in
    /// Update.
    /// </summary>
    int m_numWeakspotHitsRemainingThisPhase;

    public int totalHitsRequired { get { return m_totalWeakspotHitsRequired; } }
    public int numHitsRemaining { get { return m_numWeakspotHitsRemaining; } }
    public bool currentPhaseCompleted { get { return m_currentPhaseCompleted; } }

    public Transform m_eyeBoneTransform;
    public Transform m_eyeBoneReferenceTransform;

    #region FOOTSTEP_SOUNDS
    public string[] m_footstepSoundIds;
    /// <summary>
    /// Time of the last played footstep, with index 0 for the left foot and 1 for the right.
    /// </summary>
    float[] m_footStepTimes = new float[2];
    #endregion

    // Use this for initialization
    void Awake()
    {
        GameMetrics.LogStart("WelvalioController.Awake");
        m_currentDamageLevel = m_defaultDamage;

        GameData gameData = GameData.Get();

        foreach (DamageUpgrade upgrade in m_damageUpgrades)
        {
            ProgressItem damageUpgrade = gameData.GetProgressItem<ProgressItem>(upgrade.m_unlockItemName);

            Starship.Assert(damageUpgrade != null, "Can't find damage upgrade unlock item : " + upgrade.m_unlockItemName);

            // Upgrades are checked in array order, so the last completed upgrade in the list sets
            // the damage.
            if (damageUpgrade.progressState == ProgressItem.ProgressState.Completed)
            {
                m_currentDamageLevel = upgrade.m_damageAmount;
            }
        }

        m_animator = GetComponent<Animator>();
        m_health = GetComponent<CharacterHealth>();
        m_colliders = GetComponentsInChildren<Collider>( true );

        m_allWeakspots = GetComponentsInChildren<WelvalioWeakspot> ( true );
        m_totalWeakspotHitsRequired = 0;
        foreach ( PhaseData phaseData in m_phaseData )
        {
            foreach ( WeakspotData weaksData in phaseData.m_weakSpotData)
            {
                // Every weak spot in every phase gets its timings, hit count, gem count and damage
                // here, once. Activate later only switches them on or off.
                weaksData.m_weakSpot.Activate ( weaksData.m_timeInactive, weaksData.m_timeActiveUnhit, weaksData.m_timeActiveHit, weaksData.m_numHitsRequired, weaksData.m_numGems, m_currentDamageLevel );
                m_totalWeakspotHitsRequired += weaksData.m_numHitsRequired;
            }
        }

        m_numWeakspotHitsRemaining = m_totalWeakspotHitsRequired;
        GameMetrics.LogEnd("WelvalioController.Awake");
    }

    public void Activate(Phase phase, Transform heroTargetTransform)
    {
        m_phase = phase;
        m_currentPhaseCompleted = false;
        m_heroTargetTransform = heroTargetTransform;

        if ( m_splineFollower )
        {
            m_splineFollower.gameObject.SetActive(true);
            m_splineFollower.StartFollowing ();
            
            if(m_splineFollower && Singleton<TheGame>.Instance)
			{
				// Hands the spline follower to the hero, for use with the environment map.
				Singleton<TheGame>.Instance.hero.SetEnvmapSplineFollower(m_splineFollower);
			}
        }

        m_currentPhaseData = null;
        foreach (PhaseData pd in m_phaseData)
        {
            // The first PhaseData whose m_phase matches is used, and any later duplicates are
            // ignored.
            if (pd.m_phase == phase)
            {
                m_currentPhaseData = pd;
                break;
            }
        }

        foreach (WelvalioWeakspot allWeakspot in m_allWeakspots)
        {
            // Every weak spot is turned off first, so only the requested phase's weak spots end up
            // active.
            allWeakspot.Deactivate();
        }

        if (m_currentPhaseData == null)
        {
            Starship.LogError("Could not find Welvalio Boss PhaseData for phase " + phase);
        }
        else
        {
            m_totalWeakspotHitsRequiredThisPhase = 0;
            foreach ( WeakspotData weaksData in m_currentPhaseData.m_weakSpotData )
            {
                weaksData.m_weakSpot.Activate();
                m_totalWeakspotHitsRequiredThisPhase += weaksData.m_numHitsRequired;
            }
            m_numWeakspotHitsRemainingThisPhase = m_totalWeakspotHitsRequiredThisPhase;

            List<GameObject> linkedObjects = new List<GameObject>();
            foreach (WeaponData weaponData in m_currentPhaseData.m_weaponData)
            {
                // Each round of activation restarts the weapon timers at the first-round delay.
                weaponData.m_timeUntilNextFire = weaponData.m_delayBeforeFirstRound;

                // Vents shared by several weapons get only one effect instance.
                if (!linkedObjects.Contains(weaponData.m_launchVent))
                {
                    linkedObjects.Add(weaponData.m_launchVent);
                }
            }

            foreach (GameObject fx in m_weaponVentFX)
            {
                GameObject.Destroy(fx);
            }

            m_weaponVentFX.Clear();

            foreach (GameObject obj in linkedObjects)
            {
                GameObject fxInstance = Instantiate(m_weaponVentEffectsPrefab) as GameObject;
                fxInstance.name += "(event)";
                fxInstance.transform.parent = obj.transform;
                fxInstance.transform.localPosition = Vector3.zero;
                fxInstance.transform.localRotation = Quaternion.identity;
                fxInstance.SetActive(true);
                m_weaponVentFX.Add(fxInstance);
            }
        }
    }

    public bool IsDead()
    {
        if (m_health == null)
        {
            return false;
        }

        return m_health.isDead;
    }

    void Update()
    {
        // The boss's pose is copied each frame from the spline follower's target, which drives all
        // of its movement.
        transform.position = m_splineFollower.m_targetTransform.position;
        transform.rotation = m_splineFollower.m_targetTransform.rotation;

        // update states
        m_numWeakspotHitsRemaining = 0;
        foreach (PhaseData phaseData in m_phaseData)
        {
            foreach ( WeakspotData weaksData in phaseData.m_weakSpotData )
            {
                m_numWeakspotHitsRemaining += weaksData.m_weakSpot.numHitsRemaining;
            }
        }

        m_numWeakspotHitsRemainingThisPhase = 0;

        m_currentPhaseCompleted = true;
        foreach ( WeakspotData weaksData in m_currentPhaseData.m_weakSpotData )
        {
            // Destroyed weak spots add nothing, so the phase is complete only when all of them are
            // destroyed.
            if ( !weaksData.m_weakSpot.isDestroyed )
            {
                m_numWeakspotHitsRemainingThisPhase += weaksData.m_weakSpot.numHitsRemaining;
                m_currentPhaseCompleted = false;
            }
        }

        if (!m_currentPhaseCompleted)
        {
            foreach (WeaponData weaponData in m_currentPhaseData.m_weaponData)
            {
                weaponData.m_timeUntilNextFire -= TimingManager.gameDeltaTime;

                if (weaponData.m_timeUntilNextFire <= 0)
                {
                    // Progress runs from 0 to 1 as this phase's hits are used up. With 10 hits
                    // required and 4 left, progress is 0.6.
                    float prog = 1.0f - (float) m_numWeakspotHitsRemainingThisPhase / m_totalWeakspotHitsRequiredThisPhase;

                    // Adding to the timer keeps any overshoot from this frame. Lerp(10, 7, 0.6)
                    // gives the next round a gap of 8.2 seconds.
                    weaponData.m_timeUntilNextFire += Mathf.Lerp(weaponData.m_initialTimeBetweenRounds, weaponData.m_finalTimeBetweenRounds, prog);

                    Weapon weaponToUse = m_lightProjectileWeapon;
                    if (weaponData.m_useHeavyWeapon)
                    {
                        weaponToUse = m_heavyProjectileWeapon;
                    }

                    Transform centerOfMass = m_heroTargetTransform;
                    ProjectileTarget projTarget = null;
                    // Rounds aim at a ProjectileTarget under the hero target if there is one, and
                    // at the hero target itself otherwise.
                    projTarget = m_heroTargetTransform.gameObject.GetComponentInChildren<ProjectileTarget>();
                    if (projTarget != null)
                    {
                        centerOfMass = projTarget.transform;
                    }

                    weaponToUse.Fire(gameObject, weaponData.m_launchVent.transform, centerOfMass, false, m_colliders);

                    if (m_weaponFireEffectsPrefab)
                    {
                        GameObject fxInstance = Instantiate(m_weaponFireEffectsPrefab) as GameObject;
                        fxInstance.name += "(muzzle flash)";
                        fxInstance.transform.parent = weaponData.m_launchVent.transform;
                        fxInstance.transform.localPosition = Vector3.zero;
                        fxInstance.transform.localRotation = Quaternion.identity;
                        // The muzzle flash stays attached to the vent and is destroyed after five
                        // seconds.
                        Destroy(fxInstance, 5.0f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// This runs in LateUpdate so the eye rotation is applied on top of the pose the animation set
    /// this frame.
    /// </summary>
    void LateUpdate()
    {
        HeroControlScript hero = Singleton<TheGame>.Instance.hero;

        if ( m_eyeBoneTransform && m_eyeBoneReferenceTransform )
        {
            Vector3 heroDir = (hero.transform.position - m_eyeBoneReferenceTransform.position).normalized;
            // The eye only tracks while the hero is within about 78 degrees of the reference
            // bone's forward direction, which is where the dot product exceeds 0.2.
            if (Vector3.Dot(heroDir, m_eyeBoneReferenceTransform.forward) > 0.2f)
            {
                Quaternion desiredRotation = Quaternion.FromToRotation(m_eyeBoneReferenceTransform.forward, heroDir);
                // The rotation that turns the reference forward toward the hero is applied on top
                // of the eye's current rotation.
                m_eyeBoneTransform.rotation = desiredRotation * m_eyeBoneTransform.rotation;
            }
        }
    }

    #region AUDIO
    public void OnAnimationAudioEvent(string ev)
    {
        if (ev.Contains("footstep="))
        {
            char[] separator = { '=' };
            string[] split = ev.Split(separator);
            if (split.Length == 2)
            {
                float now = Time.realtimeSinceStartup;
                int footIndex = 0;
                // "footstep=l" maps to the left slot. Any other value after the '=' counts as the
                // right foot.
                if (split[1] == "l")
                {
                    footIndex = 0;
                }
                else
                {
                    footIndex = 1;
                }

                float lastStepTime = m_footStepTimes[footIndex];
                // Real time is used, so the 0.1-second gap per foot holds regardless of game time
                // scaling.
                if ((now - lastStepTime) > 0.1f)
                {
                    m_footStepTimes[footIndex] = now;
                    Singleton<SoundEffectManager>.Instance.PlayRandomClip(m_footstepSoundIds, 1.0f, false, this.transform, false);
                }
            }
        }
        else
        {
            // Any event without "footstep=" is handed to the sound manager with this object as the
            // source.
            Singleton<SoundEffectManager>.Instance.ProcessAnimationAudioEvent(ev, this.gameObject);
        }
    }
    #endregion
    public void OnAnimationEvent(string ev)
    {
    }
}
