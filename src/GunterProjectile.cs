/*
 * A tracking projectile that flies with gravity off and turns gravity on when it registers an
 * impact while not yet collided, so it falls after the hit.
 */
using UnityEngine;

public class GunterProjectile : TrackingProjectile
{
	protected override void OnCreate()
	{
		// Done before base.OnCreate, so base setup runs with gravity already off.
		m_rigidBody.useGravity = false;
		
		base.OnCreate();
	}
	
	protected override void OnStart()
	{
		base.OnStart();
	}
	
	protected override void OnLateUpdate()
	{
		base.OnLateUpdate();
	}
	
	protected override void OnUpdate()
	{
		// track our target
		base.OnUpdate();
	}
	
	
	protected override void OnProjectileImpacted( Collider hitCollider, Vector3 worldPoint, Vector3 normal )
	{
		if( !m_hasCollided )
		{
			m_rigidBody.useGravity = true;
			base.OnProjectileImpacted(hitCollider,worldPoint,normal);
		}
	}
}
