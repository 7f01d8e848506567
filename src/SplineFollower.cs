/*
 * Moves a target transform along a spline by distance, and optionally moves a lookahead transform
 * a fixed distance ahead of it. Awake calls Initialise, which picks the starting distance either
 * directly or from the spline point closest to a start transform, and then optionally starts
 * following. Each Update derives a speed, advances the distance while following, and calls
 * UpdateInternal, which converts the wrapped distance to a normalized parameter and places the
 * transforms.
 */
using UnityEngine;

public class SplineFollower : MonoBehaviour
{
	public enum StartType
	{
		StartAtPointNearestToTransform,
		StartAtDistanceOffset
	}

	public StartType m_startType = StartType.StartAtPointNearestToTransform;
	public Transform m_startTransform = null;
	public float m_startDistance = 0.0f;
	public Spline m_spline = null;
	public Transform m_targetTransform = null;
	
	public bool m_calculateLookahead = false;
	public Transform m_lookaheadTransform = null;
	
	public bool m_startFollowingAutomatically = true;

	public float m_lookaheadDistance = 2.0f;
	
	public WrapMode m_wrapMode = WrapMode.Loop;
	
	public float m_masterSpeed = 1.0f;
	
	private float m_speedMultiplier = 1.0f;
	public float speedMultiplier
	{
		get { return m_speedMultiplier; }
		set { m_speedMultiplier = value; }
	}
	
	public float currentSpeed
	{
		get { return m_speed; }
	}
	
	private float m_speed = 0.0f;
	
	public bool m_useNodeCustomValuesAsSpeedMultiplier = true;
	private float m_interpolatedNodeSpeedMultiplier = 1.0f;
	public bool m_clampUpOrientation = false;
	private bool m_isFollowing = false;
	/// <summary>
	/// Initialise stores this value wrapped, but Update and the Offset methods add to it without
	/// wrapping; UpdateInternal wraps a local copy for placement.
	/// </summary>
	private float m_distanceOffset = 0.0f;
	
	private void Awake()
	{
		Initialise();
		
		if(m_startFollowingAutomatically)
		{
			StartFollowing();
		}
	}
	
	public void Initialise()
	{
		if(m_spline != null)
		{
			// Called before Length and the closest-point search are read, so both use the spline's
			// updated state.
			m_spline.UpdateSpline();
			
			if(m_startType == StartType.StartAtDistanceOffset)
			{
				m_distanceOffset = m_startDistance;
			}
			else if(m_startType == StartType.StartAtPointNearestToTransform)
			{
				if(m_startTransform == null)
				{
					Starship.LogError("m_startTransform is null, but start type is StartAtPointNearestToTransform");
					m_distanceOffset = 0.0f;
				}
				else
				{
					const int kMaxIterations = 5;
					const float kMinNormalizedStepSize = 0.0f;
					const float kMaxNormalizedStepSize = 1.0f;
					const float kMinDistance = 0.01f;
					
					float normalizedParameter = m_spline.GetClosestPointParam(m_startTransform.position, kMaxIterations, kMinNormalizedStepSize, kMaxNormalizedStepSize, kMinDistance, 0.01f);
					m_distanceOffset = m_spline.ConvertNormalizedParameterToDistance(normalizedParameter);
				}
			}
			else
			{
				Starship.LogError("Unsupported start type");
			}
		
			m_distanceOffset = SplineHelpers.WrapValue(m_distanceOffset, 0.0f, m_spline.Length, m_wrapMode);
			
			// Places the target at the start immediately instead of waiting for the first Update.
			UpdateInternal();
		}
	}
	
	public bool IsFollowing()
	{
		return m_isFollowing;
	}
	
	public bool StartFollowing()
	{
		// Returns false when following has already started or no spline is set, and true only when
		// following actually starts.
		if(m_isFollowing)
		{
			return false;
		}
		if(m_spline == null)
		{
			Starship.LogError("Spline not set!");
			return false;
		}
		
		m_isFollowing = true;
		
		return true;
	}
	
