/*
 * Plays a foot impact effect when this object touches a collider outside its own collider
 * hierarchy, at most once per 0.25 s of game time. A hit restarts the particle hierarchy,
 * re-enables all child renderers and shakes the camera at the first qualifying contact. Update
 * pins the object to its parent's origin and initial rotation every frame.
 */
using UnityEngine;
using System.Linq;

public class WelvalioFootImpactController : MonoBehaviour {	
	private ParticleSystem m_topParticleSystem;
	private ParticleSystem[] m_allParticleSystems;
	private Collider[] m_parentColliders;
	private Quaternion m_initialRotation;
	
	private float m_timer;

    void Awake() {
        m_topParticleSystem = GetComponent<ParticleSystem>();
		m_allParticleSystems = GetComponentsInChildren<ParticleSystem>();
		m_parentColliders = GetComponentsInParent<Collider>(true);
		m_initialRotation = transform.localRotation;
    }
	
	void Start () {
	}
	
	void OnCollisionEnter(Collision collision) {
		if (m_timer > 0)
		{
			return;
		}
		
		foreach (ContactPoint point in collision.contacts)
		{
			// Colliders on this object or its parents, inactive ones included, are skipped.
			if (m_parentColliders.Contains(point.otherCollider))
			{
				continue;
			}
			
			if (m_topParticleSystem.isPlaying) {
				m_topParticleSystem.Stop(true);
			}
			
			for (int i = 0; i < m_allParticleSystems.Length; i++)
			{
				m_allParticleSystems[i].GetComponent<Renderer>().enabled = true;
			}

			transform.localPosition = Vector3.zero;
			transform.localRotation = m_initialRotation;
			
			m_topParticleSystem.Play(true);
			
			if (CameraShake.Get() != null)
			{
				CameraShake.Get().TriggerShake( 0.25f, point.point, true );
			}
			
			m_timer = 0.25f;				
			break;
		}
	}
    void Update() 
	{
		transform.localPosition = Vector3.zero;
		transform.localRotation = m_initialRotation;
	
		if (m_timer > 0)
		{
			m_timer -= TimingManager.gameDeltaTime;
		}
	}
}
