/*
 * Runs a tethered grappling projectile as a state machine. Fire moves it from Locked to InFlight.
 * A hit on the aimed target turns it to Grabbed, which pulls the user's body, or to Carrying.
 * Throw moves Carrying to Throwing, and Return sends it back until touching the anchor collider
 * calls Lock. SetAnchor has to run before Start, because SetState reads the user's body
 * constraints, and the update callbacks read the anchor without null checks. While not locked, a
 * LineRenderer draws the tether from anchor to gauntlet.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
[RequireComponent(typeof(Rigidbody))]
public class Gauntlet : MonoBehaviour
{
	enum State
    {
        Locked,
        InFlight,
        Grabbed,
		Returning,
		Carrying,
		Throwing
    }

    /// <summary>
    /// The gauntlet's own body; m_body is the user's body taken from the GauntletUser in SetAnchor.
    /// </summary>
    Rigidbody rigidbodyComponent;

    public float speed = 90;
    public float grappleRange = 50;
    public float gravityMaxEffect = 1.8f;
    public float gravityMinEffect = 1.1f;
    /// <summary>
    /// Set to gravityMaxEffect on a grab and eased toward gravityMinEffect on each Grabbed physics
    /// step.
    /// </summary>
    float m_g;
    
    private State m_state;
    private Vector3 m_aim;
    /// <summary>
    /// Vector from the gauntlet to the aim point, captured by Fire or Throw; its length later
    /// scales distances into ratios.
    /// </summary>
    private Vector3 m_dir;
    private Transform m_target;
    private Transform m_anchorPoint;
    private LineRenderer m_line;
    /// <summary>
    /// Colliders whose collisions with the gauntlet's collider are currently turned off, kept so
    /// ClearColliders can turn them back on.
    /// </summary>
    private List<Collider> m_colliders = new List<Collider>();

    private GauntletUser m_user;
    private Rigidbody m_body;
    /// <summary>
    /// Snapshot of the user's body constraints, written back to that body in Lock.
    /// </summary>
    private RigidbodyConstraints m_constraints;
        
    void Start()
    {
        m_line = GetComponent<LineRenderer>();
        SetState(State.Locked);
        m_line.SetVertexCount(2);
        m_line.SetWidth(0.01f, 0.01f);

        rigidbodyComponent = GetComponent<Rigidbody>();
        // With gravity off, the gauntlet moves only by the forces and position changes applied in
        // FixedUpdate.
        rigidbodyComponent.useGravity = false;
    }

    void Update()
    {
        if (!Locked())
        {
            m_line.SetVertexCount(2);
            m_line.SetPosition(0, m_anchorPoint.position);
            m_line.SetPosition(1, transform.position);
        }
        else
        {
            m_line.SetVertexCount(0);
        }
    }

    void FixedUpdate()
    {
        if (GetState() != State.Locked)
        {
            Vector3 forceToAdd = Vector3.zero;

            switch (GetState())
            {
                case State.InFlight:
                    {
                        // Measured from the anchor, so grappleRange caps the tether length; past
                        // it the shot is abandoned.
                        float dist = Vector3.Distance(m_anchorPoint.position, transform.position);
                        float dist2 = Vector3.Distance(m_aim, transform.position);

                        Vector3 localTarget = transform.InverseTransformPoint(m_aim);

                        forceToAdd = m_aim - transform.position;
                        forceToAdd.Normalize();

                        // Scaling by mass gives an acceleration of 24 whatever the gauntlet's
                        // mass.
                        rigidbodyComponent.AddForce(forceToAdd * 24f * rigidbodyComponent.mass);

                        if (dist > grappleRange)
                        {
                            Return();
                        }

                        break;
                    }

                case State.Returning:
                    {
                        forceToAdd = m_anchorPoint.position - transform.position;

                        // A Lerp with t = 1 returns the anchor position, so the gauntlet jumps
                        // straight to the anchor; the collision there then calls Lock.
                        transform.position = Vector3.Lerp(transform.position, m_anchorPoint.position, 1.0f);
                        break;
                    }

				case State.Carrying:
					{
						forceToAdd = m_aim - transform.position;

						// Covers 80% of the remaining gap each physics step, so 10 units away
						// becomes 2, then 0.4.
						transform.position = Vector3.Lerp(transform.position, m_aim, 0.8f);
						break;
					}

				case State.Throwing:
					{
						transform.position = Vector3.Slerp(transform.position, transform.position + m_dir.normalized, 0.8f);

						// Remaining distance as a fraction of the original throw length; with a
						// 10-unit throw, Return is called once within 5 units.
						float distThrow = Vector3.Distance(m_aim, transform.position) / m_dir.magnitude;
						if (distThrow < 0.5f)
						{
							Return();
						}

						break;
					}

                case State.Grabbed:
                    {
                        Vector3 toAnchor = transform.position - m_anchorPoint.position;

                        // Distance to the anchor relative to the firing distance; 20 units away
                        // after a 40-unit shot gives 0.5, and with speed 90 adds 45 to the pulling
                        // force.
                        float timeElapsed = (toAnchor.magnitude / m_dir.magnitude);

                        float extraMass = speed * timeElapsed;

                        m_g = Mathf.Lerp(m_g, gravityMinEffect, timeElapsed);

                        float gravity = Mathf.Abs(Physics.gravity.y);

                        float gForce = (gravity * m_body.mass);

                        // toAnchor points from the anchor to the gauntlet, so the force applied at
                        // the anchor drags the user's body toward the grab point.
                        Vector3 forceFromGaunt = toAnchor.normalized * (m_body.mass + extraMass);

                        m_body.AddForceAtPosition(forceFromGaunt, m_anchorPoint.position);

                        Starship.Log("G = " + GetType());

                        break;
                    }
            }
        }
    }

    void LateUpdate()
    {
        if ( m_body )
        {
            if (m_body.velocity.magnitude > 0.031f)
            {
				var coltypes = GetComponent<CollisionTypes>();
			}

        }

        // In LateUpdate, after movement, so a locked gauntlet sits exactly on its anchor each
        // frame.
        if (GetState() == State.Locked)
        {
            transform.position = m_anchorPoint.position;
            transform.rotation = m_anchorPoint.rotation;
        }
    }

    void OnCollisionEnter(Collision impact)
    {
        // Touching the anchor stops both the user's body and the gauntlet, whatever the state.
        if (m_anchorPoint.GetComponent<Collider>() == impact.collider)
        {
            m_body.velocity = Vector3.zero;
            rigidbodyComponent.velocity = Vector3.zero;
        }
		
		switch (GetState())
		{
			case (State.InFlight):
			{
				foreach (ContactPoint contact in impact.contacts)
				{
					GameObject objectToCheck = contact.otherCollider.gameObject;

					if (objectToCheck)
					{
						// The collision type is read from the aimed target, not from the object
						// touched.
						CollisionTypes type = m_target.gameObject.GetComponent<CollisionTypes>();

						 if (m_target.gameObject == objectToCheck)
						{
							// We hit what we were shooting at.
							if (type.type == CollisionTypes.BasicType.Grabbale)
							{
								m_target = objectToCheck.transform;
								SetState(State.Grabbed);
                                
								if (m_user != null)
								{
									m_user.OnGrabbed();
								}

								rigidbodyComponent.velocity = Vector3.zero;
								// FreezeAll pins the gauntlet at the grab point while the user is
								// pulled toward it.
								rigidbodyComponent.constraints = RigidbodyConstraints.FreezeAll;

                                m_constraints = m_body.constraints;

                                m_g = gravityMaxEffect;

								// Re-enables collision with the anchor, so the anchor reaching the
								// gauntlet can raise the contact that calls Lock.
								ClearColliders();
							}
							else if (type.type == CollisionTypes.BasicType.Throwable)
							{
								m_target = objectToCheck.transform;
								SetState(State.Carrying);

								// The carried object no longer collides with the gauntlet that
								// moves it.
								IgnoreCollider(contact.otherCollider);
							}
						}
						else
						{
							Rigidbody rigidbody = objectToCheck.GetComponent<Rigidbody>();

                            // A lighter body gets an upward impulse equal to its mass, a 1 unit/s
                            // velocity change, and the shot goes on; a heavier or bodyless object
                            // sends the gauntlet back.
                            if (rigidbody && rigidbody.mass < rigidbodyComponent.mass)
                            {
                                rigidbody.AddForce(Vector3.up * rigidbody.mass, ForceMode.Impulse);
                            }else
                            {
                                Return();
                            }
						}
						// Only the first contact with a live object is handled; Return below runs
						// only when no contact has one.
						return;
					}
				}

				// Missed!
				Return();
			}
			break;
			case (State.Grabbed):
			{
                Collider anchor = m_anchorPoint.GetComponent<Collider>();

				foreach (ContactPoint contact in impact.contacts)
				{
					GameObject objectToCheck = contact.otherCollider.gameObject;
                    
					// Grabbed ends when the user's anchor collider reaches the gauntlet.
					if (objectToCheck != null && anchor == contact.otherCollider)
					{
						Lock();
                        break;
					}
				}
			}
            break;
			case (State.Returning):
			{
                Collider anchor = m_anchorPoint.GetComponent<Collider>();

				foreach (ContactPoint contact in impact.contacts)
				{
					if (anchor == contact.otherCollider)
					{
						Lock();
                        break;
					}
				}
			}
            break;
		}

        Starship.Log(m_state);
    }

    public bool InControl()
    {
        return false;
    }

	/// <summary>
	/// Only accepted while locked; returns false otherwise.
	/// </summary>
	public bool Fire(Transform target, Vector3 point)
    {
        if (GetState() == State.Locked)
        {
            m_aim = point;
            m_target = target;

            transform.rotation = Quaternion.LookRotation((m_aim - transform.position).normalized);

            m_dir = m_aim - transform.position;

            rigidbodyComponent.velocity = Vector3.zero;

            SetState(State.InFlight);
            return true;
        }

        return false;
    }

	/// <summary>
	/// Only accepted while carrying; m_dir is measured from the current position to the new target.
	/// </summary>
	public bool Throw(Vector3 target)
	{
		if (GetState() == State.Carrying)
		{
			SetState(State.Throwing);

			m_aim = target;

			m_dir = (target - transform.position);

			return true;
		}
		
		return false;
	}

    /// <summary>
    /// The anchor needs a collider, and its collisions with the gauntlet are ignored so a locked
    /// gauntlet does not push against it.
    /// </summary>
    public void SetAnchor(GauntletUser user, Transform anchor)
    {
		try
		{
			Collider collider = anchor.GetComponent<Collider>();
        
			if (collider != null)
			{
				m_anchorPoint = anchor;
			
				IgnoreCollider(collider);
			
				m_user = user;
				m_body = user.GetRigidBody();
			
				transform.position = m_anchorPoint.position;
			}
			else
			{
				throw new System.Exception("Gauntlet anchors must have colliders");
			}
		}
		catch (System.Exception e)
		{
			UnityEngine.Debug.LogException(e);
			// On failure the exception is logged and the editor is paused instead of rethrowing.
			UnityEngine.Debug.Break();
		}
    }
	
	/// <summary>
	/// Drops only a carried object by sending the gauntlet back; returns false in any other state.
	/// </summary>
	public bool Drop()
	{
		if (GetState() == State.Carrying)
		{
			Return();
			return true;
		}

		return false;
	}

	public bool InFlight()
	{
		return m_state == State.InFlight;
	}

	public bool Grabbed()
	{
		return m_state == State.Grabbed;
	}
	
	public bool Locked()
	{
		return m_state == State.Locked;
	}
	
	public bool Carrying()
	{
		return m_state == State.Carrying;
	}
    
    public void Lock()
    {
        rigidbodyComponent.velocity = Vector3.zero;
        rigidbodyComponent.constraints = (RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ);

        SetState(State.Locked);

        // Grab and Return cleared the ignore list, so the anchor is added again to stop the locked
        // gauntlet colliding with it.
        IgnoreCollider(m_anchorPoint.GetComponent<Collider>());

        m_body.constraints = m_constraints;

		if (m_user != null)
		{
			m_user.OnLock();
		}
    }

    public void Return()
    {
        rigidbodyComponent.velocity = Vector3.zero;
        rigidbodyComponent.constraints = (RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ);

		// Clearing ignores lets the anchor collider be hit again, which is what ends Returning.
		ClearColliders();
        SetState(State.Returning);
    }

    void SetState(State state)
    {
        m_state = state;
        if (state != State.Locked)
        {
            // Every change to a non-locked state retakes the snapshot, so Lock restores the
            // constraints seen at the latest such change.
            m_constraints = m_body.constraints;
        }
    }

    State GetState()
    {
        return m_state;
    }

    public void SetAim(Vector3 aim)
    {
        m_aim = aim;
    }

    void IgnoreCollider(Collider theCollider)
    {
        // The check keeps each collider in the list once.
        if (!m_colliders.Contains(theCollider))
        {
            m_colliders.Add(theCollider);

            Collider col = GetComponent<Collider>();

            Physics.IgnoreCollision(col, theCollider);
        }
    }
	
	void ClearColliders()
	{
		if (m_colliders.Count > 0)
		{
			Collider col = GetComponent<Collider>();

			foreach (Collider theCollider in m_colliders)
			{
				// Passing false turns collision back on for each recorded collider before the list
				// is emptied.
				Physics.IgnoreCollision(col, theCollider, false);
			}
			
			m_colliders.Clear();
		}
	}

	public Transform GetTarget()
	{
		return m_target;
	}
}
