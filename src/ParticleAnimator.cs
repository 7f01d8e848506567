/*
 * Steps the attached particle system forward by TimingManager.realDeltaTime every frame, without
 * restarting it, so the effect keeps its own time instead of the usual simulation time.
 */
using UnityEngine;

public class ParticleAnimator : MonoBehaviour
{
	private ParticleSystem m_particlesystem;
	
	void Start ()
	{
		m_particlesystem = GetComponent<ParticleSystem>();
	}
	
	void Update ()
	{
		if(m_particlesystem)
		{
			m_particlesystem.Simulate(TimingManager.realDeltaTime, true, false);
		}
	}
}