	public bool StopFollowing()
	{
		if(!m_isFollowing)
		{
			return false;
		}
		if(m_spline == null)
		{
			Starship.LogError("Spline not set!");
			return false;
		}
		
		m_isFollowing = false;
		
		return true;
	}
	
	public void OffsetByTime(float timeOffset)
	{
		// Uses the speed computed in the most recent Update, so before any Update has run m_speed
		// is zero and this call moves nothing.
		m_distanceOffset += m_speed * timeOffset;
		
		UpdateInternal();
	}
	
	public void OffsetByDistance(float distance)
	{
		m_distanceOffset += distance;
		
		UpdateInternal();
	}
	
	public float GetCurrentDistance()
	{
		return m_distanceOffset;
	}

	private void UpdateInternal()
	{
		if(m_spline == null)
		{
			Starship.LogError("Spline not set!");
			return;
		}
		
		float wrappedDistanceOffset = SplineHelpers.WrapValue(m_distanceOffset, 0.0f, m_spline.Length, m_wrapMode);
		float normalizedParameter = m_spline.ConvertDistanceToNormalizedParameter(wrappedDistanceOffset);

		if(m_targetTransform != null)
		{
			m_targetTransform.position = m_spline.GetPositionOnSpline(normalizedParameter);
			m_targetTransform.rotation = m_spline.GetOrientationOnSpline(normalizedParameter);
			if( m_clampUpOrientation )
			{
				Vector3 euler = m_targetTransform.rotation.eulerAngles;
				// Zeroing pitch and roll keeps only the yaw, which holds the transform upright.
				euler.z = 0.0f;
				euler.x = 0.0f;
				
				m_targetTransform.rotation = Quaternion.Euler(euler);
			}
		}
		
		if(m_useNodeCustomValuesAsSpeedMultiplier)
		{
			// Floored at 0.01 so a node value of zero or less cannot stop or reverse the follower;
			// the next Update uses this value.
			m_interpolatedNodeSpeedMultiplier = Mathf.Max(0.01f, m_spline.GetCustomValueOnSpline(normalizedParameter));
		}
		
		if(m_calculateLookahead && m_lookaheadTransform != null)
		{
			// Uses the unwrapped distance plus the lookahead, then wraps the normalized parameter
			// into 0 to 1 instead of wrapping the distance.
			normalizedParameter = m_spline.ConvertDistanceToNormalizedParameter(m_distanceOffset + m_lookaheadDistance);
			normalizedParameter = SplineHelpers.WrapValue(normalizedParameter, 0.0f, 1.0f, m_wrapMode);
			
			m_lookaheadTransform.position = m_spline.GetPositionOnSpline(normalizedParameter);
			m_lookaheadTransform.rotation = m_spline.GetOrientationOnSpline(normalizedParameter);
			if( m_clampUpOrientation )
			{
				Vector3 euler = m_lookaheadTransform.rotation.eulerAngles;
				euler.z = 0.0f;
				euler.x = 0.0f;
				
				m_lookaheadTransform.rotation = Quaternion.Euler(euler);
			}
		}

	}
	
	private void Update()
	{
		// Example: a master speed of 2, a multiplier of 1.5 and a node value of 0.5 give 1.5
		// distance units per second.
		m_speed = m_masterSpeed * m_speedMultiplier;
		if(m_useNodeCustomValuesAsSpeedMultiplier)
		{
			m_speed *= m_interpolatedNodeSpeedMultiplier;
		}
		
		// Moves only while m_isFollowing is true.
		if(m_isFollowing)
		{
			m_distanceOffset += m_speed * TimingManager.gameDeltaTime;
		}
	
		// Runs even when not following, so the transforms are re-placed on the spline every frame.
		UpdateInternal();
	}
}
