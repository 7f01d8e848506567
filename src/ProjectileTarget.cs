/*
 * Passes targeting and untargeting notices from projectiles to every TargetingInfo on this object
 * or its parents, inactive ones included, collected once in Awake. m_relativeMovementTarget lets a
 * tracking projectile follow a different transform's motion.
 */
using UnityEngine;

public class ProjectileTarget : MonoBehaviour {

    public Transform m_relativeMovementTarget = null;
    TargetingInfo[] m_targetingInfo;

    void Awake()
    {
        m_targetingInfo = GetComponentsInParent<TargetingInfo>(true);
    }

	public void TargetedByProjectile( ProjectileBase projectile )
    {
        foreach(TargetingInfo ti in m_targetingInfo)
        {
            ti.TargetedByProjectile(projectile);
        }
    }

    public void UntargetedByProjectile( ProjectileBase projectile )
    {
        foreach(TargetingInfo ti in m_targetingInfo)
        {
            ti.UntargetedByProjectile(projectile);
        }
    }
}
