/*
 * Drives a thruster's particle effects and trails through the object's active state. Awake caches
 * the child particle systems and trails, including inactive ones; activating the object plays
 * them, and deactivating it stops and clears them. Each frame, a very large speed is treated as a
 * teleport and resets the trails. The big and dash thrust effects are created lazily from prefabs
 * under one anchor and are switched on separately.
 */
using System;
using UnityEngine;

public class HeroFootThruster : MonoBehaviour
{
    public GameObject m_bigThrustParticleSystemPrefab;
    public Transform m_bigThrustAnchor;

    public GameObject m_dashThrustParticleSystemPrefab;
    private GameObject m_bigThrustParticleSystem;
    private GameObject m_dashThrustParticleSystem;
    private ParticleSystem[] m_particleSystems;
    private UberTrailEffect[] m_trails;
    private VelocityTracker m_velocityTracker;
    /// <summary>
    /// Squared-speed threshold: 1e6 corresponds to a speed above 1000 units per second, compared
    /// squared to avoid a square root.
    /// </summary>
    private float m_teleportVelSq = 1e6f;

    private void Awake()
    {
        m_particleSystems = GetComponentsInChildren<ParticleSystem>(true);
        m_trails = GetComponentsInChildren<UberTrailEffect>(true);
        m_velocityTracker = gameObject.AddMissingComponent<VelocityTracker>();
    }

    private void OnEnable()
    {
        foreach (var ps in m_particleSystems)
        {
            ps.Play(true);
            ps.GetComponent<Renderer>().enabled = true;
        }
    }

    private void OnDisable()
    {
        foreach (var ps in m_particleSystems)
        {
            ps.Stop(true);
            ps.Clear(true);
        }
    }

    private void Update()
    {
        // A jump this large between frames resets every enabled trail; disabled trails are left as
        // they are.
        if (m_velocityTracker.velocity.sqrMagnitude > m_teleportVelSq)
        {
            foreach (var trail in m_trails)
            {
                if (trail.enabled)
                {
                    trail.Reset();
                }
            }
        }

        // Any particle renderer that has been switched off is turned back on every frame.
        foreach (var ps in m_particleSystems)
        {
            if (!ps.GetComponent<Renderer>().enabled)
            {
                ps.GetComponent<Renderer>().enabled = true;
            }
        }
    }

    public void DeactivateThruster()
    {
        gameObject.SetActive(false);
    }

    public void ActivateThruster(bool withTrails = true)
    {
        // Activating fires OnEnable, which restarts the cached particle systems when the parent
        // hierarchy is active.
        gameObject.SetActive(true);

        // Trails are reset when they are re-enabled. With withTrails false they stay off, and
        // Update then skips resetting them.
        if (withTrails)
        {
            foreach (var trail in m_trails)
            {
                trail.enabled = true;
                trail.Reset();
            }
        }
        else
        {
            foreach (var trail in m_trails)
            {
                trail.enabled = false;
            }
        }
    }

    public void EnableBigThrust()
    {
        // Created only on the first call, and only if medium particles are enabled at that moment.
        // If they were off, later calls try again, since the field stays null.
        if (m_bigThrustParticleSystemPrefab != null && m_bigThrustParticleSystem == null)
        {
            if (QualityDetection.enableMediumParticles)
            {
                GameObject go = UnityEngine.Object.Instantiate(m_bigThrustParticleSystemPrefab) as GameObject;
                if (go != null)
                {
                    m_bigThrustParticleSystem = go;
                    go.transform.parent = m_bigThrustAnchor;
                    go.transform.localPosition = UnityEngine.Vector3.zero;
                    go.transform.localRotation = UnityEngine.Quaternion.identity;
                    // Starts inactive and is not in m_particleSystems, which Awake filled, so
                    // OnEnable and OnDisable do not drive it.
                    go.SetActive(false);
                }
            }
        }

        if (m_bigThrustParticleSystem != null)
        {
            m_bigThrustParticleSystem.SetActive(true);
            ParticleSystem ps = m_bigThrustParticleSystem.GetComponent<ParticleSystem>();
            ps.Play();
        }
    }

    public void DisableBigThrust()
    {
        if (m_bigThrustParticleSystem != null)
        {
            m_bigThrustParticleSystem.SetActive(false);
        }
    }

    public void DoDashThrust()
    {
        // Instantiate particle system if it doesn't already exist
        if(m_dashThrustParticleSystemPrefab != null && m_dashThrustParticleSystem == null)
        {
            if(QualityDetection.enableMediumParticles)
            {
                GameObject go = UnityEngine.Object.Instantiate(m_dashThrustParticleSystemPrefab) as GameObject;
                if (go != null)
                {
                    m_dashThrustParticleSystem = go;
                    // The dash effect shares the big-thrust anchor.
                    go.transform.parent = m_bigThrustAnchor;
                    go.transform.localPosition = UnityEngine.Vector3.zero;
                    go.transform.localRotation = UnityEngine.Quaternion.identity;
                    go.SetActive(false);
                }
            }
        }

        if(m_dashThrustParticleSystem != null)
        {
            m_dashThrustParticleSystem.SetActive(true);
            ParticleSystem ps = m_dashThrustParticleSystem.GetComponent<ParticleSystem>();
            ps.Play();
        }
    }
}
