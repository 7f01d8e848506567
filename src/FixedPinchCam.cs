/*
 * Holds the camera at its own position, optionally turning it to face a target, and lets a pinch
 * narrow the field of view by dividing fov by a zoom factor.
 */
using UnityEngine;

public class FixedPinchCam : CameraBase {
	
	[Group("Camera Target")]
	[Hovertip("Optional Target")]
	public Transform optionalTarget;

	[Group("Pinch control")]
	public float zoomSpeed;

	[Group("FOV")]
	[Hovertip("Field of View")]
	public float fov = 60;

	float currentZoom = 1;

	public override void CameraUpdate() {

		if (optionalTarget!=null) {
			// rotate towards the target
			Quaternion rotation = Quaternion.LookRotation(optionalTarget.position - transform.position);
			SetCameraPositionAndRotation(transform.position, rotation);
		}
		else {
			SetCameraPositionAndRotation(transform.position, transform.rotation);
		}
		
		SetFOV(fov/currentZoom);
		base.CameraUpdate();
	}
	
	public override void OnStart() {
		gameObject.SetActive(false);
		cameraName = "FixedPinchCam";
	}

	void OnPinch(PinchGesture gesture) {
		if (gesture.Phase != ContinuousGesturePhase.Updated)
			return;
		
		currentZoom += gesture.Delta * zoomSpeed;
		// Zoom stays between 1 and 5, so the FOV ranges from fov down to a fifth of it, for
		// example from 60 to 12.
		currentZoom = Mathf.Clamp(currentZoom, 1.0f, 5.0f);
	}
}
