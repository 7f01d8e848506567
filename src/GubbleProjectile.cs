/*
 * A tracking projectile with raycast use switched off; an impact while it has not yet collided
 * shakes the camera at the hit point, then runs the base impact logic.
 */
using UnityEngine;

public class GubbleProjectile : TrackingProjectile
{

	protected override void OnCreate()
	{
		// Set before base.OnCreate runs, so any read of it there sees false.
		m_usesRaycast 	= 	false;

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
			if( CameraShake.Get() != null )
				CameraShake.Get().TriggerShake( 0.4f, worldPoint, true );
			base.OnProjectileImpacted( hitCollider, worldPoint, normal );
		}
	}
}
