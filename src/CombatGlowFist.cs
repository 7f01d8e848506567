/*
 * Drives a charging fist glow: a child mesh whose alpha and scale grow while charging, this
 * object's particle system, optional trails, and impact effects built from prefabs that are looked
 * up by name in FistEffectsData. Start resolves these and leaves everything hidden. On restarts
 * the glow small and faint, IncreaseCharge grows it, and Update pushes alpha and scale to the
 * material and mesh each frame. DoImpactParticles spawns a light or heavy impact at the fist.
 */
using System;
using UnityEngine;

public class CombatGlowFist : MonoBehaviour {
    [Serializable]
    public class ImpactParticleSystem
    {
        [HideInInspector]
        public ParticleSystem m_system;
        public string m_particleSystemName;
        public float m_sizeLight = 0.5f;
        public float m_sizeHeavy = 1f;
    }
    [Serializable]
    public class ImpactModel
    {
        [HideInInspector]
        public ImpactGlowStar m_impactGlowStar;
        public string m_impactGlowStarName;
        public float m_lightScaleMultiplier = 1f;
        public float m_heavyScaleMultiplier = 1.5f;
    }
    UberTrailEffect m_trailRendererUber;
    TrailRenderer m_trailRenderer;
    ParticleSystem m_particleSystem;
    Material m_material;
    MeshRenderer m_meshRenderer;
    public ImpactParticleSystem m_impactParticleSystem = new ImpactParticleSystem();
    public ImpactModel m_impactGlowStar = new ImpactModel();
	bool m_on = false;
	float m_scale = 1f;
	float m_alpha = 1f;

	// Use this for initialization
	void Start () {
        m_trailRendererUber = GetComponent<UberTrailEffect>();
        m_trailRenderer = GetComponent<TrailRenderer>();
        m_particleSystem = GetComponent<ParticleSystem>();
		// Uses the first MeshRenderer among the children, inactive ones included. Reading
		// .material gives this instance its own material, so alpha changes stay local.
		m_meshRenderer = GetComponentsInChildren<MeshRenderer>(true)[0];
		if (m_meshRenderer)
		{
			m_material = m_meshRenderer.material;
			m_meshRenderer.enabled = false;
		}
        // An empty name skips the lookup and leaves m_system null, so DoImpactParticles emits no
        // particle.
        if (m_impactParticleSystem.m_particleSystemName.Length > 0)
        {
            GameObject prefab = Singleton<FistEffectsData>.Instance.GetObjectForKey(m_impactParticleSystem.m_particleSystemName) as GameObject;
            if (prefab != null)
            {
                m_impactParticleSystem.m_system = prefab.GetComponent<ParticleSystem>();
            }
        }
        if (m_impactGlowStar.m_impactGlowStarName.Length > 0)
        {
            GameObject prefab = Singleton<FistEffectsData>.Instance.GetObjectForKey(m_impactGlowStar.m_impactGlowStarName) as GameObject;
            if (prefab != null)
            {
                m_impactGlowStar.m_impactGlowStar = prefab.GetComponent<ImpactGlowStar>();
            }
        }
		Off();
        DisableTrails();
	}
		
	// Update is called once per frame
	void Update () {
		// This runs every frame, so the values set by On and IncreaseCharge reach the material
		// here.
		m_material.SetFloat( "_Alpha", m_alpha );
		m_meshRenderer.transform.localScale = new Vector3(m_scale,m_scale,m_scale);
   }
	
	public void On()
	{
		m_on = true;
		m_meshRenderer.enabled = true;
		m_alpha = 0.05f;
		m_scale = 0.5f;
		m_meshRenderer.transform.localScale = new Vector3(m_scale,m_scale,m_scale);
		if (m_particleSystem)
		{
			m_particleSystem.Play();
		}

		if (m_trailRendererUber)
		{
			m_trailRendererUber.Reset();
		}
		if (m_trailRenderer)
		{
			m_trailRenderer.time = 0.175f;
		}
	}
	
	public void IncreaseCharge()
	{
		// Alpha rises 0.8 and scale 0.7 per second of game time, and both are capped at 1.
		// Starting from On's 0.05 and 0.5, they reach the cap after about 1.19 s and 0.71 s.
		m_alpha += TimingManager.gameDeltaTime * 0.8f;
		if (m_alpha>1f)
		{
			m_alpha = 1f;
		}
		m_scale += TimingManager.gameDeltaTime * 0.7f;
		if (m_scale>1f)
		{
			m_scale = 1f;
		}
		m_meshRenderer.transform.localScale = new Vector3(m_scale,m_scale,m_scale);
	}

	public void DoImpactParticles(bool heavy)
	{
		if (m_impactParticleSystem.m_system)
		{
			// Emits one particle at the fist with zero velocity, the heavy or light size, and a
			// 0.6 s lifetime.
			m_impactParticleSystem.m_system.Emit(transform.gameObject.transform.position, Vector3.zero, (heavy) ? m_impactParticleSystem.m_sizeHeavy : m_impactParticleSystem.m_sizeLight, 0.6f, Color.white);
		}

        if (m_impactGlowStar.m_impactGlowStar)
        {
            // Clones the glow-star prefab and faces it along the current camera's rotation. It
            // then multiplies the clone's copied multiplier, for example 1 × 1.5 for a heavy hit
            // with the default fields.
            GameObject obj = Instantiate(m_impactGlowStar.m_impactGlowStar.gameObject) as GameObject;
            ImpactGlowStar glow = obj.GetComponent<ImpactGlowStar>();
            glow.transform.position = transform.gameObject.transform.position;
            glow.transform.rotation = Singleton<CameraManager>.Instance.GetCurrentCamera().transform.rotation;
            glow.enabled = true;
            obj.SetActive(true);

            if (heavy)
            {
                glow.m_scaleMultiplier *= m_impactGlowStar.m_heavyScaleMultiplier;
            }
            else
            {
                glow.m_scaleMultiplier *= m_impactGlowStar.m_lightScaleMultiplier;
            }
        }
	}
    public void EnableTrails()
    {
        if (m_trailRenderer)
        {
            m_trailRenderer.enabled = true;
        }
        if (m_trailRendererUber)
        {
            m_trailRendererUber.enabled = true;
        }
    }
    public void DisableTrails()
    {
        if (m_trailRenderer)
        {
            m_trailRenderer.enabled = false;
        }
        if (m_trailRendererUber)
        {
            m_trailRendererUber.enabled = false;
        }
    }
	/// <summary>
	/// Leaves the trails and the charge values alone; only EnableTrails and DisableTrails switch
	/// the trails.
	/// </summary>
	public void Off()
	{
		m_on = false;
		m_meshRenderer.enabled = false;
		if (m_particleSystem)
		{
			m_particleSystem.Stop();
		}
	}
}
