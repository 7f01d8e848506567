using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Manages tracking a target for auto-targeting/auto-firing
/// 
/// This class tracks and maintains the set of locked targets. When a target
/// is locked it becomes the current target, the hero aims at it and, when
/// auto fire is enabled, a coroutine fires the current weapon at it. Targeting
/// ends when the target is no longer valid.
/// </summary>
public class HeroAutoTargeting : MonoBehaviour {
	
	public enum WeaponSide
	{
		Left,
		Right,
	};
	
	public WeaponSide m_weaponSide = WeaponSide.Left;

	private float m_aimWeaponTimer = 0.0f;
	public HeroWeaponSelector m_weaponSelector;

	public Transform m_weaponMuzzleTransform;
	public Transform m_shoulderTransform;
	
	// The aim direction is converted into the local space of this
	// transform before it is mapped onto the aiming animation parameters.
	public Transform m_aimingOverlayRelativeTransform;
	
	// If queueing is disallowed, autoupdate will reset and target whatever the player has selected
	public bool m_allowTargetQueueing = false;
	
	private bool m_isAutoTargeting = false;
	private GameObject m_currentTarget = null;
	private GameObject m_currentAimTarget = null;
	private BadGuy m_currentTargetBadGuy;
	private WelvalioWeakspot m_currentTargetWelvalioWeakspot;
	private Animator m_animator;
	private AnimState m_animState;
	private CharacterPhysics m_physics;
	private bool m_autoFireEnabled = false;
	private float m_autoFireEnableChangeTime = 0;
	
	// When enabled, the weapon animations are played on an override layer
	// that is blended in while aiming.
	public bool m_weaponAnimLayerOverrideEnabled = true;
	public AnimState.Layer m_weaponAnimLayerOverride = AnimState.Layer.LeftUpperOverride;
	public bool m_doPhysicalAimingLimits = true;

	private float m_autoTargetAngleH = 0.0f;
	private float m_autoTargetAngleV = 0.0f;


	public float m_maxTargetDistance = 300.0f;
	
	public float m_aimDisableDelay = 0.5f;
	public float m_aimDisableBlendTime = 0.2f;
	
	// When queueing, once the maximum number of queued targets is reached,
	// additional targets are not locked.
	public int m_numQueueableTargets = 8;
	
	private List<GameObject> m_targetQueue = new List<GameObject>();
	
	private Weapon m_weapon;
	
	private bool m_canAimAtTarget = true;
	private bool m_canShootTarget = true;
	
	private Vector3 m_lastAimVector = Vector3.zero;
	
	private Vector2 m_last2DAimOffset = Vector2.zero;
	/// <summary>
	/// The hero counts as aiming until the disable delay after firing stops has fully elapsed.
	/// </summary>
	public bool isAiming { get { return m_aimWeaponTimer > 0.0f; } }
	public bool isAutoTargeting { get { return m_isAutoTargeting; } }
	public GameObject currentTarget { get { return m_currentTarget; } }
	public bool canAimAtTarget { get { return m_canAimAtTarget; } }
	public Vector3 lastAimVector { get { return m_lastAimVector; } }
	public Vector2 last2DAimOffset { get { return m_last2DAimOffset; } }
	
	private int animId_RangedShooting;
	private int animId_DoRangedShotMainLayer;
	private int animId_DoRangedShotUpperLeftLayer;
	private int animId_DoRangedShotUpperRightLayer;
	private int animId_RangedAimHorizontal;
	private int animId_RangedAimVertical;
	
	
	
	// Use this for initialization
	void Awake() {
		
		m_animator = GetComponentInChildren<Animator>();
		m_animState = GetComponentInChildren<AnimState>();
		m_physics = GetComponentInChildren<CharacterPhysics>();

		animId_RangedShooting = Animator.StringToHash("RangedShooting");
		animId_DoRangedShotMainLayer = Animator.StringToHash("DoRangedShotMainLayer");
		animId_DoRangedShotUpperLeftLayer = Animator.StringToHash("DoRangedShotUpperLeftLayer");
		animId_DoRangedShotUpperRightLayer = Animator.StringToHash("DoRangedShotUpperRightLayer");
		animId_RangedAimHorizontal = Animator.StringToHash("RangedAimHorizontal");
		animId_RangedAimVertical = Animator.StringToHash("RangedAimVertical");
		
		Starship.Assert(m_weaponSelector != null, "HeroAutoTargeting is missing required HeroWeaponSelector");
		// The weapon is read once here. A later change in the selector is not seen by this
		// component.
		m_weapon = m_weaponSelector.GetCurrentWeapon();
	}
	
