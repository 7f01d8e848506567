/*
 * Draws a translucent yellow sphere of radius 0.25 and a 0.5-long forward line, more opaque when
 * the object is selected.
 */
using UnityEngine;

public class AvatarLocator : MonoBehaviour
{
	void OnDrawGizmos()
	{
		Color c = Color.yellow;
		c.a = 0.4f;
		Gizmos.color = c;
		Gizmos.DrawSphere(transform.position, 0.25f);
		Gizmos.DrawLine(transform.position, transform.position + transform.forward * 0.5f);
	}

	void OnDrawGizmosSelected()
	{
		Color c = Color.yellow;
		c.a = 0.6f;
		Gizmos.color = c;
		Gizmos.DrawSphere(transform.position, 0.25f);
		Gizmos.DrawLine(transform.position, transform.position + transform.forward * 0.5f);

	}

}
