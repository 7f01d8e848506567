/*
 * Forwards projectile impacts received here to redirectionTarget via SendMessage; with no target,
 * the impact is dropped.
 */
using UnityEngine;

public class ProjectileImpactRedirector : MonoBehaviour
{
	public GameObject redirectionTarget;

	public void HandleProjectileImpact(ProjectileBase.ProjectileImpactData data)
	{
		if (redirectionTarget != null)
		{
			redirectionTarget.SendMessage("HandleProjectileImpact", data, SendMessageOptions.RequireReceiver);
		}
	}
}
