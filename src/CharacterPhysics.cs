using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A character's physics bodies: the "simple physics" bodies that stand for the whole character
/// (those on its own object), and the ragdoll bodies of its bones (every other body below it),
/// which go limp when the character dies.
/// </summary>
public class CharacterPhysics : MonoBehaviour
{
	private Rigidbody[] m_simplePhysicsRigidbodies;
	private Collider[] m_simplePhysicsColliders;
	private Rigidbody[] m_ragDollRigidbodies;
	private Collider[] m_allColliders;
	private Animator m_animator;
	private bool m_simplePhysicsEnabled;

	public bool IsSimplePhysicsEnabled { get { return m_simplePhysicsEnabled; } }

	void Awake()
	{
		Init();
	}

	// Also run on first use, since the combat components call in from their own Awake.
	private void Init()
	{
		if (m_allColliders != null)
		{
			return;
		}

		m_simplePhysicsRigidbodies = GetComponents<Rigidbody>();
		m_simplePhysicsColliders = GetComponents<Collider>();
		m_allColliders = GetComponentsInChildren<Collider>(true);

		List<Rigidbody> bodies = new List<Rigidbody>();
		foreach (Rigidbody body in GetComponentsInChildren<Rigidbody>(true))
		{
			if (System.Array.IndexOf(m_simplePhysicsRigidbodies, body) < 0)
			{
				bodies.Add(body);
			}
		}
		m_ragDollRigidbodies = bodies.ToArray();
		m_animator = GetComponentInChildren<Animator>();
	}

	/// <summary>
	/// Hands the body over to the bones: animation stops and every bone body gets the velocity,
	/// added to what it already has when addToCurrentVelocity is set.
	/// </summary>
	public void EnableRagDoll(Vector3 velocity, bool addToCurrentVelocity)
	{
		Init();
		DisableSimplePhysics();
		if (m_animator != null)
		{
			m_animator.enabled = false;
		}

		foreach (Rigidbody body in m_ragDollRigidbodies)
		{
			body.isKinematic = false;
			body.velocity = addToCurrentVelocity ? body.velocity + velocity : velocity;
		}
	}

	public void DisableRagDoll()
	{
		Init();
		foreach (Rigidbody body in m_ragDollRigidbodies)
		{
			body.isKinematic = true;
		}

		if (m_animator != null)
		{
			m_animator.enabled = true;
		}
	}

	public void EnableSimplePhysics(bool kinematic)
	{
		Init();
		m_simplePhysicsEnabled = true;
		foreach (Collider collider in m_simplePhysicsColliders)
		{
			collider.enabled = true;
		}
		foreach (Rigidbody body in m_simplePhysicsRigidbodies)
		{
			body.isKinematic = kinematic;
		}
	}

	public void DisableSimplePhysics()
	{
		Init();
		m_simplePhysicsEnabled = false;
		foreach (Rigidbody body in m_simplePhysicsRigidbodies)
		{
			body.isKinematic = true;
		}
		foreach (Collider collider in m_simplePhysicsColliders)
		{
			collider.enabled = false;
		}
	}

	public void EnableSimplePhysicsGravity()
	{
		Init();
		foreach (Rigidbody body in m_simplePhysicsRigidbodies)
		{
			body.useGravity = true;
		}
	}

	public void DisableSimplePhysicsGravity()
	{
		Init();
		foreach (Rigidbody body in m_simplePhysicsRigidbodies)
		{
			body.useGravity = false;
		}
	}

	public Rigidbody[] GetSimplePhysicsRigidbodies()
	{
		Init();
		return m_simplePhysicsRigidbodies;
	}

	public Collider[] GetSimplePhysicsColliders()
	{
		Init();
		return m_simplePhysicsColliders;
	}

	public Collider[] GetAllColliders()
	{
		Init();
		return m_allColliders;
	}

	// The character's own projectiles must not hit any of its colliders.
	public Collider[] GetWeaponCollisionColliders()
	{
		Init();
		return m_allColliders;
	}
}
