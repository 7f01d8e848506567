/*
 * Runs one wave of rail enemies. Activate anchors the wave to the hero's target transform when
 * relative and starts one SpawnEnemy coroutine per EnemyData entry. Each coroutine waits its
 * delay, takes a BadGuy from the pool or instantiates one, parents it to the wave, places it on a
 * spline or spawn transform and registers it with LiveEnemies. Update then drives each live
 * enemy's weapon timers, removes enemies whose lifetime or spline run has ended, moves the wave
 * with its anchor, and destroys the wave once every entry has spawned and gone. DestroyWave and
 * OnDestroy despawn whatever remains.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RailEnemyWave : MonoBehaviour
{   
    /// <summary>
    /// Fire schedule for one weapon of one enemy; the hidden timers are runtime state, set at spawn
    /// and counted down by Update.
    /// </summary>
    [System.Serializable]
    public class WeaponFireData
    {
        public float m_initialDelay;
        public int m_repeatCount;               // Repeat count (0 = one shot only; 1 = twice; 2 = three times; etc)
        public float m_repeatDelay;             // Time between repeats

        /// <summary>
        /// m_repeatTimer counts down to the next repeat shot; m_initialDelayTimer counts down to
        /// the first shot and stays at zero or below once that shot has fired.
        /// </summary>
        [HideInInspector] public float m_repeatTimer;
        [HideInInspector] public float m_initialDelayTimer;
    }

    /// <summary>
    /// Design data for one enemy slot, plus runtime state for the instance spawned from it.
    /// </summary>
    [System.Serializable]
    public class EnemyData
    {
        public BadGuy m_enemyPrefab;
        public float m_scale = 1f;

        [Tooltip("Spline for enemy to follow - can be null.")]
        [Group("Position Control")]
        public Spline m_spline;
        [Group("Position Control")]
        public AnimationCurve m_speedMultCurve = AnimationCurve.Linear(0, 1f, 1f, 1f);      // Only used if spline != null
        [Group("Position Control")]
        public float m_splineMaxSpeed = 5f;

        [Tooltip("If no spline is set, then this must be, otherwise it can be null.")]
        [Group("Position Control")]
        public Transform m_spawnTransform;

        [Group("Timing")]
        public float m_spawnDelay;                                                          // Time after wave start before spawning

        [Tooltip("The lifetime of the enemy.")]
        [Group("Timing")]
        public float m_lifeTime = 20f;

        [Tooltip("If true, lifetime is ignored, and enemy de-spawns at end of spline.")]
        [Group("Timing")]
        public bool m_ignoreLifetimeForSplineEnemy = false;

        [SerializeField]
        public WeaponFireData[] m_weaponFireData;
        
        // Runtime state.
        [HideInInspector] public BadGuy m_enemyInstance;
        /// <summary>
        /// Stays true after the enemy dies or despawns, so Update can tell an entry not yet spawned
        /// from one already finished.
        /// </summary>
        [HideInInspector] public bool m_spawned;
        [HideInInspector] public float m_lifeTimeElapsed;
    }

    /// <summary>
    /// Tallies the prefabs this wave uses into the caller's collections, adding each prefab to the
    /// set and incrementing its count; two entries sharing one prefab add 2.
    /// </summary>
    public void GatherEnemyData(ref HashSet<BadGuy> enemyPrefabs, ref Dictionary<int, int> enemyCounts)
    {
        foreach (EnemyData enemyData in m_enemyData)
        {
            enemyPrefabs.Add(enemyData.m_enemyPrefab);
            // Keyed by the prefab's instance ID, so counts from several waves accumulate for the
            // same prefab asset.
            int thisId = enemyData.m_enemyPrefab.GetInstanceID();
            int count = 0;
            if (enemyCounts.ContainsKey(thisId))
            {
                count = enemyCounts[thisId];
            }
            count++;
            enemyCounts[thisId] = count;
        }
    }

    [Tooltip("Does the wave move relative to something, or is it anchored in the world?")]
    [Group("Relative Tracking")]
    public bool m_isRelative = true;

    [SerializeField]
    [Group("Relative Tracking")]
    [Tooltip("Does the wave rotate relative to something as well as moving?")]
    public RelativeRotation m_relativeRotationMode = RelativeRotation.RelativeRotationEveryFrame;

    /// <summary>
    /// How the wave's rotation follows m_relativeTo: not at all, copied once in Activate, or copied
    /// again on every Update.
    /// </summary>
    public enum RelativeRotation
    {
        NoRelativeRotation,
        RelativeRotationFirstFrame,
        RelativeRotationEveryFrame,
    };


    /// <summary>
    /// When set, only yaw is copied; pitch and roll are zeroed so the wave stays level.
    /// </summary>
    [Group("Relative Tracking")]
    [SerializeField]
    public bool m_relativeRotationIsHorizontalOnly = false;

    [Tooltip("Used in the editor only - where the camera frustum appears in relation to the origin of the wave. (Relative waves only)")]
    [SerializeField]
    public Vector3 m_editorCameraVisualisationOffset = new Vector3(0f, 0f, -2.5f);
    /// <summary>
    /// Update drops a scheduled shot when the enemy is closer to its target than this distance; the
    /// dropped shot is not retried.
    /// </summary>
    [HideInInspector]
    public float m_minimumWeaponFireDistance;

    [Tooltip("List of enemies controlled by this wave, and their associated data.")]
    [SerializeField]
    public EnemyData[] m_enemyData;

    /// <summary>
    /// Scales m_splineMaxSpeed only for aerial enemies; ground spline enemies use the unscaled
    /// speed.
    /// </summary>
    public float m_splineSpeedMultiplier = 1.0f;

    // Private

    Transform       m_relativeTo;
    GameObject      m_enemyTarget;

    /// <summary>
    /// Set by the first Activate call, so any later call does nothing.
    /// </summary>
    bool            m_active = false;
    /// <summary>
    /// Once set, Update does no more work and DestroyWave does nothing.
    /// </summary>
    bool            m_destroying = false;

    static int      ms_spawnId = 0;             // Used to assign unique ID's to spawned enemies.
    /// <summary>
    /// Static, so it is shared by every wave; spawns from all waves are spaced at least 0.05 s of
    /// real time apart.
    /// </summary>
    static float    ms_lastSpawnTime = 0f;      // Used to pattern out spawns a bit

    /// <summary>
    /// Validation only: logs each entry that lacks a prefab or does not have exactly one of spline
    /// and spawn transform set; nothing is corrected.
    /// </summary>
    void Start()
    {
        m_destroying = false;

        foreach (EnemyData data in m_enemyData)
        {
            if(data.m_enemyPrefab == null)
            {
                Starship.LogError(name + " has an Enemy Data entry with no Enemy Prefab set");
            }
            if ((data.m_spline == null && data.m_spawnTransform == null) || (data.m_spline != null && data.m_spawnTransform != null))
            {
                Starship.LogError(name + " has an Enemy Data entry with either a Spline AND a Spawn Transform set, or neither set. Set one OR the other.");
            }
        }
    }

    void OnDestroy()
    {
        // Remove relationship between enemies and me
        foreach (EnemyData data in m_enemyData)
        {
            {
                BadGuy badGuy = data.m_enemyInstance;
                if (badGuy == null)         // Squattered
                    continue;
                // Only enemies still parented to the wave are moved to the runtime root and
                // despawned, so they are not destroyed with the wave's hierarchy; enemies already
                // parented elsewhere are left alone.
                if (badGuy.transform.parent == transform)
                {
                    badGuy.transform.parent = RuntimeObjects.GetRootObject().transform;
                    
                    // pool objects
                    badGuy.Despawn();
                }
            }
        }
    }

    /// <summary>
    /// Starts teardown: the object is destroyed 8 seconds later, and meanwhile each spawned enemy
    /// that is still active and alive is despawned at once.
    /// </summary>
    public void DestroyWave()
    {
        if (m_destroying == false)
        {
            m_destroying = true;

            Destroy(gameObject, 8f);
            foreach (EnemyData data in m_enemyData)
            { 
                if (data.m_spawned == false)
                {
                    continue;
                }
                BadGuy badGuy = data.m_enemyInstance;
                if (badGuy == null)
                {
                    continue;
                }
                // Inactive or dead enemies are skipped, so ones already returned to the pool or
                // killed are not despawned twice.
                if (badGuy.gameObject.activeSelf == false || badGuy.IsDead())
                {
                    continue;
                }
                badGuy.Despawn();
            }
        }
    }

    /// <summary>
    /// Only the first call has effect. It stores the fire target, snaps the wave to the hero's
    /// target transform when relative, applies rotation unless the mode is NoRelativeRotation, and
    /// then starts all spawns.
    /// </summary>
    public void Activate(GameObject target)
    {
        if (m_active == false)
        {
            m_enemyTarget = target;
            m_active = true;

            // Update positions if we're relative
            HeroControlScript player = Singleton<TheGame>.Instance.hero;
            // Without a hero target transform, m_relativeTo stays null, so the wave keeps its
            // placed position and Update never moves it.
            if (m_active && m_isRelative && player.targetTransform != null)
            {
                m_relativeTo = player.targetTransform;
                transform.position = m_relativeTo.position;

                if (m_relativeRotationMode != RelativeRotation.NoRelativeRotation)
                {
                    Quaternion relativeRotation = m_relativeTo.rotation;
                    if (m_relativeRotationIsHorizontalOnly)
                    {
                        Vector3 euler = relativeRotation.eulerAngles;
                        euler.x = 0f;
                        euler.z = 0f;
                        relativeRotation = Quaternion.Euler(euler);
                    }

                    transform.rotation = relativeRotation;
                }                
            }

            foreach (EnemyData data in m_enemyData)
            {
                // One coroutine per entry; they run in parallel and each waits out its own spawn
                // delay.
                StartCoroutine("SpawnEnemy", data);
            }
        }
    }
    
    void Update()
    {
        if (m_destroying) return;

        // Starts true and is cleared by any entry not yet spawned or still alive; entries whose
        // instance was cleared to null count as finished.
        bool allDead = true;
                
        foreach (EnemyData data in m_enemyData)
        {
            if (data.m_spawned == false)
            {
                allDead = false;
            }
            else
            {
                BadGuy badGuy = data.m_enemyInstance;
                if (badGuy == null)         // Squattered
                {
                    continue;
                }
                if( badGuy.gameObject.activeSelf == false || badGuy.IsDead() )
                { 
                    // Clearing the reference marks the entry as finished for all later frames.
                    data.m_enemyInstance = null;
                }
                else
                {
                    allDead = false;

                    // -- Weapons
                    foreach (WeaponFireData weaponFireData in data.m_weaponFireData)
                    {
                        bool fireWeapon = false;
                        // Example: with m_initialDelay 1, m_repeatCount 2 and m_repeatDelay 0.5,
                        // the enemy fires at 1, 1.5 and 2 seconds after spawning, three shots in
                        // all, and the count ends at 0.
                        if (weaponFireData.m_initialDelayTimer > 0f)
                        {
                            weaponFireData.m_initialDelayTimer -= TimingManager.gameDeltaTime;
                            if (weaponFireData.m_initialDelayTimer <= 0f)
                            {
                                fireWeapon = true;
                                if (weaponFireData.m_repeatCount > 0)
                                {
                                    // Kick off repeat system too.
									weaponFireData.m_repeatTimer = weaponFireData.m_repeatDelay;
                                }
                            }
                        }
                        else if (weaponFireData.m_repeatCount > 0)
                        {
                            // Reached only after the first shot, because the initial-delay timer
                            // is never raised above zero again.
                            weaponFireData.m_repeatTimer -= TimingManager.gameDeltaTime;
                            if (weaponFireData.m_repeatTimer <= 0f)
                            {
                                fireWeapon = true;
                                weaponFireData.m_repeatCount--;
                                if (weaponFireData.m_repeatCount > 0)
                                {
                                    weaponFireData.m_repeatTimer = weaponFireData.m_repeatDelay;
                                }
                            }
                        }

                        if (fireWeapon)
                        {
                            Vector3 toTarget = m_enemyTarget.transform.position - badGuy.transform.position;
                            if (toTarget.magnitude < m_minimumWeaponFireDistance)
                            {
                                fireWeapon = false;
                            }
                        }

                        if (fireWeapon)
                        {
                            // Enemies without a weapon throw a mortar missile instead, and
                            // MortarThrowCallback computes its trajectory.
                            if (badGuy.GetWeapon())
                            {
                                badGuy.FireAtTarget(m_enemyTarget.transform);
                            }
                            else
                            {
                                badGuy.ThrowMissileAtTarget(m_enemyTarget.transform, MortarThrowCallback);
                            }
                        }
                    }
                    bool removeEnemyFromWave = false;
                    // Flagged spline enemies ignore their lifetime and become due for removal once
                    // they leave both follow-spline states.
                    if (data.m_spline != null && data.m_ignoreLifetimeForSplineEnemy)
                    {
                        BadGuy.BadGuyState badGuyState = (BadGuy.BadGuyState)badGuy.currentState;
                        if (badGuyState != BadGuy.BadGuyState.AerialBadGuyFollowSpline && badGuyState != BadGuy.BadGuyState.BadGuyFollowSpline)
                        {
                            // Heroes now also aim at critically damaged targets which are indirectly tracked
                            if (!Singleton<TheGame>.Instance.hero.currentAutoTarget || !(Singleton<TheGame>.Instance.hero.currentAutoTarget.transform.IsChildOf(badGuy.gameObject.transform)))
                            {
                                // An enemy is kept while the hero's auto-target lies within it or
                                // a projectile is tracking it; removal is checked again on the
                                // next frame.
                                if (!badGuy.targetingInfo || !(badGuy.targetingInfo.IsBeingTrackedByProjectile()))
                                {
                                    removeEnemyFromWave = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Lifetime accumulates game time only while the enemy is alive and active.
                        float deltaTime = TimingManager.gameDeltaTime;
                        data.m_lifeTimeElapsed += deltaTime;
                        if (data.m_lifeTimeElapsed >= data.m_lifeTime)
                        {
                            // Heroes now also aim at critically damaged targets which are indirectly tracked
                            if (!Singleton<TheGame>.Instance.hero.currentAutoTarget || !(Singleton<TheGame>.Instance.hero.currentAutoTarget.transform.IsChildOf(badGuy.gameObject.transform)))
                            {
                                if (!badGuy.targetingInfo || !(badGuy.targetingInfo.IsBeingTrackedByProjectile()))
                                {
                                    removeEnemyFromWave = true;
                                }
                            }
                        }
                    }

                    if (removeEnemyFromWave)
                    {
                        // The enemy is despawned and its reference cleared, so the entry counts as
                        // finished.
                        badGuy.Despawn();
                        data.m_enemyInstance = null;
                    }
                }
            }
        }

        // -- Update wave position if relative
        if (m_active && m_isRelative && m_relativeTo != null)
        {
            transform.position = m_relativeTo.position;
            // Position follows the anchor every frame, but rotation only in
            // RelativeRotationEveryFrame mode; first-frame mode keeps the rotation set in
            // Activate.
            if (m_relativeRotationMode == RelativeRotation.RelativeRotationEveryFrame)
            {
                Quaternion relativeRotation = m_relativeTo.rotation;
                if (m_relativeRotationIsHorizontalOnly)
                {
                    Vector3 euler = relativeRotation.eulerAngles;
                    euler.x = 0f;
                    euler.z = 0f;
                    relativeRotation = Quaternion.Euler(euler);
                }

                transform.rotation = relativeRotation;
            }
        }

        // The wave is destroyed 8 seconds later rather than at once; m_destroying blocks further
        // Update work in the meantime.
        if (allDead)
        {
            m_destroying = true;

            // All enemies are dead - destroy the wave and its game object
            Destroy(gameObject, 8f);
        }
    }
    
    /// <summary>
    /// Aims a mortar at where the hero will be. It solves velocity and flight time for the mortar's
    /// last target position, then up to four times predicts the hero's position at that flight time
    /// and solves again. If a prediction fails, it stops early and keeps the last solution.
    /// </summary>
    void MortarThrowCallback(MortarProjectile mortar, out Vector3 velocity, out float timeToImpact, out Vector3 target)
    {
        HeroControlScript player = Singleton<TheGame>.Instance.hero;

        target = mortar.lastTargetPosition;
            
        Ballistics.CalcBallisticVelocityVector(mortar.muzzle.transform.position, target, mortar.m_throwAngle, out velocity, out timeToImpact);

        for (int count = 0; count < 4; count++)
        {
            if (!player.PredictFuturePosition(timeToImpact, out target))
            {
                break;
            }
            Ballistics.CalcBallisticVelocityVector(mortar.muzzle.transform.position, target, mortar.m_throwAngle, out velocity, out timeToImpact);
        }
    }
    
    #region Process time

    IEnumerator SpawnEnemy(EnemyData enemyData)
    {
        if (enemyData.m_spawned)
        {
            yield return false;
        }

        yield return new WaitForSeconds(enemyData.m_spawnDelay);

        // Taken before the stagger wait, so ids follow the order in which entries finish their
        // spawn delays.
        int myId = ms_spawnId++;

        // Uses real time, unaffected by time scale, and waits in 0.05 s steps; three entries with
        // equal delays therefore spawn at least 0.05 s apart.
        float delta = Time.realtimeSinceStartup - ms_lastSpawnTime;
        while (delta < 0.05f)
        {
            yield return new WaitForSeconds(0.05f);
            delta = Time.realtimeSinceStartup - ms_lastSpawnTime;
        }
        ms_lastSpawnTime = Time.realtimeSinceStartup;

        BadGuy badGuy;

        // Pooled when a BadGuyPool exists, otherwise instantiated and named after the prefab and
        // spawn id. A null result ends the coroutine with m_spawned still false, which keeps
        // Update's allDead false.
        if (Singleton<BadGuyPool>.Exists())
        {
            badGuy = Singleton<BadGuyPool>.Instance.GetInstance(enemyData.m_enemyPrefab);
            
            if (badGuy == null)
                Debug.LogError("Faile to get bad guy from pool!");
        }
        else
        {
            badGuy = Instantiate(enemyData.m_enemyPrefab) as BadGuy;
            badGuy.name = enemyData.m_enemyPrefab + "_" + myId;
        }

        if (badGuy == null)
        {
            yield break;
        }

        badGuy.DoSpawnEffects();

        badGuy.m_numberOfOrbsHeld = 1;

        GameObject enemy = badGuy.gameObject;

        enemy.SetActive(true);

        enemy.transform.localScale = new Vector3(enemyData.m_scale, enemyData.m_scale, enemyData.m_scale);

        PickableObject po = enemy.GetComponent<PickableObject>();
        if (po)
        {
            po.m_canPickWhenTargeted = false;
        }

        enemyData.m_enemyInstance = badGuy;
        
        // Parenting to the wave makes the enemy move with a relative wave and lets OnDestroy find
        // it.
        enemyData.m_enemyInstance.transform.parent = transform;

        enemyData.m_spawned = true;
        enemyData.m_lifeTimeElapsed = 0f;
            
        if (enemyData.m_spline != null)
        {
            // Aerial enemies follow with relative velocity, the scaled speed and the speed curve,
            // and are given the target. Other enemies snap to the first spline node and follow at
            // the unscaled m_splineMaxSpeed without the curve.
            AerialBadGuy aerialBadGuy = enemyData.m_enemyInstance as  AerialBadGuy;

            if (aerialBadGuy)
            {
                aerialBadGuy.useRelativeVelocity = true;
                aerialBadGuy.BeginFollowAerialSpline(enemyData.m_spline, enemyData.m_splineMaxSpeed * m_splineSpeedMultiplier, enemyData.m_speedMultCurve, WrapMode.Once, BadGuy.Direction.Forwards, m_enemyTarget);
            }
            else
            {
                // Start at the first spline node.
                enemyData.m_enemyInstance.transform.position = enemyData.m_spline.SplineNodes[0].Position;
                enemyData.m_enemyInstance.BeginFollowSpline(enemyData.m_spline, enemyData.m_splineMaxSpeed, WrapMode.Once, BadGuy.Direction.Forwards, false);
            }
        }
        else if (enemyData.m_spawnTransform != null)
        {
            enemy.transform.position = enemyData.m_spawnTransform.position;
            enemy.transform.rotation = enemyData.m_spawnTransform.rotation;
        }

        foreach (WeaponFireData wfd in enemyData.m_weaponFireData)
        {
            // Clamped above zero so Update takes the initial-delay branch; an initial delay of 0
            // fires on the first frame after spawning.
            wfd.m_initialDelayTimer = Mathf.Max(wfd.m_initialDelay, Mathf.Epsilon);
        }

        // Setup tracker entry for this enemy
        if (enemyData.m_weaponFireData.Length > 0)
        {
            LiveEnemies.Add(enemy, LiveEnemies.EnemyType.BadGuyArmed, enemyData);
        }
        else
        {
            LiveEnemies.Add(enemy, LiveEnemies.EnemyType.BadGuy, null);
        }
    }


#endregion

#region Gizmos

    /// <summary>
    /// Editor gizmos: for relative waves, a translucent cyan frustum at the camera offset to
    /// preview framing, and a green sphere at the wave origin.
    /// </summary>
    void OnDrawGizmos()
    {
        Color col = Color.cyan;
        col.a = 0.25f;
        Gizmos.color = col;

        if (m_isRelative)
        {
            Vector3 offset = transform.TransformDirection(m_editorCameraVisualisationOffset);

            Matrix4x4 originalMatrix = Gizmos.matrix;

            Gizmos.matrix = Matrix4x4.TRS(transform.position + offset, transform.rotation, Vector3.one);

            // Frustum with a 60 degree field of view, a 50 range and a 4:3 aspect, drawn in the
            // wave's rotated frame; the matrix is restored afterwards so later gizmos are
            // unaffected.
            Gizmos.DrawFrustum(Vector3.zero, 60f, 50f, 0f, 4f/3f);

            Gizmos.matrix = originalMatrix;

            col.a = 0.4f;
            Gizmos.DrawSphere(transform.position + offset, 0.1f);
        }

        col = Color.green;
        col.a = 0.4f;
        Gizmos.color = col;

        Gizmos.DrawSphere(transform.position, 0.25f);
    }

	/// <summary>
	/// Draws a yellow sphere at the wave origin while the wave is selected.
	/// </summary>
	void OnDrawGizmosSelected()
    {
        Color col = Color.yellow;
        col.a = 0.4f;
        Gizmos.color = col;

        Gizmos.DrawSphere(transform.position, 0.25f);        
    }

#endregion
}
