/*
 * Shakes the camera and replays foot dust at the foot's position whenever a collider enters its
 * trigger. The dust is a copy, made at Start, of a scene object named GoliathFootDust; if no such
 * object exists, only the shake happens.
 */
using ArabicSupport;


using UnityEngine;

public class GoliathFootCollider : MonoBehaviour {

	ParticleSystem footDustParticles;

	void Start() {
		var footDustObject = GameObject.Find("GoliathFootDust");	
		if (footDustObject) {			
			footDustObject = Instantiate(footDustObject) as GameObject;
			footDustParticles = footDustObject.GetComponentInChildren<ParticleSystem>();
			// Keep enabled... seems to work ok in a level; we activate it on load

		}
	}
	
	void OnTriggerEnter(Collider other) {

			if (CameraShake.Get() != null) {
				CameraShake.Get().TriggerShake(0.280f, gameObject.transform.position, true, 100.0f);
			}

			if (footDustParticles) {

				footDustParticles.transform.position = gameObject.transform.position;
				// Stop before Play restarts the burst even if the last one is still playing.
				footDustParticles.Stop();
				footDustParticles.Play();
			}
	}
}