	// Update is called once per frame
	void Update () {
		
		if (m_allowTargetQueueing)
		{
			m_targetQueue.RemoveAll(t => t == null);
			if (!m_isAutoTargeting)
			{
				if (m_targetQueue.Count > 0)
				{
					DoAutoTargeting(m_targetQueue[0]);
				}
			}
			else if (!m_canShootTarget)
			{
				// Cycle target queue - if we are unable to shoot the currently locked target
				if (m_targetQueue.Count > 1)
				{
					// Moves the blocked target to the back of the queue and locks the new head.
					// Example: [A,B,C] becomes [B,C,A] and B is targeted.
					m_targetQueue.Remove(m_currentTarget);
					m_targetQueue.Add(m_currentTarget);
					DoAutoTargeting(m_targetQueue[0]);
					DisableAutoFire();
				}
			}
		}
		
		UpdateAiming();
		UpdateAutoTargeting();
		
		if (m_isAutoTargeting && m_autoFireEnabled)
		{
			if (m_aimWeaponTimer <= 0)
			{
				// The timer is reloaded only when it has run out. While firing it is never
				// decremented, because decrementing happens only in the else branch. So
				// m_aimDisableDelay is the hold time counted from when firing stops.
				m_aimWeaponTimer = m_aimDisableDelay;
				
				m_autoTargetAngleH = 0.0f;
				m_autoTargetAngleV = 0.0f;	
				
				if ( m_weaponAnimLayerOverrideEnabled )
				{
					m_animState.EnableLayer(m_weaponAnimLayerOverride, 0.075f);
				}
				m_animator.SetBool(animId_RangedShooting, true);
			}
		}
		else if (m_aimWeaponTimer > 0)
		{
			// If the player is being shot, the shoot state is negated, so
			// we want to bail out early
			AnimState.State mainState = m_animState.GetLayerState(AnimState.Layer.Main);
			if (mainState == AnimState.State.Shot)
			{
				// Zeroing here and then subtracting the delta makes the timer negative, so the aim
				// layer is released in this same frame with the short 0.05 s blend.
				m_aimWeaponTimer = 0.0f;
			}
			
			m_aimWeaponTimer -= TimingManager.gameDeltaTime;
			if (m_aimWeaponTimer < 0)
			{
				m_aimWeaponTimer = 0;
				if (m_animState.IsLayerEnabled(m_weaponAnimLayerOverride))
				{
					m_animState.DisableLayer(m_weaponAnimLayerOverride, (mainState == AnimState.State.Shot) ? 0.05f : m_aimDisableBlendTime );
				}
				// Picks the same trigger that OnWeaponFired sets, so a pending shot trigger is
				// cleared when aiming ends.
				int animId = animId_DoRangedShotMainLayer;
				if (m_weaponAnimLayerOverrideEnabled)
				{
					if (m_weaponAnimLayerOverride == AnimState.Layer.LeftUpperOverride)
					{
						animId = animId_DoRangedShotUpperLeftLayer;
					}
					else
					{
						animId = animId_DoRangedShotUpperRightLayer;
					}
				}
				m_animator.ResetTrigger(animId);
				m_animator.SetBool(animId_RangedShooting, false);
			}
		}
	}

	void LateUpdate() {
		
	}
	
	public bool IsTargeted(GameObject go)
	{
		if (m_allowTargetQueueing)
		{
			// If we can target multiple things, we keep a queue - this just indicates that the object being
			// tested for is in there somewhere
			return m_targetQueue.Contains(go);
		}
		else
		{
			// If we can't queue targets, we just say yes when the queried game object is currently under targeted
			return (m_currentTarget == go);
		}
	}
	
