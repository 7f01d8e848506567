/*
 * A projectile that flies along a heading and steers toward its target. OnCreate places it at the
 * muzzle, picks a random aim offset and sets the first heading, either toward the offset aim point
 * or along the muzzle. Each OnLateUpdate before a collision moves it forward, can carry it along
 * with the motion of its source and target, and turns it toward the target at a limited rate while
 * the target stays inside a cone. Leaving the cone releases the target. On detonation it spawns
 * pooled particles and a sound, attached to the hit object when the projectile moves with the
 * target.
 */
using UnityEngine;

public class TrackingProjectile : ProjectileBase {

	public enum LaunchMode
	{
		DirectlyAtTarget,
		MuzzleDirection
	}

	public AnimationCurve m_speedMultiplierCurve;
	Quaternion m_rotationAlignmentQuat;

	public LaunchMode m_launchMode = LaunchMode.DirectlyAtTarget; 
	public float m_velocity = 0.5f;
	public Vector3 m_rotationAlignment = new Vector3(0,90,0);
	public float m_aimInaccuracy = 0.3f;
	public float m_trackingDelayTime = 0f;
	public float m_trackingPowerUpTime = 0f;
	public float m_trackingDegreesPerSecond = 720.0f; // Less than 180 and projectiles might go past each other rather than track
	public float m_trackingRangeDegrees = 45.0f;
	
	public bool m_moveRelativeToSource = false;
	public bool m_moveRelativeToTarget = false;
	Vector3 m_lastSourceRelativePos;
	Vector3 m_lastTargetRelativePos;

	protected Vector3  m_direction;
	Quaternion m_directionQuaternion;
	
	Transform m_relativeMovementSource = null;
	Transform m_relativeMovementTarget = null;
	
	Vector3 m_targetOffset = Vector3.zero;
	bool m_firstFrame = true;
	
	protected override void OnAwake()
	{
		base.OnAwake ();
		
		if (m_speedMultiplierCurve != null)
		{
			// A curve with no keys is dropped so that OnLateUpdate skips it and uses the plain
			// velocity.
			if (m_speedMultiplierCurve.keys.Length == 0)
			{
				m_speedMultiplierCurve = null;
			}
		}
	}
	
	protected override void OnCreate()
	{
		m_firstFrame = true;
		
		// Raycast projectiles turn off their collider and become kinematic; the others keep a live
		// collider and a non-kinematic body.
		m_collider.enabled = !m_usesRaycast;
		m_rigidBody.isKinematic = m_usesRaycast;
		
		// The alignment only affects the visible model: the default (0,90,0) turns it 90 degrees
		// about Y from the travel direction.
		m_rotationAlignmentQuat = Quaternion.Euler(m_rotationAlignment);
		
		transform.position = muzzle.position;
		
		SetRelativeMovementSource(m_attacker ? m_attacker.transform : null);
		
		// A ProjectileTarget on the target can name a different transform whose motion the
		// projectile follows.
		Transform rmt = target;
		ProjectileTarget pt = target.GetComponent< ProjectileTarget >();
		if ( pt && pt.m_relativeMovementTarget != null )
		{
			rmt = pt.m_relativeMovementTarget;
		}
		SetRelativeMovementTarget( rmt );
		
		// Each axis gets its own offset in [-m_aimInaccuracy, m_aimInaccuracy], so with 0.3 the
		// aim point falls in a cube 0.6 wide around the target.
		m_targetOffset = new Vector3(
			Random.Range(-m_aimInaccuracy, m_aimInaccuracy),
			Random.Range(-m_aimInaccuracy, m_aimInaccuracy),
			Random.Range(-m_aimInaccuracy, m_aimInaccuracy)
			);
	
		if (m_launchMode == LaunchMode.MuzzleDirection && muzzle != null)
		{
			m_direction = muzzle.forward;
		}
		else
		{
			m_direction = (target.position + m_targetOffset - muzzle.position);
			m_direction = m_direction.normalized;
		}
		
		// m_directionQuaternion keeps the heading without the alignment, and steering works on
		// that; the alignment is added only to transform.rotation.
		m_directionQuaternion = Quaternion.LookRotation(m_direction);
		transform.rotation = Quaternion.LookRotation(m_direction) * m_rotationAlignmentQuat;

		
		base.OnCreate();
	}
	
