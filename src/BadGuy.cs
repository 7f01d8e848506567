/*
 * Runs one pooled enemy character: it tracks itself in a shared list of enabled enemies, caches
 * its sibling and child components on awake, and each frame handles off-camera despawning, turning
 * to face the hero, alternate idles, a velocity estimate and a screen-space tap button. It moves
 * through BadGuyState values via SetState, following a spline or handing control to melee or
 * projectile combat components. Damage from projectiles and nearby mortars can kill it, which
 * leads to a ragdoll, orbs, particles and return to the pool. OnAwake must cache components before
 * Reset sets the initial state, and BeginFollowSpline resets the last-position sample so placing
 * the enemy on the spline does not count as movement.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Unity adds TargetingInfo to any object carrying BadGuy; OnAwake caches it, and OnUpdate consults
/// it before despawning.
/// </summary>
[RequireComponent(typeof(TargetingInfo))]
public class BadGuy : StateMachineBehaviourEx, BadGuyInterface
{
	/// <summary>
	/// The concrete variant reported by GetBadGuyType; Undefined is 0, so a field left unset reads
	/// as Undefined.
	/// </summary>
	public enum BadGuyType
	{
		Undefined = 0,
		Gremlin,
		Grunt,
		Gunter,
		ShadowGremlin,
		ShadowGrunt,
		ShadowGunter,
		FireGremlin,
		FireGrunt,
		FireGunter,
		Gubble,
		Gunble,
	}
	
	/// <summary>
	/// Bit flags, so one value can name several classes, e.g. Gremlin | Grunt = 1 | 2 = 3;
	/// Undefined is the empty set, 0.
	/// </summary>
	[Flags]
	public enum BadGuyClass
	{
		Undefined = 0,
		Gremlin = 1 << 0,
		Grunt = 1 << 1,
		Gunter = 1 << 2,
		
		Gubble = 1 << 3,
		Gunble = 1 << 4,
	}
	
	/// <summary>
	/// Values that SetState writes to currentState; the first four have handler methods in this
	/// class named after them (_EnterState, _Update, _ExitState), and the last two have none here.
	/// </summary>
	public enum BadGuyState
	{
		BadGuyInactive,
		BadGuyFollowSpline,
		BadGuyInMeleeCombat,
		BadGuyInProjectileCombat,
		
		BadGuyMoveToPoint,
		AerialBadGuyFollowSpline
	}
	
	public enum Direction
	{
		Forwards,
		Backwards
	}

	/// <summary>
	/// The number of orbs DestroyCharacterDelayed releases when a non-aerial enemy dies.
	/// </summary>
	[SerializeField]
	public int m_numberOfOrbsHeld = 3;
	[SerializeField]
	public int m_numberOfBonusOrbsForMortar;

	/// <summary>
	/// Game time accumulated while idle; when it passes m_timeToNextAltIdle, an alternate idle
	/// plays, and both values are redrawn or cleared.
	/// </summary>
	private float m_idleTimer;
	private float m_timeToNextAltIdle = 2.0f;
	public float  m_minAltIdleTime = 1.0f;
	public float  m_maxAltIdleTime = 4.0f;

	/// <summary>
	/// When false, SetAttackTarget never shows the tap button and returns false.
	/// </summary>
	public bool				m_canInitiateFightbox = true;
	public int				m_sourcePrefabId = -1;
	/// <summary>
	/// Scales the velocity given to BeginFollowPath, e.g. velocity 2.0 with multiplier 1.5 follows
	/// at 3.0.
	/// </summary>
	public float			m_pathVelocityMultiplier = 1.0f;
	public bool				m_canBeFrozen = true;
	public bool				m_needsToDieForSectionCompletion = true;
	public bool				m_shouldFacePlayerWhenIdle = true;
	public bool				m_clampToHorizontal = true;
	/// <summary>
	/// When true, spline placements are dropped onto the ground by a downward raycast of up to 10
	/// units against the PathRayCast mask.
	/// </summary>
	protected bool    m_snapToFloor = true;
	
	private ProjectileTarget m_aimTarget;
	private SpawnEffect m_spawnEffects;
	public ParticleSystem deathParticleSystem = null;
	/// <summary>
	/// Holds at most one transform, the root bone of the first skinned mesh that has one; it stays
	/// null when none does, and orbs then spawn at the object's own position.
	/// </summary>
	private Transform[] deathParticleSpawnPoints = null;
	
	/// <summary>
	/// The speed written to the animator's Speed parameter while following a spline; Reset restores
	/// 0.25 and BeginFollowSpline replaces it with the requested velocity.
	/// </summary>
	private float m_maxVelocity = 0.25f;
	/// <summary>
	/// Last real time a footstep played for the left foot (index 0) and the right foot (index 1).
	/// </summary>
	private float[] m_footStepTimes = new float[2];
	/// <summary>
	/// Set once DestroyCharacter or Despawn starts removal; it blocks repeat removal, firing and
	/// impact handling until Reset clears it for reuse.
	/// </summary>
	private bool m_destroying = false;

	[Tooltip("How long the enemy anim takes to fire a projectile")]
	public float m_FireDelay;

	/// <summary>
	/// Hashed animator parameter ids, filled in OnAwake so per-frame animator calls avoid hashing
	/// strings.
	/// </summary>
	[System.NonSerialized]
	private int animId_AltIdleValue;
	[System.NonSerialized]
	private int animId_Speed;
	[System.NonSerialized]
	private int animId_Direction;
	[System.NonSerialized]
	private int animId_RandomReactionBlend;
	[System.NonSerialized]
	private int animId_BeginAltIdle;
	[System.NonSerialized]
	private int animId_BeginShotReaction;
	
	/// <summary>
	/// Shared by all instances: OnEnable adds and OnDisable removes, so it holds the enemies that
	/// are currently enabled; 16 is only the starting capacity.
	/// </summary>
	private static List<BadGuy> ms_activeBadGuys = new List<BadGuy>(16);
	
	private bool m_isTargeted = false;
	private bool m_hasBeenRemoved = false;
	/// <summary>
	/// Set by OnClick; cleared when the button is shown or hidden and when targeting begins, so a
	/// click is only read once per showing.
	/// </summary>
	private bool m_attackClicked = false;
	public bool m_canTapAttack = false;
	public BadGuyType badGuyType = BadGuyType.Undefined;
	public BadGuyClass m_badGuyClass = BadGuyClass.Undefined;
	public BadGuyState m_initialState = BadGuyState.BadGuyInactive;
	public BadGuyPath m_path = null;
	public Transform m_weaponMuzzleTransform = null;

	protected Animator   m_animator;
	protected AnimState  m_animState;
	protected CharacterPhysics m_physics;
	protected BadGuyFreezer m_freezer = null;
	
	protected Spline                 m_targetSpline = null;
	protected Direction              m_splineDirection = Direction.Forwards;
	protected float                  m_splinePosition = 0.0f;
	protected bool                   m_reachedEndOfSpline = false;
	protected WrapMode               m_wrapMode = WrapMode.ClampForever;
	
	protected CharacterHealth        m_health = null;
	protected MeleeCombat.BadGuyMeleeCombat meleeCombat = null;
	protected ProjectileCombat.BadGuyProjectileCombat m_projectileCombat = null;
	private   BadGuyJabbering        m_jabbering = null;
	protected Weapon                 m_projectileWeapon = null;
	public string[]			         m_evaporateSoundIds;
	public string[]			         m_footstepSoundIds;
	
	private TargetingInfo            m_targetingInfo = null;
	
	private HealthChargeBar m_healthBar = null;
	protected RailCamVisibilityTracker m_railVisTracker;
	
	private Transform m_lastWeaponTarget = null;

	/// <summary>
	/// Name of a scene object used as the template that CreateAttackButton clones for each enemy.
	/// </summary>
	private string m_tapSpriteName = "BadGuyAttack";
	/// <summary>
	/// World-space height added above the enemy before the tap button is projected to the screen.
	/// </summary>
	public float m_attackButtonYOffset = 2.0f;
	private RectTransform m_attackTouchSprite = null;
	
	// Projected Position...
	Vector3 m_projectedPosVelocity;
	/// <summary>
	/// Position sampled in the previous OnUpdate; OnUpdate derives m_projectedPosVelocity from it,
	/// and OrientateToSpline measures movement against it.
	/// </summary>
	Vector3 m_projectedLastPos;

	/// <summary>
	/// Any phase other than Alive stops spline movement in BadGuyFollowSpline_Update; set through
	/// AboutToDie.
	/// </summary>
	protected eAboutToDie m_aboutToDie = eAboutToDie.Alive;

	public bool isTargeted
	{
		get
		{
			return m_isTargeted;
		}
	}
	
	public bool hasBeenRemoved
	{
		get
		{
			return m_hasBeenRemoved;
		}
	}

	public Transform GetTransform()
	{
		return transform;
	}

	public CharacterPhysics GetPhysics()
	{
		return m_physics;
	}

	public CharacterHealth GetHealth()
	{
		return m_health;
	}
	
	public MeleeCombat.BadGuyMeleeCombat GetMeleeCombat()
	{
		return meleeCombat;
	}
	
	public ProjectileCombat.BadGuyProjectileCombat GetProjectileCombat()
	{
		return m_projectileCombat;
	}
	
	public Weapon GetWeapon()
	{
		return m_projectileWeapon;
	}

	public TargetingInfo targetingInfo
	{
		get
		{
			return m_targetingInfo;
		}
	}

	/// <summary>
	/// Empties the shared list without disabling any enemy, for use when a scene ends.
	/// </summary>
	public static void EndOfScene_Destroy()
	{
		ms_activeBadGuys.Clear();
	}

	protected void OnDestroy()
	{
	}

	static public List<BadGuy> activeBadGuys { get { return ms_activeBadGuys; } }
	
	static private Dictionary<string, int> gu;

	/// <summary>
	/// Always returns true, so callers that branch on it, such as BeginFollowSpline, always
	/// proceed.
	/// </summary>
	public bool SetState(BadGuyState state)
	{
		currentState = state;
		return true;
	}
	
	/// <summary>
	/// Registers in the shared list and tells the HUD that an enemy spawned.
	/// </summary>
	protected virtual void OnEnable()
	{
		ms_activeBadGuys.Add(this);
		if(HUDSettings.Instance)
		{
			HUDSettings.Instance.OnBadGuySpawn();
		}
		// A pooled enemy lost its tap button on removal, so it is made again on reuse.
		if( m_attackTouchSprite == null &&
		    LevelLoad.CurrentLevel != LevelLoad.KnownScenes.MainRail1 && LevelLoad.CurrentLevel != LevelLoad.KnownScenes.BossRail1 )
		{
			CreateAttackButton();
		}
	}

	protected virtual void OnDisable()
	{
		ms_activeBadGuys.Remove(this);
	}
	
	/// <summary>
	/// Restores per-life values so a pooled instance starts fresh: a new alternate-idle threshold,
	/// a cleared destroying flag, the default speed of 0.25, the initial state, and an enabled
	/// animator.
	/// </summary>
	protected virtual void Reset()
	{
		m_timeToNextAltIdle = UnityEngine.Random.Range( m_minAltIdleTime, m_maxAltIdleTime );
		m_idleTimer = 0.0f;
		m_destroying = false;
		m_maxVelocity = 0.25f;
		SetState(m_initialState);

		if(m_animator != null)
		{
  			m_animator.enabled = true;
		}
	}
	
	/// <summary>
	/// Caches components before calling base.OnAwake and Reset, because Reset uses m_animator and
	/// SetState.
	/// </summary>
	protected override void OnAwake()
	{
		m_targetingInfo = GetComponent<TargetingInfo>();
		
		m_animator  = GetComponentInChildren<Animator>();
		m_animState = GetComponentInChildren<AnimState>();
		m_physics = GetComponentInChildren<CharacterPhysics>();
		
		animId_AltIdleValue       = Animator.StringToHash("AltIdleValue");
		animId_Speed              = Animator.StringToHash("Speed");
		animId_Direction          = Animator.StringToHash("Direction");
		animId_RandomReactionBlend = Animator.StringToHash("RandomReactionBlend");
		animId_BeginAltIdle       = Animator.StringToHash("BeginAltIdle");
		animId_BeginShotReaction  = Animator.StringToHash("BeginShotReaction");

		m_freezer = null;
		m_jabbering = GetComponent<BadGuyJabbering>();
		m_railVisTracker = GetComponent<RailCamVisibilityTracker>();

		// The two rail scenes get no health bar and no tap button; every later health-bar use
		// checks for null.
		if(LevelLoad.CurrentLevel == LevelLoad.KnownScenes.MainRail1 || LevelLoad.CurrentLevel == LevelLoad.KnownScenes.BossRail1)
		{
			m_healthBar = null;
		}
		else
		{
			m_healthBar = GetComponentInChildren<HealthChargeBar>();
		}
		
		m_projectileWeapon = GetComponent<Weapon>();
		meleeCombat = GetComponent<MeleeCombat.BadGuyMeleeCombat>();
		m_projectileCombat = GetComponent<ProjectileCombat.BadGuyProjectileCombat>();
		m_health = GetComponent<CharacterHealth>();
		m_aimTarget = GetComponentInChildren<ProjectileTarget>();
		m_spawnEffects = GetComponentInChildren<SpawnEffect>();

		// The true argument includes inactive children; the loop keeps only the first renderer
		// that has a root bone.
		SkinnedMeshRenderer[] renderers = base.GetComponentsInChildren<SkinnedMeshRenderer>(true);
		foreach(SkinnedMeshRenderer renderer in renderers)
		{
			if(renderer.rootBone != null)
			{
				deathParticleSpawnPoints = new Transform[] { renderer.rootBone.transform };
				break;
			}
		}

		// When nothing is assigned in the inspector, the scene object named
		// EnemyDeathParticleBurst is used as the particle template.
		if(deathParticleSystem == null)
		{
			GameObject go = GameObject.Find("EnemyDeathParticleBurst");
			if(go != null)
			{
				deathParticleSystem = go.GetComponent<ParticleSystem>();
			}
		}
		
		if (LevelLoad.CurrentLevel != LevelLoad.KnownScenes.MainRail1 && LevelLoad.CurrentLevel != LevelLoad.KnownScenes.BossRail1)
		{
			CreateAttackButton();
		}

		base.OnAwake();
		Reset();
	}

	private void Start()
	{
		OnStart();
	}

	protected void OnStart()
	{
	}

	public void DoSpawnEffects()
	{
		if(m_spawnEffects)
		{
			m_spawnEffects.Spawn();
		}
	}

	public bool CanBeFrozen()
	{
		return m_canBeFrozen;
	}
	
	public bool NeedsToDieForSectionCompletion()
	{
		return m_needsToDieForSectionCompletion;
	}
	
	public bool attackClicked
	{
		get
		{
			return m_attackClicked;
		}
	}

	/// <summary>
	/// Shows the health bar and clears any earlier click so that attackClicked reflects only clicks
	/// made during this targeting.
	/// </summary>
	public void BeginTargeting()
	{
		if(m_healthBar)
		{
			m_healthBar.Show();
		}
		m_isTargeted = true;
		m_attackClicked = false;
	}

	public void EndTargeting()
	{
		if(m_healthBar)
		{
			m_healthBar.Hide();
		}
		m_isTargeted = false;
	}
	
	/// <summary>
	/// Shows the tap button and reports whether it could be shown; returns false when the enemy may
	/// not start a fightbox or has no button.
	/// </summary>
	public bool SetAttackTarget()
	{
		if( m_canInitiateFightbox && m_attackTouchSprite != null )
		{
			m_attackClicked = false;
			m_attackTouchSprite.gameObject.SetActive( true );
			return true;
		}
		return false;
	}
	
	public void ClearAttackTarget()
	{
		if( m_attackTouchSprite != null )
		{
			m_attackTouchSprite.gameObject.SetActive( false );
		}
		m_attackClicked = false;
	}

	/// <summary>
	/// Clicks arrive from the cloned button, whose forwarder receiver is set to this game object;
	/// the click is recorded and the button is hidden.
	/// </summary>
	public void OnClick()
	{
		m_attackClicked = true;
		m_attackTouchSprite.gameObject.SetActive( false );
	}

	/// <summary>
	/// The button is hidden whenever the hero is in cover; while visible, it tracks a point
	/// m_attackButtonYOffset above the enemy, e.g. an enemy at y = 1 with offset 2 projects the
	/// world point at y = 3 to screen space.
	/// </summary>
	private void UpdateAttackButton() //called from OnUpdate
	{
		if(Singleton<TheGame>.Instance.hero.IsInCover())
		{
			ClearAttackTarget();
		}

		if( m_attackTouchSprite != null && m_attackTouchSprite.gameObject.activeSelf )
		{
			Vector3 attackPos = GetTransform().position;	  	
			attackPos.y += m_attackButtonYOffset;
			attackPos = Singleton<CameraManager>.Instance.theCamera.WorldToScreenPoint( attackPos );
			m_attackTouchSprite.position = attackPos;
		} 
	}
	
	/// <summary>
	/// Only when tapping is allowed and the template exists: the template is cloned under the same
	/// parent with the same local scale, starts hidden, and has its forwarder pointed at this
	/// enemy's game object; otherwise the reference stays null.
	/// </summary>
	private void CreateAttackButton()
	{
		if( m_canTapAttack )
		{
			GameObject model = GameObject.Find( m_tapSpriteName );
			if( model != null )
			{
				GameObject go = Instantiate( model ) as GameObject;
				go.transform.SetParent( model.transform.parent, false );
				go.transform.localScale = model.transform.localScale;
				m_attackTouchSprite = go.GetComponent<RectTransform>();
				if( m_attackTouchSprite != null )
				{
					m_attackTouchSprite.gameObject.SetActive( false );
					var forwarder = m_attackTouchSprite.GetComponent<UIUnityEventForwarder>();
					if( forwarder != null )
					{
						forwarder.m_receiver = gameObject;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Clearing the reference lets the null check in OnEnable build a new button when the pooled
	/// enemy returns.
	/// </summary>
	private void DestroyAttackButton()
	{
		if( m_attackTouchSprite != null )
		{
			Destroy( m_attackTouchSprite.gameObject );
		}
		m_attackTouchSprite = null;
	}

	/// <summary>
	/// True only while the main animation layer is in the Shooting state.
	/// </summary>
	public bool IsShooting()
	{
		if(m_animState != null)
		{
			if(m_animState.GetLayerState(AnimState.Layer.Main) == AnimState.State.Shooting)
			{
				return true;
			}
		}
		return false;
	}
	
	public bool IsFrozen()
	{
		if(m_freezer == null)
		{
			return false;
		}
		return m_freezer.isFrozen;
	}
	
	public bool IsDead()
	{
		if(m_health == null)
		{
			return false;
		}
		return m_health.isDead;
	}
	
	public bool IsSpawning()
	{
		if(m_spawnEffects && m_spawnEffects.isSpawning)
		{
			return true;
		}
		return false;
	}
	
	public bool IsDespawning()
	{
		if(m_spawnEffects && m_spawnEffects.isDespawning)
		{
			return true;
		}
		return false;
	}

	public bool IsDestroying()
	{
		return m_destroying;
	}

	/// <summary>
	/// Per-frame work, in order: rail despawn check, stopping rigidbody spin, facing the hero,
	/// keeping the body upright, alternate idles, the velocity estimate, and the tap button,
	/// followed by the base update.
	/// </summary>
	protected override void OnUpdate()
	{
		// A rail enemy despawns only if it is neither dead nor already being removed, has been
		// visible before, has spent more than 0.5 s in its current non-visible region, and is not
		// tracked by a projectile; at 0.3 s it stays.
		if(m_railVisTracker != null && m_railVisTracker.enabled && m_railVisTracker.inNonVisibleRegion)
		{
			bool bShouldDespawn = false;

			if( (m_health && m_health.isDead) || m_destroying )
			{
				bShouldDespawn = false;
			}
			else if( m_railVisTracker.hasBeenVisible && m_railVisTracker.timeInCurrentRegion > 0.5f )
			{
				bShouldDespawn = true;
				if(targetingInfo && targetingInfo.IsBeingTrackedByProjectile())
				{
					// Don't despawn while there's a mortar attacking this enemy
					bShouldDespawn = false;
				}
			}

			if(bShouldDespawn)
			{
				Despawn();
			}
		}
		
		// Zeroes the angular velocity of the simple-physics bodies every frame, so they do not
		// spin.
		if(m_physics.IsSimplePhysicsEnabled)
		{
			Rigidbody[] rigidBodies = m_physics.GetSimplePhysicsRigidbodies();
			for(int i = 0; i < rigidBodies.Length; i++)
			{
				rigidBodies[i].angularVelocity = Vector3.zero;
			}
		}
		
		// Facing starts from the flag or from shooting; any state other than BadGuyInactive
		// cancels it unless the enemy is shooting, and otherwise being frozen cancels it.
		bool shouldFaceHero = m_shouldFacePlayerWhenIdle || IsShooting();
		
		if(!object.Equals(currentState, BadGuyState.BadGuyInactive) && !IsShooting())
		{
			// We're doing something other that standing around a reacting to the hero,
			// we don't want to force him to turn in these cases.
			shouldFaceHero = false;
		}
		else if(IsFrozen())
		{
			// Don't face the hero if we're frozen
			shouldFaceHero = false;
		}

		if(shouldFaceHero && Singleton<TheGame>.Instance.hero != null)
		{
			Vector3 dirToHero = Singleton<TheGame>.Instance.hero.transform.position - GetTransform().position;
			// A Slerp factor of 0.2 turns a fifth of the remaining angle per frame, e.g. 90
			// degrees off becomes 72 after one frame, so the turn rate depends on frame rate.
			Quaternion lookAtDir = Quaternion.LookRotation(dirToHero.normalized, Vector3.up);
			GetTransform().rotation = Quaternion.Slerp(GetTransform().rotation, lookAtDir, 0.2f);
		}
		
		// Removes pitch and roll, keeping only yaw, so the enemy stays upright.
		if(m_clampToHorizontal)
		{
			Vector3 euler = GetTransform().rotation.eulerAngles;
			euler.x = 0.0f;
			euler.z = 0.0f;
			GetTransform().rotation = Quaternion.Euler(euler);
		}
		
		// Alternate idles run only in the Idle main-layer state and outside melee, at random
		// intervals between the min and max times.
		if(m_animState.GetLayerState(AnimState.Layer.Main) == AnimState.State.Idle &&
		   !object.Equals(currentState, BadGuyState.BadGuyInMeleeCombat) &&
		   m_animator != null)
		{
			m_idleTimer += TimingManager.gameDeltaTime;
			if(m_idleTimer > m_timeToNextAltIdle)
			{
				m_timeToNextAltIdle = UnityEngine.Random.Range( m_minAltIdleTime, m_maxAltIdleTime );
				m_idleTimer = 0.0f;
				m_animator.SetFloat(animId_AltIdleValue, UnityEngine.Random.Range(0.0f, 1.0f));
				m_animator.SetTrigger(animId_BeginAltIdle);
				
				// Make the bad guy sometimes jabber
				if(m_jabbering && UnityEngine.Random.Range(0.0f, 1.0f) < 0.2f)
				{
					m_jabbering.Jabber();
				}
			}
		}

		// Save off the projected position...
		m_projectedPosVelocity = ( GetTransform().position - m_projectedLastPos ) / TimingManager.gameDeltaTime;
		// Velocity is displacement over game delta time, e.g. 0.1 units moved in 0.02 s gives 5
		// units/s.
		m_projectedLastPos = GetTransform().position;

		UpdateAttackButton();
		
		base.OnUpdate();
	}

	/// <summary>
	/// Extrapolates linearly from the last frame's velocity, e.g. velocity (5,0,0) and time 0.5
	/// give the current position plus (2.5,0,0).
	/// </summary>
	public Vector3 GetProjectedPosition( float time )
	{
		return ( GetTransform().position + m_projectedPosVelocity * time );
	}

	protected override void OnLateUpdate()
	{
		base.OnLateUpdate();
	}
	
	/// <summary>
	/// Entry point for animation events; it forwards to the virtual handler so subclasses can
	/// replace the handling.
	/// </summary>
	public void OnAnimationEvent(string ev)
	{
		HandleAnimationEvent(ev);
	}

	/// <summary>
	/// This is where animation events are handled for non-grounded platform BadGuys.
	/// </summary>
	/// <param name="ev">Event.</param>
	protected virtual void HandleAnimationEvent(string ev)
	{
		switch(ev)
		{
		// A shot is released only if FireAtTarget stored a target, the enemy is still shooting and
		// not being removed, and both a weapon and a muzzle exist. It aims at the target's
		// ProjectileTarget child when present and passes this enemy's own colliders to Fire.
		// SetHasFired runs whether or not a shot was released.
		case "shoot": // Standard projectile fire event, most badguys use this
			if(m_lastWeaponTarget != null && m_animState != null &&
			   !m_destroying &&
			    m_animState.GetLayerState(AnimState.Layer.Main) == AnimState.State.Shooting &&
			    m_projectileWeapon != null && m_weaponMuzzleTransform != null)
			{
				Transform ftDest = m_lastWeaponTarget;
				ProjectileTarget pt = ftDest.gameObject.GetComponentInChildren<ProjectileTarget>();
				if(pt != null)
				{
					ftDest = pt.transform;
				}
				m_projectileWeapon.Fire(gameObject, m_weaponMuzzleTransform, ftDest, false, m_physics.GetAllColliders());
			}
			LiveEnemies.SetHasFired(gameObject);
			break;
		}
	}

	/// <summary>
	/// Footstep events have the form "footstep=x": "l" maps to index 0 and any other value to 1. A
	/// foot plays only if more than 0.1 s of real time has passed since its last step, e.g. left
	/// steps at 10.00 and 10.05 play once. All other events go to SoundEffectManager.
	/// </summary>
	public virtual void OnAnimationAudioEvent(string ev)
	{
		const string footstepString = "footstep=";
		if(ev.Contains(footstepString))
		{
			char[] seperatingChars = {'='};
			string[] tokens = ev.Split(seperatingChars);
			if(tokens.Length == 2)
			{
				float time = Time.realtimeSinceStartup;
				int index3 = 0;
				if(tokens[1] == "l")
				{
					index3 = 0;
				}
				else
				{
					index3 = 1;
				}
				float lastTime = m_footStepTimes[index3];
				if(time - lastTime > 0.1f)
				{
					m_footStepTimes[index3] = time;
					Singleton<SoundEffectManager>.Instance.PlayRandomClip(m_footstepSoundIds, 1.0f, false, transform, false);
				}
			}
		}
		else
		{
			Singleton<SoundEffectManager>.Instance.ProcessAnimationAudioEvent(ev, gameObject);
		}
	}

	public BadGuyType GetBadGuyType()
	{
		return badGuyType;
	}

	/// <summary>
	/// The enter handler yields once; the inactive state has no per-frame work of its own, so
	/// OnUpdate's facing and idle logic is all that runs.
	/// </summary>
	protected IEnumerator BadGuyInactive_EnterState()
	{
		yield return true;
	}

	protected void BadGuyInactive_ExitState()
	{
	}

	protected void BadGuyInactive_Update()
	{
	}

	/// <summary>
	/// Takes the path's current spline and optionally places the enemy at its start, or at its end
	/// (t = 1) when moving Backwards, snapping down from 0.1 units above. It then follows the
	/// spline once, with a scaled velocity and set2DPos true, so only x and z are taken from the
	/// spline.
	/// </summary>
	public void BeginFollowPath(BadGuyPath path, float velocity, Direction direction, bool setInitialPosition)
	{
		m_path = path;
		m_targetSpline = path.GetCurrentSpline();
		
		if(setInitialPosition)
		{
			GetTransform().position = m_targetSpline.GetPositionOnSpline( direction == Direction.Backwards ? 1.0f : 0.0f );
			RaycastHit hit;
			if( m_snapToFloor && Physics.Raycast( GetTransform().position + Vector3.up * 0.1f, Vector3.down, out hit, 10.0f,
			                                        LayerStateMasks.GetMask( LayerStateMasks.Mask.PathRayCast ) ) )
			{
				GetTransform().position = hit.point;
			}
		}
		
		BeginFollowSpline(m_targetSpline, velocity * m_pathVelocityMultiplier, WrapMode.Once, direction, true);
	}

	/// <summary>
	/// The nearer end node gives the starting guess of 0 or 1. If the enemy is more than 0.1 units
	/// from that node, the parameter is refined within a window around the guess, e.g. 2 units away
	/// on a 40-unit spline gives deltaPos = 8/40 = 0.2, a search over [0, 0.2], and a resolution of
	/// 0.05.
	/// </summary>
	public virtual void BeginFollowSpline(Spline spline, float velocity, WrapMode wrap, Direction direction, bool set2DPos = false)
	{

		if(SetState(BadGuyState.BadGuyFollowSpline))
		{
			m_splineDirection = direction;
			m_wrapMode = wrap;
			
			RaycastHit hit;
			
			// Find when I actually start on the spline "looking" down it
			SplineNode startNode = spline.SplineNodes[0];
			SplineNode finalNode = spline.SplineNodes[spline.SplineNodes.Length - 1];
			
			float distanceToInitialNode = (startNode.transform.position - transform.position).magnitude;
			float distanceToFinalNode = (finalNode.transform.position - transform.position).magnitude;
			
			float shortestDistance = distanceToInitialNode;
			m_splinePosition = 0.0f;
			
			SplineNode closestNode = startNode;
			if(distanceToInitialNode > distanceToFinalNode)
			{
				shortestDistance = distanceToFinalNode;
				closestNode = finalNode;
				m_splinePosition = 1.0f;
			}
			
			if(shortestDistance > 0.1f)
			{
				// If we're already near a node, find our quick approximation, but if we've already
				// been flung onto a spline, this will be to great of a calculation
				float deltaPos = (shortestDistance * 4.0f) / spline.Length;
				float resolution = deltaPos / 4.0f;
				m_splinePosition = spline.GetClosestPointParam(GetTransform().position, 2,
					                   Mathf.Max(0.0f, m_splinePosition - deltaPos), // Don't go "beyond" (before or past) the nodes
				                       Mathf.Min(1.0f, m_splinePosition + deltaPos),
				                       resolution, 0.1f);
			}
			
			m_maxVelocity = velocity;
			m_targetSpline = spline;

			m_reachedEndOfSpline = false;
			// With set2DPos the enemy keeps its current height and takes only x and z from the
			// spline; otherwise it takes the full spline point and, if snapping, uses a ray that
			// starts 0.15 units below that point.
			if(set2DPos)
			{
				Vector3 pos = m_targetSpline.GetPositionOnSpline(m_splinePosition);
				GetTransform().position = new Vector3(pos.x, GetTransform().position.y, pos.z);
			}
			else
			{
				GetTransform().position = m_targetSpline.GetPositionOnSpline(m_splinePosition);
				if( m_snapToFloor && Physics.Raycast( GetTransform().position + Vector3.down * 0.15f, Vector3.down, out hit, 10.0f,
				                                  LayerStateMasks.GetMask( LayerStateMasks.Mask.PathRayCast ) ) )
				{
					GetTransform().position = hit.point;
				}
			}
			// Resampling here keeps the placement jump from being read as movement by the next
			// velocity estimate and by OrientateToSpline.
			m_projectedLastPos = GetTransform().position;
		}
	}
	
	/// <summary>
	/// Moves only while fully alive; both a dying phase and death freeze spline progress.
	/// </summary>
	protected void BadGuyFollowSpline_Update()
	{
		if( m_aboutToDie == eAboutToDie.Alive && !IsDead() )
		{
			BadGuyFollowSpline_MovePlayer();
		}
	}
	
	/// <summary>
	/// The end counts as reached above 0.999 going forward or below 0.001 going backward, but only
	/// Once and ClampForever stop there; other wrap modes keep running. No position is written
	/// here, only animator parameters, and through OrientateToSpline the rotation. At the end the
	/// enemy goes inactive and notifies its path.
	/// </summary>
	private void BadGuyFollowSpline_MovePlayer()
	{
		float speed = 0.0f;
		float direction = 0.0f;
				
		float splinePosition = OrientateToSpline( m_targetSpline );

		bool atEnd = m_splineDirection == Direction.Backwards ? splinePosition < 0.001f : splinePosition > 0.999f;
		if(!atEnd || (m_wrapMode != WrapMode.Once && m_wrapMode != WrapMode.ClampForever))
		{
			speed = m_maxVelocity;
			m_animator.SetFloat(animId_Speed, speed);
			m_animator.SetFloat(animId_Direction, direction);
		}
		else
		{
  			m_animator.SetFloat(animId_Speed, 0.0f);
  			m_animator.SetFloat(animId_Direction, 0.0f);
			SetState(BadGuyState.BadGuyInactive);
			
			m_reachedEndOfSpline = true;
			
			if(m_path)
			{
				m_path.ReachedEndOfSpline();
			}
		}
	}
	
	/// <summary>
	/// Re-estimates the spline parameter from movement since the last sample, searching a window of
	/// (distance + 0.5) / Length around the old value, e.g. 0.1 units moved on a 24-unit spline
	/// gives 0.6/24 = 0.025. It skips the search below 0.001 units of movement, wraps the result,
	/// takes yaw from the spline (plus 180 degrees going backward), blends 20% toward a point
	/// further along, and slerps 0.2 toward that.
	/// </summary>
	private float OrientateToSpline(Spline spline)
	{
		if (spline.Length > 0)
		{
			Vector3 moveMent = GetTransform().position - m_projectedLastPos;
			float distMoved = moveMent.magnitude;
			if (distMoved > 0.001f)
			{
				float deltaPos = (distMoved + 0.5f) / spline.Length;
				float resolution = deltaPos / 4.0f;
				
				m_splinePosition = spline.GetClosestPointParam(GetTransform().position, 2,
				           Mathf.Max(0.0f, m_splinePosition - deltaPos), // Don't go "beyond" (before or past) the nodes
				           Mathf.Min(1.0f, m_splinePosition + deltaPos),
				           resolution, 0.1f);
			}
		}
		else
		{
			m_splinePosition = 0.0f;
		}
		
		float wrappedPosition = SplineHelpers.WrapValue( m_splinePosition, 0.0f, 1.0f, m_wrapMode );
		
		Quaternion rotation = spline.GetOrientationOnSpline(wrappedPosition);

		Vector3 euler = rotation.eulerAngles;
		euler.x = 0.0f; 
		euler.z = 0.0f;
		if (m_splineDirection == Direction.Backwards) 
		{
			euler.y += 180.0f;
		}
		
		float lookaheadPosition;
		if (m_splineDirection == Direction.Forwards)
		{
			// A lookahead of 0.75 world units becomes a parameter step, e.g. 0.75/30 = 0.025 on a
			// 30-unit spline, clamped to [0, 1].
			lookaheadPosition = Mathf.Clamp01( wrappedPosition + 0.75f / spline.Length );
		}
		else
		{
			lookaheadPosition = Mathf.Clamp01( wrappedPosition - 0.75f / spline.Length );
		}
		
		Vector3 lookaheadPos = spline.GetPositionOnSpline( lookaheadPosition );
		Vector3 toLookVector = lookaheadPos - GetTransform().position;
		if( toLookVector.sqrMagnitude > 0.00001f )
		{
			rotation = Quaternion.LookRotation( toLookVector.normalized );
			Vector3 euler2 = rotation.eulerAngles;
			euler.y = Mathf.LerpAngle( euler.y, euler2.y, 0.2f );
		}
		
		Quaternion targetQuat = Quaternion.Euler(euler);
		GetTransform().rotation = Quaternion.Slerp(GetTransform().rotation, targetQuat, 0.2f);

		return wrappedPosition;
	}
	
	/// <summary>
	/// Enters melee only if a melee component exists, but shows the health bar either way.
	/// </summary>
	public void BeginMeleeCombat()
	{
		if( meleeCombat != null ) 
		{
			SetState(BadGuyState.BadGuyInMeleeCombat);
		}
		if(m_healthBar)
		{
			m_healthBar.Show();
		}
	}
	
	public void EndMeleeCombat()
	{
		SetState(BadGuyState.BadGuyInactive);
		if(m_healthBar)
		{
			m_healthBar.Hide();
		}
	}
	
	/// <summary>
	/// The melee state handlers hand off to the melee component; only the enter handler passes this
	/// enemy.
	/// </summary>
	protected void BadGuyInMeleeCombat_EnterState()
	{
		meleeCombat.BeginCombat(this);
	}
	
	protected void BadGuyInMeleeCombat_ExitState()
	{
		meleeCombat.EndCombat();
	}
	
	protected void BadGuyInMeleeCombat_Update()
	{
		meleeCombat.UpdateCombat();
	}

	public void BeginProjectileCombat()
	{
		if( m_projectileCombat != null ) 
		{
			SetState( BadGuyState.BadGuyInProjectileCombat );
		}
	}
	
	public void EndProjectileCombat()
	{
		SetState( BadGuyState.BadGuyInactive );
	}
	
	/// <summary>
	/// The projectile-combat state handlers hand off to the projectile component.
	/// </summary>
	protected void BadGuyInProjectileCombat_EnterState()
	{
		m_projectileCombat.BeginCombat();
	}
	
	protected void BadGuyInProjectileCombat_ExitState()
	{
		m_projectileCombat.EndCombat();
	}
	
	protected void BadGuyInProjectileCombat_Update()
	{
		m_projectileCombat.UpdateCombat();
	}

	/// <summary>
	/// Passes the peek direction as an integer parameter before the trigger, so the animator can
	/// choose the peek on the same update.
	/// </summary>
	public void BeginPeek(int direction)
	{
		m_animator.SetInteger("PeekParam", direction);
		m_animator.SetTrigger("BeginPeek");
	}
	
	public void EndPeek()
	{
		m_animator.SetTrigger("EndPeek");
	}
	
	public void DestroyHeldMissile()
	{
		if( m_projectileCombat )
		{
			m_projectileCombat.DestroyHeldMissile();
		}
	}

	/// <summary>
	/// Switches to projectile combat first, so the throw happens inside that state.
	/// </summary>
	public void ThrowMissile()
	{
		BeginProjectileCombat();
		if( m_projectileCombat )
		{
			m_projectileCombat.ThrowMissile();
		}
	}
	
	/// <summary>
	/// Suppressed while the enemy is in a non-visible rail region.
	/// </summary>
	public void ThrowMissileAtTarget( Transform target, MortarProjectile.OnThrow mortarThrowCallback = null )
	{
		if(m_railVisTracker && m_railVisTracker.enabled && m_railVisTracker.inNonVisibleRegion)
		{
			return;
		}

		if(m_projectileCombat)
		{
			m_projectileCombat.ThrowMissileAtTarget(target, mortarThrowCallback);
		}
	}
	
	/// <summary>
	/// Reads the hero's animation state, not this enemy's.
	/// </summary>
	public bool IsThrowing()
	{
		return Singleton<TheGame>.Instance.hero.GetAnimState().GetLayerState( AnimState.Layer.Main ) == AnimState.State.Throwing;
	}

	public void FireAtHero()
	{
		FireAtTarget( Singleton<TheGame>.Instance.hero.transform );
	}

	/// <summary>
	/// Only records the target and triggers the animation; the projectile leaves later, when the
	/// animation raises the "shoot" event. Ignored while the enemy is being removed or is
	/// off-camera on the rail.
	/// </summary>
	public virtual void FireAtTarget( Transform target )
	{
		if( m_destroying )
		{
			return;
		}

		if(m_railVisTracker && m_railVisTracker.enabled && m_railVisTracker.inNonVisibleRegion)
		{
			return;
		}

		m_lastWeaponTarget = target;
		m_animator.SetTrigger("Shoot");
	}

	/// <summary>
	/// After the optional delay, this plays pooled death particles at each spawn point (returned
	/// after 2.5 s), releases orbs unless the enemy is aerial, plays the evaporate sound, and drops
	/// its missile and button. After a further 0.15 s it marks the enemy removed, deactivates it,
	/// which takes it out of the shared list through OnDisable, and returns it to the pool.
	/// </summary>
	IEnumerator DestroyCharacterDelayed( float delayTime)
	{
		if(delayTime > 0.0f)
		{
			yield return new WaitForSeconds( delayTime );
		}
		
		if( deathParticleSystem != null && deathParticleSpawnPoints != null && QualityDetection.enableMediumParticles && Singleton<EffectsPrefabPool>.Exists())
		{
			foreach( Transform spawnPoint in deathParticleSpawnPoints )
			{
				GameObject deathParticle = Singleton<EffectsPrefabPool>.Instance.GetInstance(deathParticleSystem.gameObject);
				deathParticle.transform.position = spawnPoint.position;
				deathParticle.transform.rotation = deathParticleSystem.transform.rotation;
				deathParticle.SetActive(true);
				deathParticle.transform.parent = RuntimeObjects.GetRootObject().transform;
				ParticleSystem ps = deathParticle.GetComponent<ParticleSystem>();
				ps.Play();
				Singleton<EffectsPrefabPool>.Instance.ReturnInstanceDelayed(deathParticle, 2.5f);
			}
		}
		
		// If there are spawn points to spawn the orbs at, use the first one.
		// Otherwise, spawn them at the badguy's root position.
		Transform orbT = ( deathParticleSpawnPoints != null && deathParticleSpawnPoints.Length > 0 ) ? deathParticleSpawnPoints[0] : null;
		if(!orbT)
		{
				orbT = gameObject.transform;
		}

		if(!(this is AerialBadGuy))
		{
			Singleton<OrbManager>.Instance.ReleaseTheOrbs(orbT.position, m_numberOfOrbsHeld,0.0f /*numSecsToStart*/);
		}
		Singleton<SoundEffectManager>.Instance.PlayRandomClip(m_evaporateSoundIds, 1.0f, false, transform, false);

		DestroyHeldMissile();
		DestroyAttackButton();
		
		yield return new WaitForSeconds( 0.15f );
		
		m_hasBeenRemoved = true;
		gameObject.SetActive(false);
		
		if(Singleton<BadGuyPool>.Exists())
		{
			Singleton<BadGuyPool>.Instance.ReturnInstance(this);
		}
	}
	
	/// <summary>
	/// Runs once per life: the m_destroying guard stops repeats, and each kill is added to the HUD
	/// total before the removal coroutine starts.
	/// </summary>
	public void DestroyCharacter( float delayTime)
	{
		if( m_destroying )
		{
			return;
		}

		m_destroying = true;
		HUDSettings.AddToKilledTotal();
		ClearAttackTarget();
		
		StartCoroutine(DestroyCharacterDelayed(delayTime));
	}
	
	/// <summary>
	/// Removal without a kill: it does nothing if the enemy is already being removed or dead, marks
	/// it dead with 0 health, and takes it out of LiveEnemies without adding to the HUD kill total.
	/// Spawn effects then handle the exit, or without them the enemy is deactivated and pooled at
	/// once.
	/// </summary>
	public virtual void Despawn()
	{
		if( m_destroying )
		{
			return;
		}

		if(m_health && m_health.isDead)
		{
			return;
		}
		
		DestroyHeldMissile();
		DestroyHeldMissile(); // Yes, this is twice on purpose...
		DestroyAttackButton();
		ClearAttackTarget();
		
		m_destroying = true;
		m_health.isDead = true;
		m_health.health = 0.0f;
		
		// Don't give the player credit for the badguy...
		LiveEnemies.Remove(gameObject);
		
		// Just to be safe...
		if(m_spawnEffects)
		{
			m_spawnEffects.Despawn(true);
		}
		else
		{
			gameObject.SetActive(false);
			
			if(Singleton<BadGuyPool>.Exists())
			{
				Singleton<BadGuyPool>.Instance.ReturnInstance(this);
			}
		}
	}
	
	/// <summary>
	/// Flattens the impact direction, tilts it 45 degrees upward and scales it to 9, e.g. (1,0,0)
	/// gives about (6.36, 6.36, 0); a purely vertical impact gives (0, 9, 0).
	/// </summary>
	private Vector3 GetDeathThrowVel(Vector3 impactDir)
	{
		impactDir.y = 0.0f;
		Vector3 throwDir = (impactDir + Vector3.up).normalized;
		
		float magicThrowConstant = 9.0f;
		return throwDir * magicThrowConstant;
	}
	
	/// <summary>
	/// Freezes only when a freezer exists and the enemy allows freezing.
	/// </summary>
	public void OnFreeze(IceMortar mortar)
	{
		if( m_freezer != null && CanBeFrozen() )
		{
			m_freezer.Freeze();
		}
	}
	
	/// <summary>
	/// Ignored once the enemy is dead or being removed, and for mortars thrown by another BadGuy. A
	/// forced death applies only when this enemy is the mortar's designated victim; otherwise
	/// proximity damage applies. On death, aerial enemies are flung at 8 times the direction away
	/// from the mortar, and others ragdoll and are removed after 2.5 s. Survivors play a random hit
	/// reaction and jabber.
	/// </summary>
	public void OnNearbyMortar(MortarBase mortar)
	{
		if(m_health && !m_health.isDead && !m_destroying)
		{
			if(mortar.attacker.GetComponent<BadGuy>())
			{
				return;
			}

			Damage damage = mortar.gameObject.GetComponent< Damage >();
			if( damage )
			{
				if( damage.willForceDeath && object.ReferenceEquals( damage.badGuyToKill, this ) )
				{
					m_health.KillMeQuick();
				}
				else
				{
					m_health.DoDamage( damage.m_proximityDamage );
				}
			}
			
			if(m_health.isDead)
			{
				Singleton<TheGame>.Instance.hero.KilledBadGuy();
				mortar.KilledBadGuy(this);
				
				AerialBadGuy aerialBadGuy = this as AerialBadGuy;
				Vector3 throwDir = Vector3.Normalize( transform.position - mortar.transform.position );
				if( aerialBadGuy )
				{
					aerialBadGuy.Die( throwDir * 8.0f );
				}
				else
				{
					m_physics.EnableRagDoll(GetDeathThrowVel(throwDir), false);
					// Destroy the character after a delay,
					// leaves the dead ragdoll longer for other physics effects (Maybe)
					DestroyCharacter(2.5f);
				}
			}
			else
			{
				mortar.HitBadGuy();

				m_animator.SetFloat( animId_RandomReactionBlend, UnityEngine.Random.Range( 0.0f, 1.0f ) );
				m_animator.SetTrigger( animId_BeginShotReaction );

				if( m_jabbering != null )
				{
					m_jabbering.Jabber();
				}
			}
		}
	}
	
	/// <summary>
	/// The hit reaction and jabber come before the attacker check, so they play for any impact
	/// while the enemy is not being removed. While frozen, any hit not from a BadGuy kills and
	/// shatters the enemy regardless of damage. Otherwise damage applies, and a killing hit throws
	/// the ragdoll against the surface normal.
	/// </summary>
	public virtual void HandleProjectileImpact( ProjectileBase.ProjectileImpactData data )
	{
		if( m_destroying )
		{
			return;
		}

		m_animator.SetFloat( animId_RandomReactionBlend, UnityEngine.Random.Range( 0.0f, 1.0f ) );
		m_animator.SetTrigger( animId_BeginShotReaction );
		
		if( m_jabbering != null )
		{
			m_jabbering.Jabber();
		}
		
		if(m_health && !m_health.isDead)
		{
			if(data.m_attacker.GetComponent<BadGuy>())
			{
				return;
			}
			
			if(m_freezer != null && m_freezer.isFrozen)
			{
				Singleton<TheGame>.Instance.hero.KilledBadGuy();
				m_health.KillMeQuick(); // Freezing overrides everything!
				
				m_physics.DisableSimplePhysics();
				m_freezer.Shatter(true);
				DestroyHeldMissile();
			}
			else
			{
				if( data.m_damage )
				{
					if( data.m_damage.willForceDeath && object.ReferenceEquals( data.m_damage.badGuyToKill, this ) )
					{
						m_health.KillMeQuick();
					}
					else
					{
						m_health.DoDamage( data.m_damage.m_impactDamage );
					}
				}
				
				if(m_health.isDead)
				{
					Singleton<TheGame>.Instance.hero.KilledBadGuy();
					m_physics.EnableRagDoll(GetDeathThrowVel(-data.m_normal), false);
					// Destroy the character after a delay,
					// leaves the dead ragdoll longer for other physics effects (Maybe)
					DestroyCharacter(2.5f);
				}
			}
		}
	}

	/// <summary>
	/// True for every phase other than Alive.
	/// </summary>
	public bool aboutToDie
	{
		get
		{
			return m_aboutToDie != eAboutToDie.Alive;
		}
	}
	/// <summary>
	/// Acts only when the phase changes: it mirrors the phase to the animator, faces the hero, and
	/// restarts a 4-second timer back to Alive; setting Alive cancels the timer. E.g. a phase set
	/// at t = 0 and another at t = 3 resets at t = 7.
	/// </summary>
	public void AboutToDie( eAboutToDie phase )
	{
		if( m_aboutToDie != phase )
		{
			m_aboutToDie = phase;
			m_animator.SetInteger( "AboutToDie", (int)m_aboutToDie );
			if( phase != eAboutToDie.Alive )
			{
				gameObject.transform.LookAt( Singleton<TheGame>.Instance.hero.transform );
			}
			base.CancelInvoke( "AboutToDieReset" );
			if( phase != eAboutToDie.Alive ) 
			{
				base.Invoke( "AboutToDieReset", 4.0f );
			}
		}
	}
	
	/// <summary>
	/// Clears the animator parameter only when needed, then always returns to Alive.
	/// </summary>
	private void AboutToDieReset()
	{
		if( m_aboutToDie != eAboutToDie.Alive ) 
		{
			m_animator.SetInteger( "AboutToDie", 0 );
		}
		m_aboutToDie = eAboutToDie.Alive;
	}
}
