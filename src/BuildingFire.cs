/*
 * Lights a fire effect at a building after a delay when triggered and puts it out after a delay
 * when frozen. Each call starts its own coroutine, and the two share m_fireActive and
 * m_fireEffectInstance, so freezing only acts once a delayed trigger has spawned the effect.
 */
using UnityEngine;
using System.Collections;

public class BuildingFire : MonoBehaviour
{
	public GameObject m_fireEffectPrefab = null;
	
	public Transform m_fireLocation = null;
	private GameObject m_fireEffectInstance = null;
	private bool m_fireActive = false;

	public float m_triggerDelayTime = 0.5f;
	public float m_freezeDelayTime = 1.0f;

	public bool fireActive
	{
		get { return m_fireActive; }
	}

	void Start()
	{ }

	void Update()
	{ }
	
	/// <summary>
	/// Runs m_triggerDelayTime after Trigger; the active check means overlapping triggers leave at
	/// most one live effect.
	/// </summary>
	IEnumerator TriggerDelayed(float delayTime)
	{
		yield return new WaitForSeconds(delayTime);
		
		if(m_fireActive == false && m_fireEffectPrefab != null && m_fireLocation != null)
		{
			
			m_fireActive = true;
			m_fireEffectInstance = Instantiate(m_fireEffectPrefab) as GameObject;
			m_fireEffectInstance.transform.parent = m_fireLocation;
			m_fireEffectInstance.transform.localPosition = Vector3.zero;
			m_fireEffectInstance.transform.localRotation = Quaternion.identity;
			m_fireEffectInstance.SetActive(true);
		}
	}
	
	
	public void Trigger(ProjectileBase projectile)
	{
		StartCoroutine(TriggerDelayed(m_triggerDelayTime));
	}
	
	IEnumerator FreezeDelayed(float delayTime)
	{
		yield return new WaitForSeconds(delayTime);
		
		if (m_fireActive == true)
		{
			ParticleSystem[] systems = m_fireEffectInstance.GetComponentsInChildren<ParticleSystem>();
			foreach (ParticleSystem ps in systems)
			{
				// stop emitting and clear remaining particles from the effect
				ps.Stop(true);
			}
			
			Light l = m_fireEffectInstance.GetComponentInChildren<Light>();
			if (l)
			{
				l.color = Color.black;
			}
			
			// schedule the effect for deletion
			Destroy(m_fireEffectInstance, 5.0f);
			
			// Cleared at once so a later trigger can start a fresh fire while the old effect plays
			// out its five-second removal.
			m_fireEffectInstance = null;
			m_fireActive = false;
		}
	}
	
	public void Freeze(IceMortar iceMortar)
	{
		StartCoroutine(FreezeDelayed(m_freezeDelayTime));
	}
}