	public bool BeginAutoTargeting(GameObject target)
	{
		if (m_allowTargetQueueing)
		{
			// A full queue rejects every new lock, including one that would replace the current
			// target.
			if (m_targetQueue.Count >= m_numQueueableTargets)
			{
				// Can't lock more - we have a full queue
				return false;
			}
			
			if (m_targetQueue.Contains (target))
			{
				// Already targeted
				return false;
			}
			
			// DoAutoTargeting runs before the Add, so a first lock is both current and queue[0].
			if (!m_isAutoTargeting)
			{
				// Target the thing we clicked if we weren't targetting anything
				DoAutoTargeting(target);
			}
			
			// Queue target regardless
			m_targetQueue.Add(target);
		}
		else
		{
			if (m_isAutoTargeting && m_currentTarget == target)
			{
				// Already targeting this thing, do nothing
				return false;
			}
			
			DoAutoTargeting(target);
		}
		return true;
	}
	
	void DoAutoTargeting(GameObject target)
	{
		// Ends targeting on the previous BadGuy before switching, so each BeginTargeting is paired
		// with an EndTargeting.
		if (m_currentTargetBadGuy)
		{
			m_currentTargetBadGuy.EndTargeting();
		}
		
		m_isAutoTargeting = true;
		// Searches children first, then parents, so a part attached under an enemy still resolves
		// to its owning BadGuy.
		m_currentTargetBadGuy = target.GetComponentInChildren<BadGuy>();
		if (m_currentTargetBadGuy == null)
			m_currentTargetBadGuy = target.GetComponentInParent<BadGuy>();
		if (m_currentTargetBadGuy)
		{
			m_currentTargetBadGuy.BeginTargeting();
		}
		m_currentTargetWelvalioWeakspot = target.GetComponent<WelvalioWeakspot>();
		
		m_currentTarget = target;
		m_currentAimTarget = m_currentTarget;
		
		// Aims at a ProjectileTarget child when one exists; otherwise aims at the target itself.
		ProjectileTarget projectileTarget = m_currentTarget.GetComponentInChildren<ProjectileTarget>();
		if (projectileTarget != null)
		{
			m_currentAimTarget = projectileTarget.gameObject;
		}		
		
		// With queueing, firing starts at once. Without queueing, auto fire starts disabled and
		// UpdateAutoTargeting enables it once the shot is clear and 0.1 s have passed.
		if (m_allowTargetQueueing)
		{
			EnableAutoFire();
		}
		else
		{
			DisableAutoFire();
		}
	}
	
