/*
 * Plays a scale-in on spawn and a scale-out on despawn, with a pooled particle effect and a sound
 * at the start. The effect goes on the object's root bone, or on its own transform when no bone is
 * set. Spawn and Despawn set up the active curve and flags. Update then applies the curve each
 * frame in game time and keeps the particle near the object. When a despawn finishes, Update hands
 * the object back to the enemy pool or deactivates it. All of this runs only while the shared
 * static flag is on; with it off, Spawn does nothing and Despawn removes the object at once.
 */
using UnityEngine;

public class SpawnEffect : MonoBehaviour {

    /// <summary>
    /// Lower bound on the applied scale so the object never shrinks to zero size.
    /// </summary>
    private const float m_minScale = 0.025f;

    public GameObject m_rootBone;

    public ParticleSystem m_spawnParticlePrefab;
    public AnimationCurve m_spawnScaleCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
    /// <summary>
    /// Cached in Awake from the last key of each curve, so each curve needs at least one key.
    /// </summary>
    private float m_spawnScaleCurveDuration;
    public string[] m_spawnSoundIds = new string[] {
        "Teleport_1",
        "Teleport_2",
        "Teleport_3"
    };

    public ParticleSystem m_despawnParticlePrefab;
    public AnimationCurve m_despawnScaleCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
    private float m_despawnScaleCurveDuration;
    public string[] m_despawnSoundIds = new string[] {
        "Teleport_1",
        "Teleport_2",
        "Teleport_3"
    };

    private GameObject m_activeParticleInstance;
    /// <summary>
    /// Time.time at which the pool takes the particle back; Update drops the reference at that
    /// point.
    /// </summary>
    private float m_particleReturnTime;

    private AnimationCurve m_activeCurve;
    private float m_curveDuration;
    private float m_elapsed;
    /// <summary>
    /// Set only by Despawn; Update reads it when the curve finishes.
    /// </summary>
    private bool m_deactivateOnFinish = false;
    private bool m_isSpawning = false;
    private bool m_isDespawning = false;
    public  bool isSpawning
    {
        get { return m_isSpawning; }
    }

    public  bool isDespawning
    {
        get { return m_isDespawning; }
    }


    // turn off spawn effects if say loading a level (preventing scaled down enemies)
    private static bool m_doSpawnEffects = false;
    /// <summary>
    /// Write-only and shared by every instance; the default of false keeps effects off until
    /// something sets it.
    /// </summary>
    public static bool doSpawnEffects
    {
        set { m_doSpawnEffects = value; }
    }

    void Awake()
    {
        Keyframe[] keys;
        keys = m_spawnScaleCurve.keys;
        m_spawnScaleCurveDuration = keys[keys.Length - 1].time;

        keys = m_despawnScaleCurve.keys;
        m_despawnScaleCurveDuration = keys[keys.Length - 1].time;
    }

    /// <summary>
    /// Drops any tracked particle instance (the pool takes it back on its own) and clears all
    /// animation state, leaving the root bone at whatever scale it last had.
    /// </summary>
    public void Reset()
    {
        if (m_activeParticleInstance != null)
        {
            m_activeParticleInstance = null;
        }

        m_activeCurve = null;
        m_elapsed = 0.0f;

        m_deactivateOnFinish = false;
        m_isSpawning = false;
        m_isDespawning = false;
    }


    public void Spawn()
    {
        if (m_doSpawnEffects)
        {
            m_isSpawning = true;
            m_isDespawning = false;
            m_deactivateOnFinish = false;

            // Particles, sound and scale all go on the root bone when one is assigned.
            Transform parentTransform = transform;
            if (m_rootBone != null)
            {
                parentTransform = m_rootBone.transform;
            }

            // No particles when the prefab is missing, medium particles are off or no pool exists;
            // the sound and scale still run.
            if (m_spawnParticlePrefab != null && QualityDetection.enableMediumParticles && Singleton<EffectsPrefabPool>.Exists())
            {
                m_activeParticleInstance = Singleton<EffectsPrefabPool>.Instance.GetInstance(m_spawnParticlePrefab.gameObject);
                if (m_activeParticleInstance != null)
                {
                    m_activeParticleInstance.SetActive(true);
                    m_activeParticleInstance.transform.parent = parentTransform;
                    m_activeParticleInstance.transform.localPosition = Vector3.zero;
                    m_activeParticleInstance.transform.localRotation = Quaternion.identity;
                    ParticleSystem system = m_activeParticleInstance.GetComponent<ParticleSystem>();
                    system.Play();
                    // The pool takes the instance back on its own after 5 seconds, and this
                    // component drops the reference at that time.
                    Singleton<EffectsPrefabPool>.Instance.ReturnInstanceDelayed(m_activeParticleInstance, 5.0f);
                    m_particleReturnTime = Time.time + 5.0f;
                }
            }

            Singleton<SoundEffectManager>.Instance.PlayRandomClip(m_spawnSoundIds, 1.0f, false, parentTransform, true);

            m_activeCurve = m_spawnScaleCurve;
            m_curveDuration = m_spawnScaleCurveDuration;
            m_elapsed = 0.0f;

            // Applies the curve's starting scale at once, so the object does not show at its
            // previous scale until the first Update. With the default curve, 0 is raised to 0.025.
            if (m_activeCurve != null)
            {
                float scale = m_activeCurve.Evaluate(0.0f);
                scale = Mathf.Max(m_minScale, scale);
                parentTransform.localScale = new Vector3(scale, scale, scale);
            }
        }
    }

