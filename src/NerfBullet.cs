/*
 * Passes each lifecycle step straight to TrackingProjectile. Impacts reach the base handler only
 * until the projectile has collided, so later hits do nothing.
 */
using UnityEngine;

public class NerfBullet : TrackingProjectile
{

	protected override void OnCreate()
	{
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
		base.OnUpdate();
	}
	
	protected override void OnProjectileImpacted(Collider hitCollider, Vector3 worldPoint, Vector3 normal)
	{
		if( !m_hasCollided )
		{
			base.OnProjectileImpacted(hitCollider, worldPoint, normal);
		}
	}
}
