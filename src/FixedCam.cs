/*
 * Keeps the camera at its own position and turns it to watch the target. It aims slightly short of
 * or past the target along the level line from camera to target, and narrows the field of view as
 * the target gets farther away.
 */
using UnityEngine;

public class FixedCam : CameraBase {
	
	[Group("Camera Target")]
	public Transform target;

	[Group("Camera Target")]
	public bool FlipDirection;

	[Group("Camera Target")]
	public float TargetOffset = -2f;
	
	[Group("FOV")]
	public float maxFOV = 60f;
	[Group("FOV")]
	public float minFOV = 20f;
	[Group("FOV")]
	public float fovMaxScale = 40f;
	[Group("FOV")]
	public float fovMinScale = 5f;
	
	public override void CameraMakeActive () {
		currentFOV = maxFOV;
	}

	public override bool AlignPlayerToMovementDirection() {
		return true;
	}
	
	public override void SetTarget (Transform newTarget) {
		target = newTarget;
	}

	public override void CameraUpdate() {
		if (target == null)
			return;
		
		Vector3 vectorToTarget = target.transform.position-transform.position;
		vectorToTarget.y = 0;
		float length = Vector3.Distance(target.transform.position, transform.position);
		// Divides the level vector by the full 3D distance, so its length falls below one when the
		// target is above or below the camera.
		vectorToTarget = vectorToTarget*1f/length;
		// A negative TargetOffset, such as the default -2, moves the aim point back toward the
		// camera.
		Vector3 lookTarget = target.position + vectorToTarget*TargetOffset;

        Quaternion rotation = Quaternion.LookRotation(lookTarget - transform.position);
		Vector3 fixedRotation = rotation.eulerAngles;
		fixedRotation.z = 0;
		if (FlipDirection)
			fixedRotation.y += 180f;
		rotation.eulerAngles = fixedRotation;
		
		SetCameraPositionAndRotation(transform.position, rotation, CameraBlendMode.Blend);
		
		//Update FOV
		length = Mathf.Clamp(length, fovMinScale, fovMaxScale);
		// Atan returns radians, and 57 roughly converts to degrees. For example, minFOV 20 at a
		// clamped length of 40 gives atan(0.5)*57 ≈ 26.
		endFOV = Mathf.Atan(minFOV / length) * 57f;
		base.CameraUpdate();
	}
	
	void Awake () {
		// Deactivates the object as soon as it wakes, so it starts inactive.
		gameObject.SetActive(false);
		cameraName = "FixedCam";
		SetCameraPosition(transform.position, CameraBlendMode.Set);
	}
	
	void Start () {
	}
}
