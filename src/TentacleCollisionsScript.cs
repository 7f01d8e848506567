/*
 * Reacts to this object's collisions with mesh colliders and keeps one tracking record per
 * collider from enter to exit. Each record averages the contacts, raycasts back onto the collider
 * along the mean normal, and starts, extends and ends a continuous damage decal at the hit. Enter
 * also fractures FracturableScenery and spawns a particle system that emits by speed until exit
 * destroys it. Stay and Exit index the dictionary directly, so Enter must have run for that
 * collider first.
 */
using UnityEngine;
using System.Collections.Generic;

public class TentacleCollisionsScript : MonoBehaviour
{
	/// <summary>
	/// Per-collider state: the decal handle (-1 means none is active), the latest contacts and
	/// their average, the latest decal hit and the spawned particle system.
	/// </summary>
	private class CollisionTrackingData
	{
		private int m_decalInstance = -1;
		private Collider m_collider;
		private ContactPoint[] m_points;
		
		public AveragedContactPoint m_avgPoint;
		private DecalManager.CollisionInfo m_colInfo;
		
		public ParticleSystem m_particleSystem;
		
		private float m_radius = 1.5f;
		
		private TentacleCollisionsScript m_owner;
		
		
		public CollisionTrackingData(TentacleCollisionsScript owner, Collider collider, ContactPoint[] points)
		{
			m_owner = owner;
			m_collider = collider;
			m_colInfo = null;
			
			m_points = points;
			foreach (ContactPoint point in points)
			{
				if (!point.thisCollider.transform.IsChildOf(collider.transform))
				{
				}
			}
				
			m_avgPoint = new AveragedContactPoint(points);
			
			RaycastHit hit;
			Vector3 raydir = m_avgPoint.GetAveragedNorm();
			// The ray starts half a unit out along the averaged normal and points back at the
			// surface, so a hit within m_radius lies in the contact area. Normals that sum to zero
			// normalize to zero, fail the 0.01 squared-length test, and skip the raycast.
			Ray ray = new Ray(m_avgPoint.GetAveragedPoint() + raydir * 0.5f, -raydir);
			
			if (raydir.sqrMagnitude > 0.01f && collider.Raycast(ray, out hit, m_radius))
			{
				int triIndex = hit.triangleIndex;			
				m_colInfo = new DecalManager.CollisionInfo(hit);
				
				// Without a DecalManager no decal starts and the handle stays -1.
				if (DecalManager.Get())
				{
					m_decalInstance = DecalManager.Get().StartContinuousDecal(DecalManager.DecalTypeId.kDecalTypeDamageContinuous, m_colInfo, m_radius, m_radius*0.5f, -1);
				}			
			}
			else 
			{
				m_decalInstance = -1;
			}
		}
		
		public void Update(ContactPoint[] points, bool ending)
		{
			m_points = points;
			foreach (ContactPoint point in points)
			{
				if (!point.thisCollider.transform.IsChildOf(m_collider.transform))
				{
				}
			}
			
			m_avgPoint.Update(points);
			
			RaycastHit hit;
			Vector3 raydir = m_avgPoint.GetAveragedNorm();
			Ray ray = new Ray(m_avgPoint.GetAveragedPoint() + raydir * 0.5f, -raydir);
			
			// On exit the decal closes with this frame's hit, or with the previous hit info if
			// this raycast misses. The handle then resets to -1.
			if (ending)
			{	
				if (raydir.sqrMagnitude >= 0.01f && m_collider.Raycast(ray, out hit, m_radius))
				{
					int triIndex = hit.triangleIndex;			
					m_colInfo = new DecalManager.CollisionInfo(hit);
				}
				
				if (m_decalInstance >= 0)
				{
					DecalManager.Get().EndContinuousDecal(m_decalInstance, m_colInfo);
				}
				m_decalInstance = -1;
			}
			else 
			{
				// While the contact lasts, a live decal is extended to the new hit. If none is
				// active, as after a missed first raycast, one starts now.
				if (raydir.sqrMagnitude >= 0.01f && m_collider.Raycast(ray, out hit, m_radius))
				{
					int triIndex = hit.triangleIndex;			
					m_colInfo = new DecalManager.CollisionInfo(hit);
					
					if (m_decalInstance >= 0)
					{
						DecalManager.Get().UpdateContinuousDecal(m_decalInstance, m_colInfo);
					}
					else if (DecalManager.Get())
					{
						m_decalInstance = DecalManager.Get().StartContinuousDecal(DecalManager.DecalTypeId.kDecalTypeDamageContinuous, m_colInfo, m_radius, m_radius*0.5f, -1);
					}	
				}
			}
		}
	}
	

	Dictionary<Collider, CollisionTrackingData> m_collisionTrackingData = new Dictionary<Collider, CollisionTrackingData>(16);
	
	
	
	public ParticleSystem m_wallImpactParticleSystem;
	private GameObject m_particleKillPlane;
	
	private Transform m_parentTransform;
	
	private VelocityTracker m_velocityTracker;
    private bool m_warnedAboutMissingVelTracker;
	