    public void Despawn(bool deactivateOnFinish=true)
    {
        if (m_doSpawnEffects)
        {
            m_isSpawning = false;
            m_isDespawning = true;
            m_deactivateOnFinish = deactivateOnFinish;

            Transform parentTransform = transform;
            if (m_rootBone != null)
            {
                parentTransform = m_rootBone.transform;
            }

            if (m_despawnParticlePrefab != null && QualityDetection.enableMediumParticles && Singleton<EffectsPrefabPool>.Exists())
            {
                m_activeParticleInstance = Singleton<EffectsPrefabPool>.Instance.GetInstance(m_despawnParticlePrefab.gameObject);
                if (m_activeParticleInstance != null)
                {
                    m_activeParticleInstance.SetActive(true);
                    m_activeParticleInstance.transform.parent = parentTransform;
                    m_activeParticleInstance.transform.localPosition = Vector3.zero;
                    m_activeParticleInstance.transform.localRotation = Quaternion.identity;
                    ParticleSystem system = m_activeParticleInstance.GetComponent<ParticleSystem>();
                    system.Play();
                    Singleton<EffectsPrefabPool>.Instance.ReturnInstanceDelayed(m_activeParticleInstance, 5.0f);
                    m_particleReturnTime = Time.time + 5.0f;
                }
            }

            Singleton<SoundEffectManager>.Instance.PlayRandomClip(m_despawnSoundIds, 1.0f, false, parentTransform, true);

            // Despawn sets no starting scale; the first Update applies the curve value at 0.
            m_activeCurve = m_despawnScaleCurve;
            m_curveDuration = m_despawnScaleCurveDuration;
            m_elapsed = 0.0f;
        }
        else
        {
            // no effect, so just return it to the pool
            gameObject.SetActive(false);
            // The object is already deactivated here; it is returned to the pool only when a pool
            // exists and the object has a BadGuy.
            if (Singleton<BadGuyPool>.Exists())
            {
                BadGuy badGuy = GetComponent<BadGuy>();
                if (badGuy != null && Singleton<BadGuyPool>.Exists())
                {
                    Singleton<BadGuyPool>.Instance.ReturnInstance(badGuy);
                }
            }
        }
    }


    // Update is called once per frame
    void Update() 
    {
        if (m_activeParticleInstance != null && Time.time >= m_particleReturnTime)
        {
            m_activeParticleInstance = null;
        }
        // Resetting localPosition before the shift stops the 0.5 unit pull towards the camera from
        // adding up across frames.
        if (m_activeParticleInstance != null)
        {
            m_activeParticleInstance.transform.localPosition = Vector3.zero;
            m_activeParticleInstance.transform.position -= Camera.main.transform.forward * 0.5f;
        }

        // Elapsed time advances after each apply, so the first frame uses the curve at 0. Example:
        // with a duration of 1 and 0.5 s frames, the curve is read at 0 and 0.5, and the frame at
        // 1 finishes.
        if (m_activeCurve != null && m_activeCurve.keys.Length > 0)
        {
            // The finishing frame skips the curve and keeps this 1, so both spawn and despawn end
            // at full scale.
            float scale = 1.0f;
            if (m_elapsed >= m_curveDuration)
            {
                m_elapsed = m_curveDuration;
                m_activeCurve = null;
                // With a pool present the object is returned only if it has a BadGuy; without a
                // pool it is just deactivated.
                if (m_deactivateOnFinish)
                {
                    if (m_isSpawning)
                    {
                        Starship.LogWarning("Spawning enemy is deactivating!");
                    }
                    if (Singleton<BadGuyPool>.Exists())
                    {
                        BadGuy badGuy = GetComponent<BadGuy>();
                        if (badGuy != null && Singleton<BadGuyPool>.Exists())
                        {
                            Singleton<BadGuyPool>.Instance.ReturnInstance(badGuy);
                        }
                    }
                    else
                    {
                        gameObject.SetActive(false);
                    }
                }

                // Both flags clear at the end, so isSpawning and isDespawning read false once the
                // curve is done.
                m_isSpawning = false;
                m_isDespawning = false;
            }
            else
            {
                scale = m_activeCurve.Evaluate(m_elapsed);
            }

            scale = Mathf.Max(m_minScale, scale);
            (m_rootBone != null ? m_rootBone.transform : transform).localScale = new Vector3(scale, scale, scale);
            m_elapsed += TimingManager.gameDeltaTime;
        }
    }
}
