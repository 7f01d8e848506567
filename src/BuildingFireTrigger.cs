/*
 * Routes trigger hits to the linked BuildingFire: a MortarProjectile whose attacker has a BadGuy
 * starts the fire, otherwise an IceMortar on the collider or its parents freezes it.
 */
using UnityEngine;

public class BuildingFireTrigger : MonoBehaviour
{
	public BuildingFire m_fire = null;

	void OnTriggerEnter(Collider other)
	{
		ProjectileBase projectile = other.gameObject.GetComponentInParent<ProjectileBase>();
		if(projectile && projectile is MortarProjectile)
		{
			if( projectile.attacker.GetComponent<BadGuy>() && m_fire)
			{
				m_fire.Trigger(projectile);
			}
		}
		else
		{
			IceMortar iceMortar = other.gameObject.GetComponentInParent<IceMortar>();
			if (iceMortar != null && m_fire)
			{
				m_fire.Freeze(iceMortar);
			}
		}
	}
}
