using UnityEngine;

public class Ballistics
{
	public static void CalcBallisticVelocityVector(Vector3 source, Vector3 target, float idealAngle, out Vector3 velocity, out float flightTime)
	{
		Vector3 direction = target - source;           // Get target direction.
		float vertical = direction.y;                    // Get Y component
		direction.y = 0.0f;                              // Remove Y component
		float horizontal = direction.magnitude;          // get magnitude
		
		// This is our bias angle to allow the missile to travel forwards once launched.
		float piOver12 = 0.261799387799149f; // Caching PI divided by 12.
		// Adding π/12 (15°) raises the launch angle above the straight line to the target so the
		// shot arcs. If horizontal is zero the division gives ±infinity and Atan returns ±π/2.
		float lineAngle = Mathf.Atan(vertical/horizontal);
		float elevationAngle = Mathf.Clamp( Mathf.Min( lineAngle + piOver12, ( lineAngle + Mathf.PI * 0.5f ) * 0.5f ), 0f, 3.14159265f);                    // Calculate the angle, kept below vertical.
		
		// Ensure that the elevation angle lies at least over the desired minimum angle.
		idealAngle *= Mathf.Deg2Rad;
		if (elevationAngle < idealAngle)
		{
			elevationAngle = idealAngle;
		}
		
		// Cache the gravity to ensure we apply the same gravity to our calculations as the physics system.
		float gravity = Physics.gravity.magnitude; // Caching gravity.
		
		// Calculate the general ballistic formula.
		float doubleElevation = 2 * elevationAngle;
		float sinDoubleElevation = Mathf.Sin(doubleElevation);
		float cosElevation = Mathf.Cos(elevationAngle);
		float temp = horizontal * horizontal * gravity;
		float temp2 = horizontal * sinDoubleElevation + 2 * -vertical * cosElevation * cosElevation;
		
		// Calculate the magnitude it will need to be at to go the distance required.
		float velocityRoot = Mathf.Sqrt( temp / temp2 );
		// Finish up by grabbing the direction of the missile and creating a new velocity vector.
		direction.y = horizontal * Mathf.Tan( elevationAngle );
		direction.Normalize();
		velocity = velocityRoot * direction;	
		
		// Calc flight time
		flightTime = horizontal / ( velocityRoot * cosElevation );
		
	}
}
public class MortarProjectile : MortarBase
{
	public delegate void OnThrow( MortarProjectile mortar, out Vector3 velocity, out float timeToImpact, out Vector3 target );
	
	public OnThrow 			m_onThrowHandler = null;
	public float			m_modelHideDelay = 0.0f;
	
	private Vector3			m_lastTargetPosition;
	public float			m_throwAngle = 55.0f;
	public float			m_maxTravelLife = 6.0f;
	
	
	public Vector3 lastTargetPosition
	{
		get {
			return m_lastTargetPosition;
		}
	}

	protected override void OnCreate()
	{
		base.OnCreate();		

		if( target != null )
		{
			m_lastTargetPosition = target.position;
		}
	}
	
	public override void ReleaseFromAttachment( bool showCatchSprite = true )
	{
		Vector3 velocity = Vector3.zero;
		float timeToImpact = 0.0f;
		
		// A custom handler supplies the velocity and the target; otherwise the arc is aimed at the
		// last tracked target position.
		if( m_onThrowHandler != null )
		{
			m_onThrowHandler( this, out velocity, out timeToImpact, out m_TargetPosition );
		}
		else
		{
			Ballistics.CalcBallisticVelocityVector( muzzle.position, m_lastTargetPosition, m_throwAngle, out velocity, out timeToImpact );
			m_TargetPosition = m_lastTargetPosition;
		}
		
		ThrowMortar( velocity, m_ignoreColliders, target, showCatchSprite );
	}
	
	protected override void OnUpdate()
	{
		base.OnUpdate();
		// Updating each frame means the fallback throw still has the target's last known spot
		// after the target is gone.
		if( target != null )
		{
			m_lastTargetPosition = target.position;
		}
	}

	protected override void OnProjectileImpacted( Collider hitCollider, Vector3 worldPoint, Vector3 normal )
	{
		base.OnProjectileImpacted(hitCollider,worldPoint,normal);

	}
	public override void DestroyProjectile(bool onlyIfAttached)
	{        
		// This reduces to detonating unless onlyIfAttached is set and the mortar is not attached.
		if( (onlyIfAttached && IsAttached()) || (!onlyIfAttached) )
		{
			Detonate();
		}
		base.DestroyProjectile (onlyIfAttached);
	} 
}
