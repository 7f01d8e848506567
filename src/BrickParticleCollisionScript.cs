/*
 * Reads the collision events of this object's particle system against the object it hit. The event
 * buffer is replaced with a larger one whenever the system reports more events than it holds.
 */
using UnityEngine;

public class BrickParticleCollisionScript : MonoBehaviour
{
	ParticleSystem.CollisionEvent[] collisionEvents = new ParticleSystem.CollisionEvent[16];
	void Start() 
	{
		
	}
	
	void OnParticleCollision(GameObject other) 
	{
		ParticleSystem part = GetComponent<ParticleSystem>();
		int numCollisionEvents = part.safeCollisionEventSize;
		if (collisionEvents.Length < numCollisionEvents) {
			collisionEvents = new ParticleSystem.CollisionEvent[numCollisionEvents];
		}

		int safeLength = part.GetCollisionEvents(other, collisionEvents);
		for (int i = 0; i < safeLength; i++)
		{
		}
	}
}