	/// <summary>
	/// Stores the source's current position (the given transform, else the attacker's) as the
	/// starting point for the per-frame movement deltas.
	/// </summary>
	public void SetRelativeMovementSource( Transform relativeMovementSource )
	{
		m_relativeMovementSource = relativeMovementSource;
		
		Transform relTransformSource = (m_attacker ? m_attacker.transform : null);
		if ( m_relativeMovementSource != null )
		{
			relTransformSource = m_relativeMovementSource;
		}
		if ( relTransformSource )
		{
			m_lastSourceRelativePos = relTransformSource.position;
		}
	}
	
	/// <summary>
	/// Same as the source version, but falls back to target and stores the target-side starting
	/// point.
	/// </summary>
	void SetRelativeMovementTarget( Transform relativeMovementTarget )
	{
		m_relativeMovementTarget = relativeMovementTarget;
		
		Transform relTransformTarget = target;
		if ( m_relativeMovementTarget != null )
		{
			relTransformTarget = m_relativeMovementTarget;
		}
		
		if ( relTransformTarget )
		{
			m_lastTargetRelativePos = relTransformTarget.position;
		}		
	}
	
	
	
	protected override void OnLateUpdate()
	{
		
		if (!m_hasCollided)
		{
			
			float effectiveVelocity = m_velocity;
			if (m_speedMultiplierCurve != null)
			{
				// Sampled at m_duration, so the speed can change over the projectile's life.
				effectiveVelocity *= m_speedMultiplierCurve.Evaluate(m_duration);
			}
			
			// The first update doesn't move, so the projectile shows once at the muzzle. The
			// factor 60 makes m_velocity a distance per 1/60 s: 0.5 at 60 fps moves 0.5 a frame,
			// or 30 units a second.
			if (!m_firstFrame)
				transform.position +=  m_direction * effectiveVelocity * TimingManager.gameDeltaTime * 60.0f;
			else
			{
				m_firstFrame = false;
			}
			
			Transform relTransformSource = (m_attacker ? m_attacker.transform : null);
			if ( m_relativeMovementSource != null )
			{
				relTransformSource = m_relativeMovementSource;
			}
			
			bool moveRelativeToSource = m_moveRelativeToSource && (relTransformSource != null);
			
			Transform relTransformTarget = target;
			if ( m_relativeMovementTarget != null )
			{
				relTransformTarget = m_relativeMovementTarget;
			}
			
			bool moveRelativeToTarget = m_moveRelativeToTarget && (relTransformTarget != null);
			
			if (moveRelativeToSource && moveRelativeToTarget)
			{
				Vector3 diffSource = transform.position - relTransformSource.position;
				Vector3 diffTarget = transform.position - relTransformTarget.position;
				
				float magSource = diffSource.magnitude;
				float magTarget = diffTarget.magnitude;
				
				// Blends source and target motion by distance. With e =
				// magSource/(magSource+magTarget), the target weight is 1-(1-e)^2. For example, 1
				// from the source and 3 from the target gives e = 0.25, (0.75)^2 = 0.5625, a
				// target weight of 0.4375 and a source weight of 0.5625.
				float effectiveness = magSource / (magSource + magTarget);
				effectiveness = 1 - effectiveness;
				effectiveness = effectiveness * effectiveness;
				effectiveness = 1- effectiveness;
				
				// Each reference's movement since the last frame is applied by its weight, and the
				// stored positions are then updated so the same movement isn't added twice.
				diffSource = relTransformSource.position - m_lastSourceRelativePos;
				diffTarget = relTransformTarget.position - m_lastTargetRelativePos;
				
				transform.position += (1-effectiveness) * diffSource;
				transform.position += effectiveness * diffTarget;
				
				m_lastSourceRelativePos = relTransformSource.position;
				m_lastTargetRelativePos = relTransformTarget.position;
			}
			else if (moveRelativeToSource)
			{
				transform.position += relTransformSource.position - m_lastSourceRelativePos;
				m_lastSourceRelativePos = relTransformSource.position;
			}
			else if (moveRelativeToTarget)
			{
				transform.position += relTransformTarget.position - m_lastTargetRelativePos;
				m_lastTargetRelativePos = relTransformTarget.position;
			}
			
			if (!m_lostTracking)
			{
				// If the target has gone, tracking stops.
				if (target == null)
				{
					m_lostTracking = true;
				}
				else if (m_activeTime > m_trackingDelayTime)
				{ 
					// no tracking until after the start delay time
					Vector3 diffRaw = (target.position + m_targetOffset - transform.position);
					Vector3 diff = diffRaw.normalized;
					
					float dot = Vector3.Dot(diff, m_direction);
					// The angle in degrees between the heading and the direction to the aim point.
					// Clamping keeps Acos defined when rounding pushes the dot product just past
					// ±1.
					float angle = Mathf.Acos(Mathf.Clamp(dot,-1, 1)) * 57.29578f;
					
					
					// Outside the m_trackingRangeDegrees cone the projectile lets go of its target
					// and keeps flying straight.
					if (angle < m_trackingRangeDegrees)
					{
						if (m_trackingDegreesPerSecond < 0)
						{
							// A negative turn rate snaps the heading straight at the aim point.
							m_directionQuaternion = Quaternion.LookRotation(diff);
						}
						else
						{
							// The turn rate ramps up linearly over m_trackingPowerUpTime after the
							// delay. With a delay of 0.2, a power-up of 0.4 and an active time of
							// 0.4, the power is 0.5, so at 720°/s and a delta of 1/60 it turns at
							// most 6° this frame.
							float trackingPower = Mathf.Clamp01((m_activeTime - m_trackingDelayTime) / m_trackingPowerUpTime);
							m_directionQuaternion = Quaternion.RotateTowards( m_directionQuaternion, 
																			Quaternion.LookRotation(diff), 
																			((TimingManager.gameDeltaTime * m_trackingDegreesPerSecond) * trackingPower));

						}
						
						// The heading vector is taken from the quaternion so that the two stay in
						// step.
						m_direction = m_directionQuaternion * Vector3.forward;

					}
					else
					{
						ReleaseTarget();
						m_lostTracking = true;
					}			
				}
			}
			
			// always face the way we're going!
			transform.rotation = m_directionQuaternion * m_rotationAlignmentQuat;
			
		}
		
		base.OnLateUpdate();
	}
	
