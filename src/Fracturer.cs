/*
 * Shatters FracturableScenery on contact. Both trigger entries and collisions call
 * ReplaceStaticMeshWithFractured on the other collider's scenery piece, but only when this object
 * moves fast enough, judged by its VelocityTracker if it has one.
 */
using UnityEngine;

public class Fracturer : MonoBehaviour
{
	VelocityTracker m_velTracker;
	/// <summary>
	/// Squared threshold, compared against sqrMagnitude to avoid a square root; 0.25 equals a speed
	/// of 0.5.
	/// </summary>
	static float ms_minVelSqr = 0.25f;

	void Awake()
	{
		m_velTracker = GetComponent<VelocityTracker>();
	}

	void OnTriggerEnter(Collider other)
	{
		// is my velocity too low?
		if (m_velTracker != null)
		{
			if (m_velTracker.velocity.sqrMagnitude < ms_minVelSqr)
			{
				return;
			}
		}

		FracturableScenery sceneryPiece = other.GetComponent<FracturableScenery>();
		if(sceneryPiece)
		{
			sceneryPiece.ReplaceStaticMeshWithFractured(other.transform.position, true, true);
		}
	}

	void OnCollisionEnter(Collision collision)
	{
		// is my velocity too low?
		if (m_velTracker != null)
		{
			if (m_velTracker.velocity.sqrMagnitude < ms_minVelSqr)
			{
				return;
			}
		}
		else
		{
			// Without a tracker, the collision's relative velocity is checked instead; the trigger
			// path has no such check and fractures regardless of speed.
			if (collision.relativeVelocity.sqrMagnitude < ms_minVelSqr)
			{
				return;
			}
		}

		Collider other = collision.collider;

		FracturableScenery sceneryPiece = other.GetComponent<FracturableScenery>();
		if(sceneryPiece)
		{
			sceneryPiece.ReplaceStaticMeshWithFractured(collision.contacts[0].point, true, true);
		}
	}
}
