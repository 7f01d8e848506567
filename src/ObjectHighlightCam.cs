/*
 * Runs a cutaway that swings the camera around a target object. StartCutAway makes the object the
 * orbit centre and turns the offset from the camera's starting position into elevation, azimuth
 * and distance. CameraUpdate then eases these toward lower, nearer and rotated values over the
 * normalised cutaway time. OnCutawayFinished puts the original transform back.
 */
using UnityEngine;

public class ObjectHighlightCam : CutawayCameraBase {
	
	[Group("FOV")]
	public float curFOV = 60;
	
	public float m_finalElevationMul = 0.65f;
	public float m_finalDistanceMul = 0.7f;
	public float m_finalAzimuthOffset = 30;
	
	Vector3 m_orbitCentre;
	float m_initialAzimuth;
	float m_initialElevation;
	float m_initialDistance;
	Vector3 m_initialPosition;
	Quaternion m_initialRotation;
		
	public override void CameraMakeActive() {
		SetCameraPositionAndRotation(transform.position, transform.rotation, CameraBlendMode.Set);
		currentFOV = endFOV = curFOV;
		base.CameraMakeActive();
	}
	
	public override void CameraUpdate() {
		float t = GetNormalisedTime();
		// Smoothstep easing makes the swing start and end gently.
		t = 3 * t * t - 2 * t * t * t;
		// The angles are in radians here, so the degree offset is converted; the default of 30
		// adds about 0.52 radians by the end.
		float curAzimuth = m_initialAzimuth + m_finalAzimuthOffset * Mathf.Deg2Rad * t;
		// The multipliers take full effect at t = 1: with the defaults, elevation ends at 0.65 and
		// distance at 0.7 of their starting values.
		float curElevation = m_initialElevation * (1 + (m_finalElevationMul - 1) * t);
		float curDistance = m_initialDistance * (1 + (m_finalDistanceMul - 1) * t);
		Vector3 vectorFromCentre = FromAltAzLen(curElevation, curAzimuth, curDistance);
		// vectorFromCentre points from the camera toward the centre, in the same sense as lookAt
		// in StartCutAway, so subtracting it places the camera and the same vector serves as the
		// look direction.
		transform.position = m_orbitCentre - vectorFromCentre;
		transform.rotation = Quaternion.LookRotation(vectorFromCentre);
		SetCameraPositionAndRotation(transform.position, transform.rotation, CameraBlendMode.Set);
		currentFOV = endFOV = curFOV;
		base.CameraUpdate();
	}
	
	static void ToAltAzLen(Vector3 lookAt, out float alt, out float az, out float len) {
		az = Mathf.Atan2(lookAt.x, lookAt.z);
		// Elevation is measured against the horizontal length, so it is zero for a level offset.
		alt = Mathf.Atan2(lookAt.y, Vector3.Scale(lookAt, new Vector3(1, 0, 1)).magnitude);
		len = lookAt.magnitude;
	}
	
	static Vector3 FromAltAzLen(float alt, float az, float len) {
		float cosAlt = Mathf.Cos(alt);
		return (new Vector3(Mathf.Sin(az) * cosAlt, Mathf.Sin(alt), Mathf.Cos(az) * cosAlt)) * len;
	}
	
	void Awake () {
		gameObject.SetActive(false);
		cameraName = "ObjectHighlightCam";
		m_initialPosition = transform.position;
		m_initialRotation = transform.rotation;
	}
	
	#region Cutaway object
	
	public override void StartCutAway(CameraCutTargetObj targetObject) {
		m_orbitCentre = targetObject.transform.position;
		Vector3 lookAt = m_orbitCentre - m_initialPosition;
		ToAltAzLen(lookAt, out m_initialElevation, out m_initialAzimuth, out m_initialDistance);
		base.StartCutAway(targetObject);
	}
	public override void OnCutawayFinished() {
		transform.position = m_initialPosition;
		transform.rotation = m_initialRotation;
	}
	#endregion
}
