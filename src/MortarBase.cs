using UnityEngine;

/// <summary>
/// Thrown mortar: held kinematic with its collider off until thrown, then detonates on impact, on
/// lifetime expiry, during a hero path attack, or when the hero gets behind its target bad guy.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class MortarBase : ProjectileBase
{
	// Animation for animating on the player before the throw
	protected Animation m_anim = null;
	protected Renderer m_renderer = null;
	private Transform m_originalParent = null;
	
	/// <summary>
	/// World units for the OverlapSphere in DamageBadGuysInRadius.
	/// </summary>
	public float m_detonationRadius = 5.0f;
	
	// This is used instead of the target layer mask (too big for custom data fields: see BasePlatformRunnerGame.GetTargetLayerMask())
	protected int m_targetLayerMask = -1;
	
	// How long the mortar will live after being thrown before detonating without it hitting anything
	public float m_lifeTime = -1.0f;
	
	// Our current life time
	private float m_seconds = 0;
	
	// How much bonus we get for killing a bad guy with a mortar
	public int m_hitMortarBonus = 5;
	
	// Holds a particle prefab for when the mortar is instantiated
	public ParticleSystem m_trailParticleSystemPrefab = null;
	
	// Will have the particle prefab as a child of it
	public Transform m_trailParticleSystemAnchor = null;
	
	// Used to hold a reference to the particle system
	private ParticleSystem m_trailParticleSystem = null;	
	
	// Used to limit damage from the mortar to the player by bullets
	public bool dontKillPlayer
	{
		get { return m_dontKillPlayer; }
		set { m_dontKillPlayer = value; }
	}
	private bool m_dontKillPlayer = false;
	
	// Used for proper dynamic orb bonusing
	int m_numBadGuysKilled = 0;
	/// <summary>
	/// Counted but never read in this class; only kills feed the overkill bonus.
	/// </summary>
	int m_numBadGuysHit = 0;
	
	/// <summary>
	/// Orbs to award for this detonation; zeroed at the start of Detonate so kills reported during
	/// it are the only contributors.
	/// </summary>
	int m_bonusCount = 0;

	public void HitBadGuy()
	{
		m_numBadGuysHit++;
	}
	
	/// <summary>
	/// Expected to be called by a bad guy while it handles OnNearbyMortar, so the kill count is
	/// current before the overkill switch runs.
	/// </summary>
	public void KilledBadGuy(BadGuy bg)
	{
		m_numBadGuysKilled++;
		m_bonusCount += bg.m_numberOfBonusOrbsForMortar;
	}

	protected override void OnAwake()
	{
		// Must be set before base.OnAwake so the base starts the projectile attached.
		m_startAttached = true;
		base.OnAwake();
		
		// Remembered so ThrowMortar can restore the parent after HoldMortar moved it under the
		// hold transform.
		m_originalParent = transform.parent;
		
		// Setup the missile's member variables by finding them
		m_anim = GetComponentInChildren<Animation>();
		m_renderer = GetComponentInChildren<Renderer>();
		
		// Setup the rigid body not to
		// collide with the world until we throw it
		if (m_rigidBody)    
			m_rigidBody.isKinematic = true;
		
		// Turn off the collider until we throw the mortar
		if (m_collider)    
			m_collider.enabled = false;	
		
		// Instantiate the Particle System Prefab if it exists. Then attach it to the anchor
		if (m_trailParticleSystemPrefab != null && m_trailParticleSystemAnchor != null && QualityDetection.enableMediumParticles)
		{
			// Only created once per instance; pooled reuse toggles the same system rather than
			// instantiating again.
			GameObject go = Instantiate(m_trailParticleSystemPrefab.gameObject) as GameObject;
			go.SetActive(false);
			go.transform.parent = m_trailParticleSystemAnchor;
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			m_trailParticleSystem = go.GetComponent<ParticleSystem>();
			
			// Explicitly stop it for now
			m_trailParticleSystem.Stop();
		}
		
		// Get the layer mask
		m_targetLayerMask = (1 << LayerMask.NameToLayer("PickingAndWeaponCollision"));
	}

	public void HoldMortar( Transform holdTransform )
	{
		transform.parent = holdTransform;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		
		m_hasDetonated = false;
		m_rigidBody.isKinematic = true;
		
		if(m_collider)
			m_collider.enabled = false;
	}

	
	public void EnableTrail()
	{
		// Show the trail particle
		if( m_trailParticleSystem )
		{
			// A trail re-enabled within 1.5 s of a detonation must not be hidden by the pending
			// ClearTrail.
			CancelInvoke ("ClearTrail");
			m_trailParticleSystem.gameObject.SetActive(true);
			m_trailParticleSystem.Play();
		}
	}
	
	public void ThrowMortar( Vector3 velocity, Collider[] ignoreColliders, Transform targetTransform = null, bool showCatchSprite = true /*default */ )
	{	
		SetTarget( targetTransform );

		// Unparenting first keeps the mortar from moving with the hold transform once physics
		// takes over.
		transform.parent = m_originalParent;
		m_hasDetonated = false;
		m_rigidBody.isKinematic = false;

		// Stop the flying animation
		if( m_anim )
		{
			m_anim.Stop();
		}

		if( m_collider != null )
		{
			// Bring the collider back
			m_collider.enabled = true;

			// Ignore the colliders that are
			// important to us
			foreach (Collider collider in ignoreColliders ?? new Collider[0])
			{
				if (collider.enabled)
				{
					Physics.IgnoreCollision(collider, m_collider, true);
				}
			}
		}
		
		// Throw, and spin!
		m_rigidBody.AddForce(velocity, ForceMode.VelocityChange);
		// Torque is random per axis in [-10, 10] so each throw spins differently.
		m_rigidBody.AddTorque( new Vector3( Random.Range(-10.0f,10.0f),Random.Range(-10.0f,10.0f),Random.Range(-10.0f,10.0f) ) );
		
		// Make sure the enemy manager add in the CoverBall Projectile
		LiveEnemies.Add(gameObject, LiveEnemies.EnemyType.Projectile);
		
		EnableTrail();
		
		// Hide the catch sprite after we throw (the base one: MortarProjectile's override throws again)
		base.ReleaseFromAttachment( showCatchSprite );
	}

	public void ThrowMortar( Vector3 direction, float speed, Collider[] ignoreColliders, bool showCatchSprite = true /*default */ )
	{
		ThrowMortar( direction * speed, ignoreColliders, null, showCatchSprite );
	}
	
	public void CancelThrow()
	{
		SetTouchSprite( false );
		LiveEnemies.Remove(gameObject);
		// Returns to the pool without detonating, so no damage, orbs or particles.
		m_projectilePool.ReleaseInstance( this );
	}

	protected override void OnUpdate()
	{
		HeroControlScript hc = TheGame.Instance.hero;
		
		// Accumulate time if we are thrown
		if ( !m_attached && m_lifeTime > 0.0f )
		{
			m_seconds += TimingManager.gameDeltaTime;
			// Lifetime only runs when m_lifeTime is positive; a value of -1 means no timeout.
			if( m_seconds >= m_lifeTime || hc.InPathAttack())
				Detonate();
		}
		
		if (!m_hasDetonated && m_damage.badGuyToKill)
		{
			// Get hit right away if the hero goes behind a bad guy
			Vector3 dirToBadGuy = (m_damage.badGuyToKill.transform.position - transform.position).normalized;
			Vector3 dirToHero = (m_damage.badGuyToKill.transform.position - hc.transform.position).normalized;
			
			// Dot below -0.5 means the hero and mortar are on opposite sides of the bad guy, more
			// than 120 degrees apart as seen from it.
			if (Vector3.Dot(dirToBadGuy, dirToHero) < -0.5f)
				Detonate();
		}
		
		base.OnUpdate();
	}

	/// <summary>
	/// Any destroy request detonates, ignoring onlyIfAttached.
	/// </summary>
	public override void DestroyProjectile(bool onlyIfAttached)
	{
		Detonate();
	}
		
	public virtual void Detonate()
	{
		SetTouchSprite( false );
		ReleaseTarget();
		
		// Touch sprite and target are released even on this early return, so a suppressed or
		// repeated detonation still clears them.
		if( m_dontKillPlayer || m_hasDetonated )
			return;
		
		m_bonusCount = 0;
		
		// Detonating while still held cancels the hero's aiming so it does not keep targeting a
		// released mortar.
		if( IsAttached() && m_attacker )
		{
			ProjectileCombat.HeroProjectileCombat projectileCombat = m_attacker.GetComponent<ProjectileCombat.HeroProjectileCombat>();
			if( projectileCombat )
			{
				projectileCombat.CancelMortarAiming();
			}
		}
		
		// Do explosion visual
		DoDetonateParticles(null);
			
		// Damage nearby bad guys if we have a proximity damage who cares what it is
		if( m_damage )
		{
			
			if( m_damage.m_proximityDamage > 0.0f )
			{	
				DamageBadGuysInRadius();
			}
			
			BadGuy badGuy = m_damage.badGuyToKill;
			
			if (badGuy && !badGuy.IsDead())
				badGuy.OnNearbyMortar( this );

			// Shows the same total that DamageBadGuysInRadius already granted via OrbBonus.
			if( m_bonusCount > 0 )
				OrbManager.Instance.ShowOrbCount(transform.position, m_bonusCount);
		}

		// Set only after the damage pass, because DamageBadGuysInRadius skips its work once this
		// is true.
		m_hasDetonated = true;        
		m_hasCollided = true;
		

		// Shut off the trail particle so it trails out
		if( m_trailParticleSystem )
		{
			m_trailParticleSystem.Stop();
			// Stopped rather than cleared so existing particles fade out before ClearTrail hides
			// them.
			Invoke ("ClearTrail", 1.5f);
		}
		
		// Remove the enemy from the enemy manager
		LiveEnemies.Remove(gameObject);
		
		// Released to the pool before the sound is stopped; the instance may be reused from here
		// on.
		m_projectilePool.ReleaseInstance( this );

		if (m_travelSFX != null)
		{
			Singleton<SoundEffectManager>.Instance.StopClip(m_travelSFX, 0);
			m_travelSFX = null;
		}
	}

	protected void DamageBadGuysInRadius()
	{		
		// Make sure to not jump into this if we already hit
		if( !m_hasDetonated )
		{
			Collider[] nearbyBadGuys = Physics.OverlapSphere( transform.position, 
			                                                 m_detonationRadius, 
			                                                 m_targetLayerMask);
			
			foreach( Collider collider in nearbyBadGuys )
			{
				// Send to all aware
				collider.gameObject.SendMessage("OnNearbyMortar",
				                                this, 
				                                SendMessageOptions.DontRequireReceiver);
				
				SfAttributes sfAtt = collider.GetComponentInParent<SfAttributes>();

				if( sfAtt != null && sfAtt.SF_GamePlayType == SfAttributes.GamePlayType.BadGuy )
				{
					// RequireReceiver: a bad-guy root without an OnNearbyMortar handler logs an
					// error. A root hit through several colliders receives the message once per
					// collider.
					sfAtt.gameObject.SendMessage("OnNearbyMortar",
					                             this, 
					                             SendMessageOptions.RequireReceiver);
				}
			}
			
			int overKillBonus = 0;
			// Kills reported during the messages above: 0 or 1 kills give no extra, 2 give 5, 3 or
			// more give 7. Example: 3 kills worth 2 orbs each gives 6 + 7 = 13.
			switch( m_numBadGuysKilled )
			{
			case 0:
			case 1:
				overKillBonus = 0;
				break;
			case 2:
				overKillBonus = 5;
				break;
			default:
				overKillBonus = 7;
				break;
			}
			// Add 5 orbs for overkill two enemies
			m_bonusCount += overKillBonus;
			
			if( m_bonusCount > 0 )
				OrbManager.Instance.OrbBonus(transform.position, m_bonusCount);
		}
	}
	
	// Hide the trail after a while
	private void ClearTrail()
	{
		m_trailParticleSystem.Clear();
		m_trailParticleSystem.gameObject.SetActive(false);
	}

	// Make the mortar detonate on contact
	protected override void OnProjectileImpacted(Collider hitCollider, Vector3 worldPoint, Vector3 normal)
	{
		if (m_dontKillPlayer)
			return;
		
		if (!m_hasCollided)
		{
			// m_hasCollided guards against a second impact before Detonate marks it.
			base.OnProjectileImpacted(hitCollider, worldPoint, normal);

			if(CameraShake.Get()!=null)
				CameraShake.Get().TriggerShake(0.75f, worldPoint,true, -1.0f);
			
			Detonate();
		}
	}
	
	// Put on/remove all colliders before being thrown
	protected override void OnCreate()
	{
		base.OnCreate();
		
		// Reset our life timer
		m_seconds = 0.0f;
		m_numBadGuysKilled = 0;
		m_numBadGuysHit = 0;

		// Some things need to be reset once
		// the mortar is actually available for
		// the player

		m_hasDetonated = false;
		m_dontKillPlayer = false;
		
		// Move it to the muzzle
		if (muzzle)
		{
			transform.position = muzzle.position;
		}

		// Passing a null muzzle parents to the scene root but then dereferences m_rigidBody
		// regardless.
		HoldMortar(muzzle);
		
		// Setup the rigid body not to
		// collide with the world until we throw it
		if (m_rigidBody)    
			m_rigidBody.isKinematic = true;

		// Turn off the collider until we throw the mortar
		if (m_collider)    
			m_collider.enabled = false;
		
		// Mortars move by rigidbody physics, not raycast stepping.
		m_usesRaycast = false;
		
		// Play the flying animation
		if( m_anim )
		{
			// Rewind so a pooled instance replays the hold animation from the start.
			m_anim.Rewind();
			m_anim.Play();
		}
		
		// Enable the renderer
		if( m_renderer )
		{
			m_renderer.enabled = true;
		}
		
		// Turn off the trail particle
		if( m_trailParticleSystem )
		{
			m_trailParticleSystem.Stop();
			m_trailParticleSystem.Clear();
			m_trailParticleSystem.gameObject.SetActive(false);
		}
	}
}