	public void UpdateAutoTargeting()
	{
		if (!m_isAutoTargeting)
		{
			m_canShootTarget = false;
			return;
		}
		
		if (m_currentTarget == null || !m_currentTarget.activeInHierarchy)
		{
			EndAutoTargeting();
			return;
		}
		
		if (m_currentTargetBadGuy != null)
		{
			// If we were tracking a bad guy and it died, bail out
			if (m_currentTargetBadGuy.GetHealth().isDead || m_currentTargetBadGuy.IsDestroying())
			{
				EndAutoTargeting();
				return;
			}
		}

		if (m_currentTargetWelvalioWeakspot != null)
		{
			// If we were tracking a weakspot and its not targetable anymore, bail out.
			if ( ! m_currentTargetWelvalioWeakspot.isVulnerable)
			{
				EndAutoTargeting();
				return;
			}
		}
		
		Vector3 originPos = m_shoulderTransform.position;
		Vector3 targetPos = m_currentAimTarget.transform.position;
		Vector3 aimVector = targetPos - originPos;
		float aimDist = aimVector.magnitude;
		aimVector = aimVector / aimDist;
		
		// aimDist is measured from the shoulder to the aim target, not to the root of the target
		// object.
		if (aimDist > m_maxTargetDistance)
		{
			EndAutoTargeting();
			return;
		}
		
		m_canShootTarget = true;
		
		if (!m_canAimAtTarget && m_doPhysicalAimingLimits)
		{
			m_canShootTarget = false;
		}
		else
		{
			AnimState.State mainState = m_animState.GetLayerState(AnimState.Layer.Main);
			switch (mainState)
			{
			case AnimState.State.Rolling: // can't shoot during flips
			case AnimState.State.Cover:
			case AnimState.State.Shot:
			case AnimState.State.ThrowAim:
			case AnimState.State.Throwing:
			case AnimState.State.FlyingEvading:
				m_canShootTarget = false;
				break;
			}
		}
		
			
		if (m_canShootTarget)
		{
			// Only colliders tagged as static or dynamic environment block the shot. Enemies and
			// untagged colliders along the ray are ignored.
			RaycastHit[] hitTargets = Physics.RaycastAll(originPos, aimVector, aimDist);
			foreach( RaycastHit hit in hitTargets )
			{
				SfAttributes hitObjCat = hit.collider.GetComponent<SfAttributes>();
				if (hitObjCat != null)
            	{
					if (hitObjCat.SF_ObjectType == SfAttributes.ObjectType.StaticEnvironment ||
						hitObjCat.SF_ObjectType == SfAttributes.ObjectType.DynamicEnvironment)
					{
						m_canShootTarget = false;
						break;
					}
				}
			}
		}
        
        // Flips auto fire only after the state has been stable for more than 0.1 s since the last
        // change, so a target that flickers in and out of view does not toggle firing every frame.
        // The timer accumulates whenever no flip happens and is reset to 0 by both Enable and
        // DisableAutoFire.
        if (m_canShootTarget != m_autoFireEnabled && m_autoFireEnableChangeTime > 0.1f)
        {
			if (!m_canShootTarget)
			{
				// Auto fire is suspended, but we should try to target something else
				if (!m_allowTargetQueueing || m_targetQueue.Count <= 1)
				{
					// We don't have anything else to target, just disable autofire and do nothing
					DisableAutoFire();
				}
			}
			else
			{
				EnableAutoFire();
			}
        }
        else
        {
        	m_autoFireEnableChangeTime += TimingManager.gameDeltaTime;
        }
	}
	
	public void EndAutoTargeting()
	{
		if (m_allowTargetQueueing)
		{
			// Removes the current target before clearing it, so queue[0] below is the next target
			// and not the one just ended.
			m_targetQueue.Remove(m_currentTarget);
			m_targetQueue.RemoveAll(t => t == null);
		}
		
		if (m_currentTargetBadGuy)
		{
			m_currentTargetBadGuy.EndTargeting();
		}
		
		m_isAutoTargeting = false;
		m_currentTarget = null;
		m_currentTargetBadGuy = null;
		
		if (m_allowTargetQueueing)
		{
			if (m_targetQueue.Count > 0)
			{
				DoAutoTargeting(m_targetQueue[0]);
			}
			else
			{
				DisableAutoFire();
			}
		}
		else
		{
			DisableAutoFire();
		}
	}
	
	IEnumerator FireWeaponDelayed(float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        // The flag is rechecked after the wait because auto fire may have been disabled during the
        // 0.25 s delay. Each EnableAutoFire produces exactly one delayed shot.
        if (m_autoFireEnabled && m_weapon != null)
        {
        	ProjectileBase proj = m_weapon.Fire(gameObject, m_weaponMuzzleTransform.transform, m_currentAimTarget.transform, true, m_physics.GetAllColliders());
        	if (proj != null && proj is TrackingProjectile)
        	{
        		HeroControlScript hero = Singleton<TheGame>.Instance.hero;
        		TrackingProjectile tp = proj as TrackingProjectile;
        		tp.SetRelativeMovementSource(hero.targetTransform);
				if (m_currentTargetBadGuy)
				{
					MissileCameraManager cam = hero.GetHeroProjectileCombatController().missileCameraManager;
					if (cam)
					{
						float dist = (m_weaponMuzzleTransform.position - m_currentAimTarget.transform.position).magnitude;
						// velocity is projectile velocity/frame
						float time = dist / (tp.m_velocity * 60.0f);
						float scale = Mathf.Clamp01(time);
						cam.BeginTrackProjectile(proj, m_currentTargetBadGuy, time, time, scale );
					}
				}
        	}
        }
    }
	
