using UnityEngine;

/// <summary>
/// Follows the hero's shot that kills the last bad guy of a wave, or his thrown mortar, with the
/// missile camera, in bullet time as it nears its target.
/// </summary>
public class MissileCameraManager : MonoBehaviour
{
	public MissileCam m_missileCam;
	// Seconds before a mortar lands that bullet time begins, and how slow it gets.
	public float m_mortarBulletTimeStart = 1.0f;
	public float m_mortarBulletTimeScale = 0.5f;

	// Stands where a tracked mortar will land, for the camera to look at.
	private Transform m_mortarLandingTarget;

	void Awake()
	{
		if (m_missileCam == null)
		{
			m_missileCam = FindObjectOfType<MissileCam>();
		}
		// Not parented to the hero, so it stays put while he moves.
		m_mortarLandingTarget = new GameObject("MortarLandingTarget").transform;
	}

	public bool IsTracking()
	{
		return m_missileCam != null && m_missileCam.IsActive();
	}

	public void BeginTrackProjectile(ProjectileBase projectile, BadGuy target, float timeTillImpact, float bulletTimeStart, float bulletTimeScale)
	{
		if (m_missileCam == null || IsTracking())
		{
			return;
		}

		// A shot that will kill marks its target to die; only the one that kills the last living
		// bad guy of his wave is followed.
		AttackWave wave = target.GetComponentInParent<AttackWave>();
		CharacterHealth health = target.GetHealth();
		if (wave == null || projectile.damage == null || projectile.damage.m_impactDamage < health.health)
		{
			return;
		}
		projectile.damage.SetBadGuyToDie(target);
		if (!wave.IsLastBadGuy())
		{
			return;
		}

		m_missileCam.SetMissileCam(projectile, target.transform, timeTillImpact, bulletTimeStart, bulletTimeScale);
	}

	public void BeginTrackMortar(MortarBase mortar, HeroProjectileMortarPath path, float speed)
	{
		// The bad guy the throw is aimed at dies when it lands by him.
		if (path.target != null)
		{
			mortar.damage.SetBadGuyToDie(path.target);
		}
		if (m_missileCam == null || IsTracking())
		{
			return;
		}

		m_mortarLandingTarget.position = path.landingPoint;
		m_missileCam.SetMissileCam(mortar, m_mortarLandingTarget, path.flightTime, m_mortarBulletTimeStart, m_mortarBulletTimeScale);
	}
}
