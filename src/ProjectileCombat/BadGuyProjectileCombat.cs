/*
 * Handles an enemy's thrown projectile, from spawning it in hand to letting it go.
 * ThrowMissileAtTarget asks ProjectileManager for a projectile attached to the hold transform and
 * starts the throw animation. The "ReleaseProjectile" animation event then detaches the
 * projectile, registers it with LiveEnemies and stops it hitting the thrower. UpdateCombat turns
 * the enemy toward the target during the throw. It also drops the reference once the projectile's
 * object has been deactivated elsewhere.
 */
using UnityEngine;
using ProjectileCombat;

namespace ProjectileCombat
{
public class BadGuyProjectileCombat: ProjectileCombatBase
{
    protected BadGuy m_badGuy;
	/// <summary>
	/// The reference is non-null from creation until release, and IsHoldingProjectile reports this
	/// state.
	/// </summary>
	private ProjectileBase m_projectile;							// Missile in hand
	/// <summary>
	/// UpdateCombat turns the enemy toward this target while the throw plays.
	/// </summary>
	private Transform	m_lastProjectileTarget;

    public ProjectileType m_missileType;

    public Transform m_rightProjectileHoldTransform;

	private BadGuyJabbering m_jabbering;

	public override void OnAwake()
	{
        base.OnAwake();

		m_badGuy = GetComponent<BadGuy>();

	   m_jabbering = GetComponent<BadGuyJabbering>();
	}

	public bool IsHoldingProjectile()
	{
		return m_projectile != null;
	}

	public void DestroyHeldMissile()
	{
		if (m_projectile != null) {
			m_projectile.DestroyProjectile (true);
			m_projectile = null;
		}
	}
	
	public void ThrowMissile()
	{
		// The default target is the hero, replaced by the hero's mortar target when one is set.
		Transform target = Singleton<TheGame>.Instance.hero.transform;
		HeroProjectileCombat hpc = Singleton<TheGame>.Instance.hero.GetHeroProjectileCombatController();
		if(hpc  && hpc.m_mortarTarget)
		{
			target = hpc.m_mortarTarget;
		}
		ThrowMissileAtTarget(target);
	}

    public void ThrowMissileAtTarget(Transform target, MortarProjectile.OnThrow mortarThrowCallback = null)
    {
        // Nothing new is created while a previous projectile is still attached to the hand.
        if (m_projectile != null && m_projectile.IsAttached())
        {
           return;
        }

	    m_projectile = ProjectileManager.ActiveInstance.CreateProjectile(m_missileType, this.gameObject, m_rightProjectileHoldTransform, target, m_badGuy.GetPhysics().GetWeaponCollisionColliders());

		if(m_projectile != null)
		{
			if(m_projectile is MortarProjectile)
			{
				(m_projectile as MortarProjectile).m_onThrowHandler = mortarThrowCallback;
			}

            if(m_badGuy.IsSpawning())
            {
                 // While the enemy is spawning, the held projectile copies its scale. The release
                 // handler sets the scale back to one.
                 m_projectile.transform.localScale = m_badGuy.transform.localScale;
            }

		   m_lastProjectileTarget = target;
           m_anim.SetTrigger("BeginThrow");
           // If the projectile is still in hand three seconds later, CheckThrowSuccess fires the
           // throw trigger again.
           Invoke ("CheckThrowSuccess", 3.0f);
        }
	}

	public void FireWeapon()
	{
		FireWeaponAtTarget(Singleton<TheGame>.Instance.hero.transform);
	}
	
	public void FireWeaponAtTarget(Transform target)
	{
        m_badGuy.FireAtTarget(target);
	}
	
	public override bool OnProcessAnimationEvent (string ev)
	{
		switch (ev)
		{
		case "ReleaseProjectile":
			if (m_projectile)
			{
				if (m_jabbering)
				{
					m_jabbering.Jabber();
				}
				m_projectile.transform.localScale = Vector3.one;
				m_projectile.ReleaseFromAttachment(true);
				LiveEnemies.Add(m_projectile.gameObject, LiveEnemies.EnemyType.Projectile, null);
				LiveEnemies.SetHasFired(m_badGuy.gameObject);
				// The thrower's own colliders are told to ignore the released projectile so it
				// does not hit them on the way out.
				Collider[] foeColliders = m_physics.GetSimplePhysicsColliders();
				if (foeColliders != null && m_projectile != null && m_projectile.GetCollider() != null)
				{
					foreach (Collider foeCollider in foeColliders)
					{
						Physics.IgnoreCollision(foeCollider, m_projectile.GetCollider(), true);
					}
				}
				m_projectile = null;
			}
			
			break;
		}
		// The method always returns false, whichever event arrives.
		return false;
	}

	public override void OnStart()
	{
		base.OnStart();
	}

	public virtual void BeginCombat()
	{
		HeroControlScript hero = Singleton<TheGame>.Instance.hero;
		base.BeginCombat(hero.GetHeroProjectileCombatController());
	}

	public override void UpdateCombat()
	{
		if (m_animState.GetLayerState(AnimState.Layer.Main) == AnimState.State.Throwing
		    && m_projectile != null)
		{
			{
				Vector3 direction = m_lastProjectileTarget.transform.position - transform.position;
				direction.y = 0;
				// The direction is flattened to the horizontal plane, so the enemy only turns
				// around the vertical axis.
				Quaternion rotGoal = Quaternion.LookRotation(direction.normalized, Vector3.up);
				// Each frame the enemy covers 5% of the remaining angle, so the turn eases in and
				// its speed depends on frame rate.
				transform.rotation = Quaternion.Slerp(transform.rotation, rotGoal, 0.05f);
			}
		}
		else
		if (m_projectile != null && !m_projectile.gameObject.activeSelf)
		{
			m_projectile = null;
		}
		base.UpdateCombat();
	}
    void CheckThrowSuccess()
    {
        if (m_projectile) {
            m_anim.SetTrigger("BeginThrow");
        }
    }

	public override void EndCombat()
	{
		base.EndCombat();
	}
}
}