	// Enables auto fire and starts a coroutine that fires the weapon after a short delay
	void EnableAutoFire()
	{
		m_autoFireEnabled = true;
		m_autoFireEnableChangeTime = 0;
		// Every enable starts a new coroutine, so rapid re-enables can leave several pending
		// shots.
		StartCoroutine(FireWeaponDelayed(0.25f));
	}
	void DisableAutoFire()
	{
		if (m_weapon != null)
		{
			m_weapon.SetAutoFire(false);
		}
		m_autoFireEnabled = false;
		m_autoFireEnableChangeTime = 0;
	}
	
	void UpdateAiming()
	{
		if (m_isAutoTargeting)
		{
			// Take the delta relative to the hero and convert it to local space
			Vector3 offset = m_currentAimTarget.transform.position - m_shoulderTransform.position;
			offset.Normalize();
			m_lastAimVector = offset;
			offset = m_aimingOverlayRelativeTransform.InverseTransformDirection(offset);
			
			// Convert the delta into normalized space about a cylindrical projection (for now)
			float minxval = Mathf.Clamp(Vector3.Dot(Vector3.left, offset), -1, 1);
			float minyval = Mathf.Clamp(Vector3.Dot(Vector3.up, offset), -1, 1);
			// Acos of a dot in [-1,1] divided by PI gives [0,1], and the next lines stretch that
			// to [-1,1]. Example: straight ahead (0,0,1) gives Acos(0)/PI = 0.5, which maps to 0.
			// A target fully to the left gives a dot of 1, Acos = 0, which maps to -1. For y,
			// straight up maps to +1.
			float xval = Mathf.Acos(minxval) / Mathf.PI;
			float yval = Mathf.Acos(-minyval) / Mathf.PI;
			xval = -1.0f + xval * 2;
			yval = -1.0f + yval * 2;
			
			float xval_clamped = Mathf.Clamp(xval, -1, 1);
			float yval_clamped = Mathf.Clamp(yval, -1, 1);
			
			m_canAimAtTarget = true;
			
			// Check if the angle relative to the model is less than (in forward vector offset) - if that's the case the math above
			// doesn't work so we have to just pick the nearest point based on the central angle
			if (Vector3.Dot(Vector3.forward, offset) < 0)
			{
				m_canAimAtTarget = false;
				
				// To map this angle to a point we renormalize the x,y components & ignore the z
				Vector2 newAngle = new Vector2(xval,yval).normalized;
				xval = newAngle.x;
				yval = newAngle.y;
			}
			
			// For the last vector, save this as 2D reticle offset
			m_last2DAimOffset.x = xval;
			m_last2DAimOffset.y = yval;
			
			// Moves 20% of the remaining distance toward the target angle each frame, so the pose
			// eases in. The rate depends on frame rate, not on time.
			m_autoTargetAngleH += (xval_clamped - m_autoTargetAngleH) * 0.2f;
			m_autoTargetAngleV += (yval_clamped - m_autoTargetAngleV) * 0.2f;
			
			m_animator.SetFloat(animId_RangedAimHorizontal, m_autoTargetAngleH);
			m_animator.SetFloat(animId_RangedAimVertical, m_autoTargetAngleV);
			
		}
	}
	
	public void OnWeaponFired(Weapon.FireData weaponData)
	{
		if (weaponData.m_weapon == m_weapon)
		{
			string weaponTapTrigger = "DoRangedShotMainLayer";
			if (m_weaponAnimLayerOverrideEnabled)
			{
				if (m_weaponAnimLayerOverride == AnimState.Layer.LeftUpperOverride)
				{
					weaponTapTrigger = "DoRangedShotUpperLeftLayer";
				}
				else
				{
					weaponTapTrigger = "DoRangedShotUpperRightLayer";
				}
			}
			m_animator.SetTrigger(weaponTapTrigger);
			
			// A weapon that is not auto firing releases the lock after its shot. With queueing,
			// this advances to the next target.
			if (!m_weapon.autoFiring)
			{
				EndAutoTargeting();
			}
		}
	}
}