	protected override void DoDetonateParticles( GameObject hitGameObject )
	{
		// Effects default to the projectile's own position under the runtime root.
		Transform effectsAttachTransform = transform;
		Transform effectsTransformParent = RuntimeObjects.GetRootObject().transform;
		bool sfxFollow = false;
		if (hitGameObject != null && m_moveRelativeToTarget)
		{
			// If the ground is moving and the projectile just hit it,
			// make sure the SFX and VFX also move with the thing.
			// But make sure not to do this with other projectiles,
			// which causes infinitely recursive crashes.
			bool isProjectile = null != hitGameObject.GetComponentInParent < ProjectileBase >();
			if ( !isProjectile )
			{
				effectsTransformParent = hitGameObject.transform;
				effectsAttachTransform = hitGameObject.transform;
				sfxFollow = true;
			}
		}
		
		// Particles need a prefab, medium particle quality and an existing effects pool; the sound
		// below plays either way.
		if (m_detonateParticlesPrefab != null && QualityDetection.enableMediumParticles && Singleton< EffectsPrefabPool >.Exists())
		{
			GameObject particles = Singleton<EffectsPrefabPool>.Instance.GetInstance( m_detonateParticlesPrefab.gameObject );
			if ( particles != null )
			{
				particles.SetActive( true );
				// The particle instance goes back to the pool after 2 seconds.
				Singleton<EffectsPrefabPool>.Instance.ReturnInstanceDelayed(particles, 2.0f);
				particles.transform.position = transform.position;
				particles.transform.parent = effectsTransformParent;
				ParticleSystem particleSystem = particles.GetComponent<ParticleSystem>();
				if (particleSystem != null)
				{
					particleSystem.Play();
				}		
			}
		}
		
		Singleton<SoundEffectManager>.Instance.PlayRandomClip(m_explodeSFXNames, 1.0f, false, effectsAttachTransform, sfxFollow );
	}
	
	
}