	void Start()
	{	
		GameObject rootObject = RuntimeObjects.GetRootObject();
	
	
        if ( rootObject )
        {
		    m_parentTransform = rootObject.transform;
        }
		
		GameObject killPlane = GameObject.Find( "ParticleKillPlane" );
		if ( killPlane )
		{
			m_particleKillPlane = killPlane;
		}
		
		m_velocityTracker = GetComponent(typeof(VelocityTracker)) as VelocityTracker;
	}
	void Update() 
	{
		
	}
		
	/// <summary>
	/// Returns true only when the collider's runtime type is MeshCollider or a base type of it, so
	/// box, sphere and capsule colliders are ignored. A null or destroyed collider is rejected
	/// first.
	/// </summary>
	bool IsSupportedCollision(Collider collider)
	{
		if (!collider)
		{
			return false;			
		}

		if (!collider.GetType().IsAssignableFrom(typeof(MeshCollider)))
		{
			return false;
		}

		return true;
	}
	
	void OnCollisionEnter(Collision collisionInfo)
	{
		if (!IsSupportedCollision(collisionInfo.collider))
		{
			return;
		}
		
       
		
		CollisionTrackingData newTrackingData = new CollisionTrackingData(this, collisionInfo.collider, collisionInfo.contacts);

		// Any leftover record for this collider is replaced so that Add does not throw on a
		// duplicate key.
		if (m_collisionTrackingData.ContainsKey(collisionInfo.collider))
		{
			m_collisionTrackingData.Remove(collisionInfo.collider);
		}
		
		m_collisionTrackingData.Add(collisionInfo.collider, newTrackingData);
		
		// Speed defaults to 10 when there is no VelocityTracker, and the warning is logged once
		// per script instance.
		float velval = 10.0f;
		if (m_velocityTracker)
		{
			velval = m_velocityTracker.velocity.magnitude;
		}
		else if (!m_warnedAboutMissingVelTracker)
		{
            m_warnedAboutMissingVelTracker = true;
			Starship.Log(this.name + " cannot find a velocity tracker! particle reactions might be wrong.");
		}
		
		
		FracturableScenery fractureable = collisionInfo.collider.gameObject.GetComponent<FracturableScenery>();
		if (fractureable && fractureable.gameObject.activeSelf)
		{
		    fractureable.ReplaceStaticMeshWithFractured(Vector3.zero, false);
		}

		// The count is 4·speed/20, truncated and capped at 4: speed 10 gives 2, speed 4 gives 0,
		// and speed 30 gives 4.
		int numParticles = Mathf.Min(4, (int)(4*(velval/20)));
		
		// The system is cloned at the averaged point. A 0-degree AngleAxis is the identity
		// rotation, so the normal does not orient it.
		newTrackingData.m_particleSystem = Instantiate(m_wallImpactParticleSystem, newTrackingData.m_avgPoint.GetAveragedPoint(), Quaternion.AngleAxis(0.0f, newTrackingData.m_avgPoint.GetAveragedNorm())) as ParticleSystem;
		ParticleKillerScript particleKiller = newTrackingData.m_particleSystem.GetComponent<ParticleKillerScript>();
		if (particleKiller && m_particleKillPlane)
		{
			particleKiller.m_killPlane = m_particleKillPlane;
		}
		
		newTrackingData.m_particleSystem.transform.parent = m_parentTransform;
		newTrackingData.m_particleSystem.name = "particles : " + this.gameObject.transform.name + ", " + collisionInfo.collider.gameObject.name;
		
		newTrackingData.m_particleSystem.GetComponent<Renderer>().useLightProbes = true;
		
		
		
		newTrackingData.m_particleSystem.Emit(numParticles);
         }
	
	void OnCollisionStay(Collision collisionInfo)
	{
		if (!IsSupportedCollision(collisionInfo.collider))
		{
			return;
		}
		
		// The dictionary indexer throws if OnCollisionEnter left no record for this collider.
		CollisionTrackingData collisionInformation = m_collisionTrackingData[collisionInfo.collider];
		

	
		collisionInformation.Update(collisionInfo.contacts, false);

				
		if (collisionInformation.m_particleSystem)
		{
			// The particles follow the moving contact average and keep emitting with the same 0 to
			// 4 formula.
			collisionInformation.m_particleSystem.transform.position = collisionInformation.m_avgPoint.GetAveragedPoint();
			collisionInformation.m_particleSystem.transform.rotation = Quaternion.AngleAxis(0.0f, collisionInformation.m_avgPoint.GetAveragedNorm());		
			
			float velval = 10f;
			if (m_velocityTracker)
			{
				velval = m_velocityTracker.velocity.magnitude;
			}
						
			int numParticles = Mathf.Min(4,(int)(4*(velval/20)));
			collisionInformation.m_particleSystem.Emit(numParticles);
		}

	}
	
	void OnCollisionExit(Collision collisionInfo)
	{
		if (!IsSupportedCollision(collisionInfo.collider))
		{
			return;
		}
		
		CollisionTrackingData collisionInformation = m_collisionTrackingData[collisionInfo.collider];
		
		collisionInformation.Update(collisionInfo.contacts, true);

		if (collisionInformation.m_particleSystem)
		{
			// The system is removed five seconds later, so particles already emitted stay visible
			// until then.
			Destroy(collisionInformation.m_particleSystem.gameObject, 5.0f);
		}
		
		m_collisionTrackingData.Remove(collisionInfo.collider);
	}
}
