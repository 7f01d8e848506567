/*
 * Breaks windows into glass particle bursts. CreateWindowSmash plays a random clip and smashes at
 * once, while CreateWindowSmashDelayed first waits a random time in a coroutine; both return early
 * for windows already flagged isSmashed. The internal routine emits one particle per shatter point
 * at that point's world position, sets the velocities, and parents the system under a new root
 * that is destroyed after 10 seconds; then it deactivates the window. A static instance, set in
 * Awake and cleared by EndOfScene_Destroy, is exposed through Get.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WindowSmashManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so Get returns null before any manager has woken and after EndOfScene_Destroy.
    /// If several managers wake, the last one wins.
    /// </summary>
    private static WindowSmashManager ms_instance = null;
    public static WindowSmashManager Get()
    {
        return ms_instance;
    }
    
    /// <summary>
    /// Used only to give each smash root a distinct name, such as windowSmash_0, then
    /// windowSmash_1.
    /// </summary>
    private int m_numSmashInstances = 0;
    public ParticleSystem m_glassFragmentParticles;
    /// <summary>
    /// Clip names handed to PlayRandomClip on an immediate smash; the delayed path plays none of
    /// them.
    /// </summary>
    [SerializeField] private string[] m_smashSFX = { "Plwrld_-_Window_Smash_01", "Plwrld_-_Window_Smash_02", "Plwrld_-_Window_Smash_03", "Plwrld_-_Window_Smash_04" };
    
    private IEnumerator CreateWindowSmashDelayedInternal(SmashableWindow sourceWindow, float minWaitTime, float maxWaitTime)
    {
        float waitTime = Random.Range(minWaitTime, maxWaitTime);
        yield return new WaitForSeconds(waitTime);
        // wasDelayed is true only when the drawn wait is under 0.2 s. With the defaults of 0.1 to
        // 0.6, a wait of 0.15 passes true and a wait of 0.4 passes false.
        CreateWindowSmashInternal(sourceWindow, waitTime < 0.2f);
    }

    private void CreateWindowSmashInternal(SmashableWindow sourceWindow, bool wasDelayed)
    {
        // Without a MeshFilter no particles are made, but the window is still deactivated at the
        // end.
        MeshFilter meshFilter = sourceWindow.GetComponentInChildren<MeshFilter>();
        if (meshFilter != null)
        {
            GameObject shatterParticleRoot = new GameObject("windowSmash_" + m_numSmashInstances.ToString());
            GameObject instanceRoot = RuntimeObjects.GetRootObject();
            shatterParticleRoot.transform.parent = instanceRoot.transform;
            m_numSmashInstances++;

            Color particleColor = new Color(1, 1, 1, 0.5f);

            Mesh sourceMesh = meshFilter.sharedMesh;

            List<Vector3> shatterPoints = new List<Vector3>(sourceWindow.shatterFragmentPoints.Length);
            Transform wt = sourceWindow.transform;
            for(int i=0; i<sourceWindow.shatterFragmentPoints.Length; i++)
            {
                shatterPoints.Add( wt.TransformPoint(sourceWindow.shatterFragmentPoints[i]) );
            }

            // This is the window's forward direction, not a point; it sets the main launch
            // direction.
            Vector3 centrePoint = sourceWindow.transform.forward;

            // particles
            if (m_glassFragmentParticles)
            {
                ParticleSystem ps = Instantiate(m_glassFragmentParticles) as ParticleSystem;
                ps.transform.parent = shatterParticleRoot.transform;
                // One particle is emitted per shatter point. The loop below is bounded by both
                // counts, so a size mismatch only leaves particles unpositioned.
                ps.Emit(shatterPoints.Count);
                
                ParticleSystem.Particle[] particles = new ParticleSystem.Particle[ps.particleCount];
                ps.GetParticles(particles);
                
                Rigidbody rb = sourceWindow.GetComponent<Rigidbody>();
                Vector3 baseVelocity = Vector3.zero;
                if( rb )
                {
                    baseVelocity = rb.velocity;
                }

                // Set the positions
                for (int i = 0; i < particles.Length && i < shatterPoints.Count; ++i)
                {
                    particles[i].position = shatterPoints[i];

                    Vector3 randomStepInCube = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));
                    // The forward direction is jittered by up to 0.35 on each axis and then
                    // normalized.
                    Vector3 velNormal = (centrePoint + randomStepInCube*0.35f).normalized;
                    
                    if(wasDelayed)
                    {
                        // When wasDelayed is true, particles get only the window body's velocity
                        // plus up to 0.6 per axis of jitter. Otherwise they also get startSpeed
                        // times 0.9 to 1.1 along velNormal; for example, startSpeed 5 adds 4.5 to
                        // 5.5 units along it.
                        particles[i].velocity = baseVelocity + randomStepInCube * 0.6f;
                    }
                    else
                    {
                        particles[i].velocity = baseVelocity + randomStepInCube * 0.6f + (velNormal * (ps.startSpeed * Random.Range(0.9f, 1.1f)));
                    }
                }

                // Set the particles
                ps.SetParticles(particles, particles.Length);
            }
            
            // The root, together with the particle system under it, is removed after 10 seconds.
            Destroy(shatterParticleRoot, 10);
        }
        
        // The window is hidden whether or not an effect was built.
        sourceWindow.gameObject.SetActive(false);
    }
    
    // > Public
    public void CreateWindowSmash(SmashableWindow sourceWindow)
    {
        if (sourceWindow.isSmashed) return;
        Singleton<SoundEffectManager>.Instance.PlayRandomClip(m_smashSFX);
        CreateWindowSmashInternal(sourceWindow, false);
    }

    public void CreateWindowSmashDelayed(SmashableWindow sourceWindow, float minWaitTime = 0.1f, float maxWaitTime = 0.6f)
    {
        if (sourceWindow.isSmashed) return;
        StartCoroutine(CreateWindowSmashDelayedInternal(sourceWindow, minWaitTime, maxWaitTime));
    }

    void Awake()
    {
        Starship.Log(Time.unscaledTime + ": WindowSmashManager.Awake");
        ms_instance = this;
    }

    void Destroy()
    {
        Starship.Log(Time.unscaledTime + ": WindowSmashManager.Destroy");
    }

    /// <summary>
    /// Static, so it can clear the instance without a manager reference; afterwards Get returns
    /// null.
    /// </summary>
    public static void EndOfScene_Destroy()
    {
        Starship.Log(Time.unscaledTime + ": WindowSmashManager.EndOfScene_Destroy");
        ms_instance = null;
    }

    void Start()
    {
        Starship.Log(Time.unscaledTime + ": WindowSmashManager.Start");
    }

    void Update()
    {

    }
}
