using UnityEngine;

/// <summary>
/// Makes a object bank like an airplane. Matches the lookahead transform, and adds banking to it.
/// 
/// This is used to make it so the object looks at a lookat point, but banks like an airplane.
/// 
/// </summary>
public class FlySplineAnimBanking : MonoBehaviour 
{
	public Transform	sourceTransform					= null;							// Place to match
	public Transform	sourceLookaheadTransform		= null;							// Place to match (but look ahead)
	
	public float		rotationSmoothing;
	public float		positionSmoothing;
	public float		bankSmoothing;
	public float		bankMultiplier;

	private Quaternion	smoothedRotation				= new Quaternion();
	private Vector3		smoothedPosition;
	private float		smoothedYawAmount				= 0.0f;
	
	/// <summary>
	/// The first LateUpdate copies the sources so smoothing does not start from a zero position and
	/// default rotation.
	/// </summary>
	private bool		hasUpdated						= false;

    /// <summary>
    /// Clearing hasUpdated makes the next LateUpdate snap again.
    /// </summary>
    public void ResetToCurrentTransforms()
    {
        smoothedRotation = sourceLookaheadTransform.rotation;
        smoothedPosition = sourceTransform.position;
        smoothedYawAmount = 0.0f;
        hasUpdated = false;
    }
	
	void LateUpdate()
	{
		if(!hasUpdated)
		{
			hasUpdated							= true;
			smoothedRotation					= sourceLookaheadTransform.rotation;
			smoothedPosition					= sourceTransform.position;
			smoothedYawAmount					= 0.0f;
		}

		// Little hack to "fake" the movement of the camera (since it is not updated yet)
		Vector3 lastLocation					= sourceTransform.right		* -1;
		Vector3 newLocation						= sourceLookaheadTransform.right * -1;
		
		// Difference of the two left vectors; its dot with forward grows with how far the
		// lookahead has turned.
		Vector3 velocityRight					= newLocation	-	lastLocation;
		
		// Smooth out the position
		smoothedPosition						= Vector3.Lerp(sourceTransform.position, smoothedPosition, Mathf.Pow(positionSmoothing, Time.deltaTime) );
		transform.position						= smoothedPosition;
		
		// Smooth the orientation (matches the lookaheadtransform -- it is "lagging"), then add banking
		Quaternion sourceLookaheadOrientation	= sourceLookaheadTransform.rotation;
		smoothedRotation						= Quaternion.Slerp(sourceLookaheadOrientation, smoothedRotation, Mathf.Pow(rotationSmoothing, Time.deltaTime) );
		
		// Find the amount of yaw to add
		float yawAmount							= Vector3.Dot( velocityRight, sourceTransform.forward ) * bankMultiplier;
		
		// Smooth out the banking
		smoothedYawAmount						= Mathf.Lerp(yawAmount, smoothedYawAmount, Mathf.Pow(bankSmoothing, Time.deltaTime) );
		
		// Create the rotation
		Quaternion bankedRotation				= Quaternion.AngleAxis(smoothedYawAmount, Vector3.forward);
		// Right-multiplying applies the bank in degrees about the object's own Z axis.
		transform.rotation						= smoothedRotation * bankedRotation;
	}
}
