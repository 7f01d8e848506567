using UnityEngine;

/// <summary>
/// Passes a trigger entry on to this object and its parents as
/// CollisionEventForwarderTriggerEnter(this).
/// </summary>
public class CollisionEventForwarder : MonoBehaviour
{
	[System.NonSerialized]
	public Collider m_otherCollider;

	void OnTriggerEnter(Collider other)
	{
		m_otherCollider = other;
		SendMessageUpwards("CollisionEventForwarderTriggerEnter", this, SendMessageOptions.DontRequireReceiver);
	}
}
