/*
 * Makes a throwable piece of garbage that sits parented, kinematic and without collisions while
 * held, then becomes a physics body when thrown. Collisions play a random sound at most once per
 * half second, with volume halving after each one, and schedule the object's destruction four
 * seconds later.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(Collider))]
public class Garbage : ProjectileBase
{
	public enum RefuseColour {
		Blue = 1,
		Green = 2,
		Red = 4
	}
	
	public RefuseColour m_refuseColour;
	public string[] m_collisionSFX;
	
	
	public Color 	m_colour = Color.green;	
	
	
	bool m_blockSFX;
	float m_volume = 1.0f;

		
	/// <summary>
	/// Starts in the held state, so it doesn't simulate until ThrowProjectile.
	/// </summary>
	protected override void OnAwake() {
		m_neverSetKinematic_Hack = true;
		
		m_rigidBody.isKinematic = true;
		m_collider.enabled = false;
	}

	public void HoldGarbage(Transform holdTransform) {
		transform.parent = holdTransform;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		m_rigidBody.isKinematic = true;
		m_collider.enabled = false;
	}
	
	public void ThrowProjectile(Vector3 direction, float speed, Collider[] ignoreColliders)
	{
		transform.parent = null;
		
		m_rigidBody.isKinematic = false;
		m_collider.enabled = true;
		m_volume = 1;
		
        // m_collider.enabled was just set true, so only a null array skips this.
        if (ignoreColliders != null && m_collider.enabled) {
			foreach (Collider other in ignoreColliders) {
				if (other != m_collider && other.enabled) {
					Physics.IgnoreCollision(other, m_collider, true);
				}
			}
		}
		
		// VelocityChange adds speed straight to velocity, ignoring mass.
		m_rigidBody.AddForce(direction * speed, ForceMode.VelocityChange);
		m_rigidBody.AddTorque(new Vector3(Random.Range(-50f, 50f), Random.Range(-50f, 50f), Random.Range(-50f, 50f)));
	}
	
	protected override void OnUpdate()
	{
		base.OnUpdate();
	}

	void UnblockSFX()
	{
		m_blockSFX = false;
		// Successive sounds play at 1, 0.5, 0.25 and so on, until the next throw resets the volume
		// to 1.
		m_volume *= 0.5f;
	}
	
	void OnCollisionEnter(Collision collision)
	{	
		if(m_collisionSFX.Length > 0 && !m_blockSFX ) {
		    Singleton<SoundEffectManager>.Instance.PlayRandomClip(m_collisionSFX, m_volume);
			m_blockSFX = true;
			Invoke("UnblockSFX", 0.5f);
		}
		
		// Every hit schedules its own call, so the first contact sets the destruction time.
		Invoke("DestroyGarbage", 4.0f);
	}
	
	void DestroyGarbage()
	{

		Starship.Log("DestroyGarbage");
		DoDetonateParticles(null);
		Destroy(gameObject);
	}
}
