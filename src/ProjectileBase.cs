/*
 * Runs one pooled projectile from launch to impact or timeout. Create resets the per-shot state,
 * moves the projectile to the muzzle, and excludes the attacker's colliders from collisions. It
 * starts either a held generate sound, when the projectile starts attached, or the fire and travel
 * sounds; ReleaseFromAttachment later swaps the first for the second. Each frame Update checks for
 * blocking by the hero, places and shows the tap sprite, and removes projectiles that linger
 * off-screen, while LateUpdate counts flight time and sweeps a sphere from the last position to
 * the current one. Hits from that sweep or from physics collisions go through
 * OnProjectileImpacted, which detonates the projectile and calls DestroyProjectile to hand it back
 * to its pool.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

//Base class for a projectile like a missile, bullet, or laser
public class ProjectileBase : MonoBehaviour
{
	/// <summary>
	/// Sent by SendMessage "HandleProjectileImpact" to the object that was hit. DoRayCast fills in
	/// m_damage; OnCollisionEnter leaves it unset.
	/// </summary>
	public class ProjectileImpactData
	{
		public GameObject m_attacker;
        public ProjectileBase m_projectile;
		public Collider m_hitCollider;
		public Vector3 m_worldPos;
		public Vector3 m_normal;
		public bool m_wasHeavyImpact;
		public Damage m_damage;
	}

	/// <summary>
	/// Radius of the sphere that DoRayCast sweeps each frame.
	/// </summary>
	public float m_radius = 0.2f;
    public bool m_isHeavyProjectile;
    /// <summary>
    /// Game seconds of free flight, not attached and not collided, before LateUpdate destroys the
    /// projectile.
    /// </summary>
    public float m_maxDuration = 10f;
    /// <summary>
    /// When false, DoRayCast does nothing and only physics collisions (OnCollisionEnter) can
    /// register hits.
    /// </summary>
    protected bool m_usesRaycast = true;
	protected float m_duration;
	/// <summary>
	/// Create copies this into m_attached for every launch.
	/// </summary>
	protected bool m_startAttached;// if true, the projectile starts stuck in the nose of the hero starship until the player subsequently releases it.
	protected bool m_attached;

	/// <summary>
	/// Update compares this with the hero's mortar target; if they differ by more than one unit,
	/// the tap is cancelled.
	/// </summary>
	protected Vector3 m_TargetPosition = Vector3.zero;
	/// <summary>
	/// Start point of the next sweep. It is set at Create and after each sweep, so consecutive
	/// sweeps cover the flight path without gaps.
	/// </summary>
	protected Vector3 m_lastPos = Vector3.zero;
	protected Vector3 m_lastDelta = Vector3.zero;
	protected GameObject m_attacker;
	Transform m_muzzle;
	private Transform m_target;
	protected Collider m_collider;
	protected Rigidbody m_rigidBody;
	/// <summary>
	/// Physics.IgnoreCollision does not affect queries, so DoRayCast also filters these colliders
	/// out of its sweep results itself.
	/// </summary>
	protected Collider[] m_ignoreColliders;
	protected bool m_hasDetonated;
	/// <summary>
	/// Set on impact or destroy. It stops the flight timer and the sweep and prevents a second
	/// detonation; Create clears it.
	/// </summary>
	protected bool m_hasCollided;

	public bool m_canTapProjectile = false;
	public string m_tapSpriteName = "MortarDetonator";	// name of sprite in hierarchy to use for tapping the projectile (e.g. "MortarDetonator")
	public bool m_canBeDestroyedByOtherProjectiles = true;

	private RectTransform m_projectileTouchSprite;			// RectTransform for projectile touch sprite
	/// <summary>
	/// Only a request: Update activates the sprite only when this and the combat conditions all
	/// hold.
	/// </summary>
	private bool m_showTouchSprite;
	private TrailRenderer[] m_trailRenderers;
	protected Damage m_damage;
	private TargetingInfo m_targetingInfo;

	protected bool m_lostTracking;
	
	public ParticleSystem m_detonateParticlesPrefab;
	/// <summary>
	/// Both emitters are kept and locked so that release, destroy and disable can stop them at
	/// once.
	/// </summary>
	protected SoundEffectManager.Emitter m_travelSFX;
	protected SoundEffectManager.Emitter m_generateSFX;
	public bool m_loopTravelSFX = true;
	public string[] m_generateSFXNames;
	public string[] m_fireSFXNames;
	public string[] m_travelSFXNames;
	public string[] m_explodeSFXNames;
	
	/// <summary>
	/// Game seconds since the last Create. Unlike m_duration, it keeps counting while the
	/// projectile is attached or after a collision.
	/// </summary>
	protected float m_activeTime = 0f;
	protected bool m_neverSetKinematic_Hack = false;
	protected RailCamVisibilityTracker m_railVisTracker;
	
	/// <summary>
	/// Without a pool, DestroyProjectile still stops sounds and releases the target but does not
	/// hand the object anywhere.
	/// </summary>
	public ProjectilePool m_projectilePool = null;

	/// <summary>
	/// Optional point used instead of the root transform when placing the tap sprite on screen.
	/// </summary>
	public Transform m_centerTransform = null;

	protected virtual void OnAwake()
	{
	}
	
	protected virtual void OnStart()
	{
	}
	
	protected virtual void OnUpdate()
	{
	}
	
	protected virtual void OnLateUpdate()
	{
	}

	protected virtual void OnCreate()
	{
	}

	public Vector3 targetPosition
	{
		get
		{
			return m_TargetPosition;
		}
		set
		{
			m_TargetPosition = value;
		}
	}

	public Transform target
	{
		get
		{
			return m_target;
		}
	}

	public Transform muzzle
	{
		get
		{
			return m_muzzle;
		}
	}

	public bool hasDetonated
	{
		get
		{
			return m_hasDetonated; 
		}
	}

	public bool hasCollided
	{
		get
		{
			return m_hasCollided; 
		}
	}

	public Damage damage
	{
		get
		{
			return m_damage;
		}
	}

	public TargetingInfo targetingInfo
	{
		get 
		{
			return m_targetingInfo;
		}
	}

	public bool lostTracking
	{
		get
		{
			return m_lostTracking;
		}
	}

	public GameObject attacker
	{
		get
		{
			return m_attacker;
		}
	}

	public Transform GetTransform()
	{
		if( m_centerTransform )
		{
			return m_centerTransform;
		}

		return transform;
	}

	/// <summary>
	/// Toggles the sprite at once, but Update recomputes visibility every frame and may override
	/// this on the next frame.
	/// </summary>
	public void SetTouchSprite(bool show)
	{
		m_showTouchSprite = show;
		if (m_projectileTouchSprite)
		{
			m_projectileTouchSprite.gameObject.SetActive( show );
		}
	}

	/// <summary>
	/// Takes the first Collider and Rigidbody found in the hierarchy, including inactive children,
	/// as the projectile's own. OnAwake runs last so subclasses see the cached components.
	/// </summary>
	void Awake()
	{
		m_targetingInfo = GetComponent<TargetingInfo>();
		m_damage = gameObject.GetComponent<Damage>();
        m_railVisTracker = GetComponent<RailCamVisibilityTracker>();

		Collider[] list = gameObject.GetComponentsInChildren<Collider>(true);
		Rigidbody[] rlist = gameObject.GetComponentsInChildren<Rigidbody>(true);

		if (list.Length > 0)
		{
			m_collider = list[0];
		}

		if( rlist.Length > 0 )
		{
			m_rigidBody = rlist[0];
		}

		m_trailRenderers = gameObject.GetComponentsInChildren<TrailRenderer>(true);

		// only need to get the tap sprite if we actually use it
		if( m_canTapProjectile )
		{
			// The named scene object serves as a template. Each projectile clones it under the
			// same parent and scale, so several projectiles can show sprites at once.
			GameObject tapSprite = GameObject.Find( m_tapSpriteName );

			if( tapSprite != null )
			{
				GameObject inst = (GameObject)Instantiate( tapSprite );
				inst.transform.SetParent( tapSprite.transform.parent, false );
				inst.transform.localScale = tapSprite.transform.localScale;
				m_projectileTouchSprite = inst.GetComponent<RectTransform>();
				if (m_projectileTouchSprite)
				{
					m_projectileTouchSprite.gameObject.SetActive( true );
					UIUnityEventForwarder forwarder = m_projectileTouchSprite.GetComponent<UIUnityEventForwarder>();
					if( forwarder != null )
					{
						// Clicks on the clone are forwarded to this object and end up in OnClick.
						forwarder.m_receiver = gameObject;
					}
				}
			}
		}

		OnAwake();
	}

	/// <summary>
	/// Pooled deactivation can happen mid-flight; the zero fade time silences the emitters
	/// immediately.
	/// </summary>
	public virtual void OnDisable()
	{
		// If the SFX hasn't been stopped yet and a projectile is getting deactivated, force it to stop immediately.
		if (m_generateSFX != null)
		{
			Singleton<SoundEffectManager>.Instance.StopClip(m_generateSFX, 0f);
			m_generateSFX = null;
		}
		if (m_travelSFX != null)
		{
			Singleton<SoundEffectManager>.Instance.StopClip(m_travelSFX, 0f);
			m_travelSFX = null;
		}
	}

	public Collider GetCollider()
	{
		return m_collider;
	}

	/// <summary>
	/// Notifies the target by message; DontRequireReceiver means a target without a handler is not
	/// an error. ReleaseTarget sends the matching untarget message.
	/// </summary>
	protected void SetTarget(Transform target)
	{
		m_target = target;
		if (m_target != null)
		{
			m_target.gameObject.SendMessage("TargetedByProjectile", this, SendMessageOptions.DontRequireReceiver);
		}
	}

	protected void ReleaseTarget()
	{
		if (m_target != null)
		{
			m_target.gameObject.SendMessage("UntargetedByProjectile", this, SendMessageOptions.DontRequireReceiver);
			m_target = null;
		}
	}

	/// <summary>
	/// Reverses the ignores set up in Create, under the same conditions: its own collider and each
	/// listed collider must be enabled.
	/// </summary>
	public void ResetIgnoredCollisions()
	{
		if( m_collider != null && m_collider.enabled )
		{
			if (m_ignoreColliders != null)
			{
				foreach (Collider hackCol in m_ignoreColliders)
				{
					if( hackCol.enabled )
					{
						Physics.IgnoreCollision(hackCol, m_collider, false);
					}
				}
			}
		}
	}

	/// <summary>
	/// The projectile is moved to the muzzle before m_lastPos is captured. Otherwise the first
	/// sweep would run from wherever the pooled object was last used.
	/// </summary>
	public void Create(GameObject attacker, Transform muzzle, Transform target, Collider[] ignoreColliders)
	{
		m_activeTime = 0f;
		m_hasCollided = false;
		m_attacker = attacker;
		m_muzzle = muzzle;
		m_lastDelta = Vector3.zero;
		m_attached = m_startAttached;
		m_ignoreColliders = ignoreColliders;
		m_duration = 0.0f;
		m_lostTracking = false;
		// Requires a Damage component on the same object; Awake looks it up there.
		m_damage.Reset();
		if (m_muzzle)
		{
			transform.position = m_muzzle.position;
			transform.rotation = m_muzzle.rotation;
		}

		// Stops a travel sound left over from the previous use of this pooled instance before a
		// new one starts.
		if (m_travelSFX != null)
		{
			Singleton<SoundEffectManager>.Instance.StopClip(m_travelSFX, 0f);
			m_travelSFX = null;
		}

		m_lastPos = transform.position;

		// Attached projectiles keep the tap sprite hidden until they are released.
		m_showTouchSprite = ! m_attached;

		// restart trail renderers
		foreach (TrailRenderer r in m_trailRenderers)
		{
			// Setting time to zero expires the existing trail points so the trail does not stretch
			// from the old position; the original length is then restored.
			float time = r.time;
			r.time = 0.0f;
			r.time = time;
		}

		// The target is set before OnCreate so subclasses can read it there.
		SetTarget(target);

		OnCreate();

		if( m_collider != null && m_collider.enabled )
		{
			if (m_ignoreColliders != null)
			{
				foreach (Collider hackCol in m_ignoreColliders)
				{
					if( hackCol.enabled )
					{
						Physics.IgnoreCollision(hackCol, m_collider);
					}
				}
			}
		}

		// An attached projectile only plays its generate sound; fire and travel sounds wait for
		// ReleaseFromAttachment.
		if (m_attached)
		{
			m_generateSFX = Singleton<SoundEffectManager>.Instance.PlayRandomClip(
				m_generateSFXNames, 1.0f, false, muzzle, false);
			if (m_generateSFX != null)
			{
				m_generateSFX.isLocked = true;
			}
		}
		else
		{
			Singleton<SoundEffectManager>.Instance.PlayRandomClip(
				m_fireSFXNames, 1.0f, false, muzzle, true);
			
			m_travelSFX = Singleton<SoundEffectManager>.Instance.PlayRandomClip(
				m_travelSFXNames, 1.0f, m_loopTravelSFX, transform, true);
			if (m_travelSFX != null)
			{
				m_travelSFX.isLocked = true;
			}
		}

		// Clears the visibility history so off-screen time from a previous use does not count
		// against this launch.
		if( m_railVisTracker != null && m_railVisTracker.enabled )
		{
			m_railVisTracker.Reset();
		}
	}

	void Start()
	{
		OnStart();
	}
	
	/// <summary>
	/// Does nothing unless the projectile is attached. showCatchSprite only re-requests the tap
	/// sprite when this instance has one.
	/// </summary>
	public virtual void ReleaseFromAttachment( bool showCatchSprite = true )
	{
		if ( m_attached )
		{
			m_attached = false;

			if (m_generateSFX != null)
			{
				Singleton<SoundEffectManager>.Instance.StopClip(m_generateSFX, 0f);
				m_generateSFX = null;
			}

			Singleton<SoundEffectManager>.Instance.PlayRandomClip(
				m_fireSFXNames, 1.0f, false, muzzle, false);
			
			m_travelSFX = Singleton<SoundEffectManager>.Instance.PlayRandomClip(
				m_travelSFXNames, 1.0f, m_loopTravelSFX, transform, true);
			if (m_travelSFX != null)
			{
				m_travelSFX.isLocked = true;
			}

			if (m_projectileTouchSprite && showCatchSprite)
			{
				m_showTouchSprite = true;
			}
		}
	}

	public bool IsAttached()
	{
		return m_attached;
	}

	/// <summary>
	/// Setting m_hasCollided stops LateUpdate's timer and sweep even while the object is still
	/// active before the pool takes it. Also removes the object from LiveEnemies and releases its
	/// target.
	/// </summary>
	public virtual void DestroyProjectile(bool onlyIfAttached)
	{
		if (m_generateSFX != null)
		{
			Singleton<SoundEffectManager>.Instance.StopClip(m_generateSFX, 0f);
			m_generateSFX = null;
		}
		if (m_travelSFX != null)
		{
			Singleton<SoundEffectManager>.Instance.StopClip(m_travelSFX, 0f);
			m_travelSFX = null;
		}
		m_hasCollided = true;	// Can happen eg. if a missile is destroyed during its flight towards the hero
		LiveEnemies.Remove(gameObject);
		ReleaseTarget();
		if (m_projectilePool)
		{
			m_projectilePool.ReleaseInstance(this);
		}
	}

	/// <summary>
	/// Two independent checks: the hero's attack path, and the shield containing this transform.
	/// The shield case also plays a hit sound.
	/// </summary>
	public void DestroyIfBlocked()
	{
		HeroControlScript hero = Singleton<TheGame>.Instance.hero;

		// Projectile Destroyed by Attack Path
		if (hero.InPathAttack())
		{
			DestroyProjectile(false);
		}
		
		// Projectile Destroyed by Shield
		if( hero != null && hero.shield != null && hero.shield.DoesHitShield( transform ) )
		{
			Singleton<SoundEffectManager>.Instance.PlayClip(
				"enemy_projectile_hits_shield", 1.0f, false, transform, false);
			
			DestroyProjectile(false); 
		}
	}

	void Update()
	{
		m_activeTime += TimingManager.gameDeltaTime;

		OnUpdate();

        DestroyIfBlocked();

        HeroControlScript hero = Singleton<TheGame>.Instance.hero;

        ProjectileCombat.HeroProjectileCombat projCombat = hero.GetHeroProjectileCombatController();
		// While the missile camera is tracking, tapping is disabled.
		bool currentlyTracking = 
			projCombat && (projCombat.missileCameraManager) && projCombat.missileCameraManager.IsTracking();

		bool canTapProjectile = 
			m_showTouchSprite && m_canTapProjectile
			&& projCombat
			&& projCombat.CanTapMissile()
			&& !currentlyTracking
			;

		// If the projectile has been selected to track with the pinger, cancel out the tapping
		if( m_target != null 
		   && projCombat != null
		   && canTapProjectile )
		{
			// Squared distance, so the 1.0 limit means one unit. For example, a mortar target at
			// (3,0,0) and a projectile target at (0,0,0) give 9, which clears the catch.
			float targetDelta = ( ( projCombat.m_mortarTarget.position ) - ( m_TargetPosition ) ).sqrMagnitude;

			// if the point the hero is currently targeting and the point the projectile is targeting are too far off
			// ex. the hero has moved since the projectile was launched
			// Cancel the catch and don't mark the projectile for tapping.
			if( targetDelta > 1.0f )
			{
				if( hero.GetHeroProjectileCombatController() )
				{
					hero.GetHeroProjectileCombatController().ClearCatch();
				}

				canTapProjectile = false;
			}
		}

		if (m_projectileTouchSprite != null) 
		{
			Vector3 uiPos = GetTransform().position;
			// The sprite follows the projectile in screen pixels, using GetTransform so
			// m_centerTransform takes precedence.
			uiPos = Singleton<CameraManager>.Instance.theCamera.WorldToScreenPoint(uiPos);
			
			m_projectileTouchSprite.position = uiPos;
			
			m_projectileTouchSprite.gameObject.SetActive( canTapProjectile );
		}

		// Destroy the projectile if it has gone off-screen rightwards and stayed there for a while.
		if(m_railVisTracker != null 
		   && m_railVisTracker.enabled
		   && m_railVisTracker.inNonVisibleRegion)
		{
			bool killProjectile = false;

			if( m_railVisTracker.hasBeenVisible 
			   && m_railVisTracker.timeInCurrentRegion > 0.5f )
			{
				killProjectile = true;

				// Don't kill the projectile while it is currently tracking a target.
				if( targetingInfo && targetingInfo.IsBeingTrackedByProjectile() )
				{
					killProjectile = false;
				}
			}

			if( killProjectile )
			{
				DestroyProjectile( false );
			}
		}
	}

	/// <summary>
	/// Flight time counts only while the projectile is free. On timeout it returns before the
	/// sweep, so a destroyed projectile does not also report a hit. OnLateUpdate runs first so this
	/// frame's subclass movement is included in the sweep.
	/// </summary>
	void LateUpdate()
	{
		OnLateUpdate();

		if (!m_hasCollided && !m_attached)
		{
			// For example, with m_maxDuration 10 at 60 frames per second, the projectile expires
			// after roughly 600 free-flight frames.
			m_duration += TimingManager.gameDeltaTime;

			if (m_duration >= m_maxDuration)
			{
				DestroyProjectile(false);
				return;
			}
		}
		DoRayCast();
	}

	/// <summary>
	/// Particles come from the effects pool only when a prefab is set, medium particles are enabled
	/// and the pool exists. The explode sound plays in every case.
	/// </summary>
	protected virtual void DoDetonateParticles(GameObject hitGameObject)
	{
		// Create particles
		if (m_detonateParticlesPrefab && QualityDetection.enableMediumParticles 
			&& Singleton<EffectsPrefabPool>.Exists())
		{
			GameObject obj = Singleton<EffectsPrefabPool>.Instance.GetInstance(m_detonateParticlesPrefab.gameObject);
			if (obj != null)
			{
				obj.transform.position = transform.position;
				
				// Set object to active
				obj.SetActive(true);
				
				Singleton<EffectsPrefabPool>.Instance.ReturnInstanceDelayed(obj, 2.0f);
				
				// Parented to the runtime root so the effect stays where the projectile was,
				// rather than following the pooled object.
				obj.transform.parent = RuntimeObjects.GetRootObject().transform;

				ParticleSystem ps = obj.GetComponent<ParticleSystem>();
				if (ps)
				{
					ps.Play();
				}
			}
		}
		
		Singleton<SoundEffectManager>.Instance.PlayRandomClip(
			m_explodeSFXNames, 1.0f, false, transform, false);
	}

	/// <summary>
	/// Reached by message when another projectile hits this one. The hit is treated as this
	/// projectile's own impact at the same point.
	/// </summary>
	public void HandleProjectileImpact(ProjectileImpactData data)
	{
		OnProjectileImpacted(data.m_hitCollider, data.m_worldPos, data.m_normal);
	}

	/// <summary>
	/// Sweeps along the movement since the last frame. For example, last position (0,0,0) and
	/// current (0,0,3) give direction (0,0,1) and a distance of 3. Only the nearest hit that passes
	/// the filters is reported.
	/// </summary>
	void DoRayCast()
	{
		if (m_usesRaycast && !m_hasCollided)
		{
			Vector3 currentPos = transform.position;
			Vector3 newDelta = (currentPos - m_lastPos);
			float dist = newDelta.magnitude;
			newDelta /= dist;

			RaycastHit[] results = Physics.SphereCastAll(
				                       m_lastPos, m_radius, newDelta, dist, LayerStateMasks.GetMask(LayerStateMasks.Mask.Projectile));

			// Sort by closest first.
			System.Array.Sort(results, (a, b) => a.distance < b.distance ? -1: 1);
			foreach (RaycastHit hit in results)
			{
				if (hit.collider.isTrigger)
				{
					continue;
				}
				// Follows the physics layer matrix, which a query on its own would not.
				if (Physics.GetIgnoreLayerCollision(hit.collider.gameObject.layer, gameObject.layer))
				{
					continue;
				}

				if (m_ignoreColliders != null && m_ignoreColliders.Contains(hit.collider))
				{
					continue;
				}

				ProjectileImpactData data = new ProjectileImpactData();
				data.m_attacker = m_attacker;
                data.m_projectile = this;
				data.m_worldPos = hit.point;
				data.m_normal = hit.normal;
				data.m_hitCollider = hit.collider;
				data.m_wasHeavyImpact = m_isHeavyProjectile;
				data.m_damage = m_damage;

				// The projectile handles its own impact first, then the hit object receives the
				// data.
				OnProjectileImpacted(data.m_hitCollider, data.m_worldPos, data.m_normal);

				hit.collider.gameObject.SendMessage("HandleProjectileImpact", data, SendMessageOptions.DontRequireReceiver);
				break;
			}

			m_lastDelta = newDelta;
			m_lastPos = currentPos;
		}
	}

	/// <summary>
	/// Physics path, used when the rigidbody and collider produce collisions. Only the first
	/// contact point is used.
	/// </summary>
	void OnCollisionEnter(Collision collision)
	{
		ProjectileImpactData data = new ProjectileImpactData();
		data.m_attacker = m_attacker;
        data.m_projectile = this;
		data.m_worldPos = collision.contacts[0].point;
		data.m_normal = collision.contacts[0].normal;
		data.m_hitCollider = collision.collider;
		data.m_wasHeavyImpact = m_isHeavyProjectile;

		OnProjectileImpacted(data.m_hitCollider, data.m_worldPos, data.m_normal);

		collision.collider.gameObject.SendMessage("HandleProjectileImpact", data, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// With m_neverSetKinematic_Hack set, an impact only hides the tap sprite. The m_hasCollided
	/// guard makes detonation happen at most once per launch.
	/// </summary>
	protected virtual void OnProjectileImpacted(Collider hitCollider, Vector3 worldPoint, Vector3 normal)
	{
		// Once a projectile collides with something, it cannot be tapped.
		m_showTouchSprite = false;

		if(m_neverSetKinematic_Hack)
		{
			return;
		}

		if (!m_hasCollided)
		{
			//Avoid having to destroy bullet projectiles that are attached to other projectiles
			if (!m_canBeDestroyedByOtherProjectiles && hitCollider.GetComponentInParent<ProjectileBase>())
			{
				return;
			}
			
			// The projectile snaps to the hit point so the particles and explosion sound start
			// there.
			transform.position = worldPoint;
			
			m_hasCollided = true;
			m_rigidBody.isKinematic = false;
			m_collider.enabled = true;
			m_duration = 0.0f;
			DoDetonateParticles(hitCollider.gameObject);

			DestroyProjectile(true);
		}
	}

	/// <summary>
	/// The hero decides whether the tapped missile is actually released.
	/// </summary>
	public virtual void HandleTappedSprite()
	{
		m_showTouchSprite = false;

		// tell hero to try to release the missile
		Singleton<TheGame>.Instance.hero.TappedMissileCallback(this);
	}

	//Called from UIUnityEventForwarder when the projectile UI element is clicked
	public void OnClick()
	{
		HandleTappedSprite();
	}
}
