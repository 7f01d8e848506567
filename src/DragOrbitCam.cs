/*
 * Orbits the camera around a fixed centre point in response to drag and pinch gestures. OnAwake
 * derives the centre from the object's starting position, facing and orbit distance, and seeds
 * elevation and azimuth from its rotation. OnDrag and OnPinch only change the stored angles and
 * zoom factor. CameraUpdate then clamps them, rebuilds the transform and passes position, rotation
 * and FOV to CameraBase.
 */
using UnityEngine;

public class DragOrbitCam : CameraBase {
	
	// controlled by inspector
	public float fov = 60;
	public float dragElevationSpeed = 100.0f;
	public float dragAzimuthSpeed = 100.0f;
	public float orbitMinElevation = -80.0f;
	public float orbitMaxElevation = 80.0f;
	public float orbitMinAzimuth = -1080.0f;
	public float orbitMaxAzimuth = 1080.0f;
	public float orbitDist = 1;
	public Transform optionalTarget;
	public float m_pinchZoomSpeed;
	public float m_zoomMin = 1f;
	public float m_zoomMax = 1f;

	// internal
	private Vector3 orbitCentrePos;
	private float currentElevation;
	private float currentAzimuth;
	float m_zoomAmount = 1;
	
	void UpdateOrbitInternal() {

		// update internal orbit variables
		currentElevation = Mathf.Clamp(currentElevation,orbitMinElevation,orbitMaxElevation);
		currentAzimuth = Mathf.Clamp(currentAzimuth,orbitMinAzimuth,orbitMaxAzimuth);

		// set up the public variables (accessed by CameraBase instances)
		Quaternion rotation = Quaternion.Euler(currentElevation, currentAzimuth, 0);
		transform.rotation = rotation;
		// Zoom divides the distance: with orbitDist 10 and m_zoomAmount 2 the camera sits 5 units
		// back from the centre along its view direction.
		transform.position = orbitCentrePos - transform.forward * orbitDist * (1/m_zoomAmount);
	}
	
	public override void CameraUpdate() {
		
		UpdateOrbitInternal();
		
		// update (public) FOV 
		SetFOV(fov);
		SetCameraPositionAndRotation(transform.position, transform.rotation);

		base.CameraUpdate();
	}

	void ChangeBlendModeToSet() {
		positionBlend = CameraBlendMode.Set;
		rotationBlend = CameraBlendMode.Set;
	}

	public override void CameraMakeActive() {
		positionBlend = CameraBlendMode.Blend;
		rotationBlend = CameraBlendMode.Blend;
		// Blends toward the new pose for one second after activation, then switches both modes to
		// Set so later updates follow the orbit directly.
		Invoke("ChangeBlendModeToSet",1f);
		base.CameraMakeActive();
	}
	
	public override void OnAwake() {
		if (optionalTarget!=null) {
			// set up initial orbit distance using an optional transform target
			orbitDist = Vector3.Distance(transform.position, optionalTarget.position);
		}
		// calculate internal orbit variables
		orbitCentrePos = transform.position + transform.forward * orbitDist;
		Vector3 euler = transform.rotation.eulerAngles;
		// DeltaAngle maps the 0–360 Euler pitch into -180..180, so a pitch of 350 becomes -10 and
		// fits the signed elevation limits.
		currentElevation = Mathf.DeltaAngle(0f, euler.x);
		currentAzimuth = euler.y;
		
		cameraName = "DragOrbitCam";
	}
	
	void OnDrag(DragGesture gesture) {
		if (gesture.Phase != ContinuousGesturePhase.Updated)
			return;
		currentElevation = Mathf.Clamp(currentElevation + gesture.DeltaMove.y * dragElevationSpeed, orbitMinElevation, orbitMaxElevation);
		currentAzimuth = Mathf.Clamp(currentAzimuth + gesture.DeltaMove.x * dragAzimuthSpeed, orbitMinAzimuth, orbitMaxAzimuth);
	}

	void OnPinch(PinchGesture gesture) {
		// The zoom change scales with the pinch delta relative to the finger gap; m_zoomMin and
		// m_zoomMax both default to 1, so zoom stays fixed unless the inspector widens that range.
		float amount = gesture.Delta/gesture.Gap * m_pinchZoomSpeed;
		m_zoomAmount += amount;
		m_zoomAmount = Mathf.Clamp(m_zoomAmount, m_zoomMin, m_zoomMax);
	}
}
