using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the homing projectiles that have this object as their target.
/// </summary>
public class TargetingInfo : MonoBehaviour
{
	private List<ProjectileBase> m_trackingProjectiles = new List<ProjectileBase>();

	public bool IsBeingTrackedByProjectile()
	{
		// A projectile destroyed without releasing its target no longer counts.
		m_trackingProjectiles.RemoveAll(p => p == null);
		return m_trackingProjectiles.Count > 0;
	}

	public void TargetedByProjectile(ProjectileBase projectile)
	{
		if (!m_trackingProjectiles.Contains(projectile))
		{
			m_trackingProjectiles.Add(projectile);
		}
	}

	public void UntargetedByProjectile(ProjectileBase projectile)
	{
		m_trackingProjectiles.Remove(projectile);
	}
}
