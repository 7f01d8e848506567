/*
 * Emits dust particles into a shared particle system, found by the name GlobalDust, at each
 * contact point of a collision that is fast enough.
 */
using System;
using UnityEngine;

public class CollisionDust : MonoBehaviour
{
	private ParticleSystem outputParticles;
	public float triggerVelocity = 1;
	public float numParticles = 1;
	public float startVel = 1;
	
	void Start()
	{
		outputParticles = GameObject.Find("GlobalDust").GetComponent<ParticleSystem>();
	}

	void OnCollisionEnter(Collision collision)
	{
		if(outputParticles == null)
		{
			return;
		}
		
		if(collision.relativeVelocity.magnitude < triggerVelocity)
		{
			return;
		}
		
		foreach(ContactPoint contact in collision.contacts)
		{
			int pCount = Poisson.GetPoisson(numParticles);
			// One particle struct is reused: its position is set once per contact, and each pass
			// overwrites the random fields before the struct is passed by value to Emit.
			ParticleSystem.Particle p = new ParticleSystem.Particle();
			p.position = contact.point;
			for(int i=0;i<pCount;i++)
			{
				p.angularVelocity = UnityEngine.Random.Range(-180f,180f);
				
				float lifetime = UnityEngine.Random.Range(5f, 10f);
				// Setting both lifetimes to the same value makes each particle begin at full
				// remaining life.
				p.startLifetime = lifetime;
				p.lifetime		= lifetime;
				
				p.rotation = UnityEngine.Random.Range(0f,360f);
				p.size =  UnityEngine.Random.Range(3f,5f);
				p.velocity = UnityEngine.Random.insideUnitSphere * startVel;
				p.randomSeed = (uint)UnityEngine.Random.Range(0, 1000000);
				outputParticles.Emit(p);
			}	
		}
	}
}
