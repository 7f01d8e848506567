/*
 * Drives one physics chunk of fractured scenery. It clones a dust effect under itself, and on
 * Activate it reparents, starts with heavy drag that eases toward a target, and after 10 to 15
 * seconds either destroys itself or freezes its rigidbody. Dust bursts once on Start and again on
 * hard impacts, rate-limited by a timer.
 */
using UnityEngine;

public class FracturedSceneryChunk : MonoBehaviour
{
	private ParticleSystem m_dustParticles;

	private float m_timeSinceEmit;

	private Rigidbody m_rb;

	private float m_targetDrag;

	private float m_drag;

	private float m_dragRecoverDelay;

	private bool m_doFractureParticles = true;

	public void InstantiateParticles()
	{
		if (m_dustParticles == null && (bool)Singleton<FractureManager>.Instance && (bool)Singleton<FractureManager>.Instance.m_dustParticlesPrefab)
		{
			GameObject gameObject = Object.Instantiate(Singleton<FractureManager>.Instance.m_dustParticlesPrefab.gameObject) as GameObject;
			gameObject.name = "fracture dust : " + base.name;
			gameObject.transform.parent = base.transform;
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localRotation = Quaternion.identity;
			m_dustParticles = gameObject.GetComponent<ParticleSystem>();
			m_dustParticles.Stop(true);
			gameObject.SetActive(true);
		}
	}

	private void Start()
	{
		if ((bool)m_dustParticles && m_doFractureParticles)
		{
			m_dustParticles.Emit(1);
			m_timeSinceEmit = 0f;
		}
	}

	public void Activate(Transform parentTransform, float drag, bool doFractureParticles, Vector3 impactOrigin = default(Vector3), bool useImpactOrigin = false, bool destroyRandomly = true)
	{
		m_doFractureParticles = doFractureParticles;
		base.gameObject.SetActive(true);
		base.transform.parent = parentTransform;
		m_rb = base.GetComponentInChildren<Rigidbody>();
		m_targetDrag = drag;
		if (useImpactOrigin)
		{
			// Chunks farther from the impact start with more drag and wait longer before easing; 5
			// units away gives drag 40 and a 0.5 s delay, capped at 150 and 1.33 s.
			Vector3 vector = base.transform.position - impactOrigin;
			m_drag = Mathf.Clamp(vector.magnitude * 8f, 0f, 150f);
			m_dragRecoverDelay = Mathf.Clamp(vector.magnitude * 0.1f, 0f, 1.33f);
		}
		else
		{
			m_drag = 20f;
			m_dragRecoverDelay = 0f;
		}
		if ((bool)m_rb)
		{
			m_rb.drag = m_drag;
		}
		// The non-destroying branch keeps the chunk in the scene but makes its rigidbody
		// kinematic, which also stops Update from writing drag.
		if (destroyRandomly)
		{
			Object.Destroy(base.gameObject, Random.Range(10f, 15f));
		}
		else
		{
			Invoke("SleepChunk", Random.Range(10f, 15f));
		}
	}

	private void SleepChunk()
	{
		if ((bool)m_rb)
		{
			m_rb.isKinematic = true;
			m_rb.Sleep();
		}
	}

	private void Update()
	{
		m_timeSinceEmit += TimingManager.gameDeltaTime;
		if (m_dragRecoverDelay <= 0f)
		{
			// Each frame closes a quarter of the remaining gap, so drag 40 heading toward 0.5
			// drops to about 30.1 after one frame; the rate is per frame, not per second.
			m_drag += (m_targetDrag - m_drag) * 0.25f;
		}
		else
		{
			m_dragRecoverDelay -= TimingManager.gameDeltaTime;
		}
		if ((bool)m_rb && !m_rb.isKinematic)
		{
			m_rb.WakeUp();
			m_rb.drag = m_drag;
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		// Emits at most one puff per 0.75 s, and only for impacts faster than 1.5 units per second
		// (2.25 is that speed squared).
		if (m_timeSinceEmit > 0.75f && collision.relativeVelocity.sqrMagnitude > 2.25f && (bool)m_dustParticles && m_doFractureParticles)
		{
			m_dustParticles.Emit(1);
			m_timeSinceEmit = 0f;
		}
	}
}
