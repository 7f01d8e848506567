/*
 * Slides the camera along a straight rail between two points according to how far the smoothed
 * target has moved along a second rail, and points the camera at the target. The target's position
 * is projected onto the target rail, clamped to 0..1 and eased before the camera position is
 * chosen, so the camera follows the target's progress along the rail rather than its exact
 * location.
 */
using UnityEngine;

public class LinearTrackCam : CameraBase {
	
	[Group("Camera Target")]
	public Transform target;

	[Group("Camera Target")]
	public bool FlipDirection;

	[Group("Camera Target")]
	public float TargetPositionSmoothing;
	
	[Group("Linear rail")]
	public Transform cameraStartPos;
	[Group("Linear rail")]
	public Transform cameraEndPos;
	[Group("Linear rail")]
	public Transform targetStartPos;
	[Group("Linear rail")]
	public Transform targetEndPos;
	Vector3 initialPosition;
	Vector3 smoothedTargetPosition;
	bool hasSmoothedTargetPosition;

	[Group("Camera Target")]
	public float TargetYOffset = -2f;

	[Group("FOV")]
	public float FoV = 60f;

	public override void CameraMakeActive () {
		currentFOV = FoV;
		hasSmoothedTargetPosition = false;
	}

	public override bool AlignPlayerToMovementDirection() {
		return true;
	}

	public override void SetTarget (Transform newTarget) {
		if (target != newTarget) {
			hasSmoothedTargetPosition = false;
		}
		target = newTarget;
	}

	public override void CameraUpdate() {
		if (target == null)
			return;

		if (!hasSmoothedTargetPosition) {
			smoothedTargetPosition = target.transform.position + new Vector3(0, TargetYOffset, 0);
			hasSmoothedTargetPosition = true;
		}
		// drifting smooth position jump when the player teleports
		smoothedTargetPosition = Vector3.Lerp(target.transform.position + new Vector3(0, TargetYOffset, 0), smoothedTargetPosition, TargetPositionSmoothing);

		Vector3 targetStart = targetStartPos.position;
		Vector3 targetEnd = targetEndPos.position;
		
		Vector3 lineDir = targetEnd - targetStart;
		float lineMagnitude = Vector3.Magnitude(lineDir);
		lineDir /= lineMagnitude;
		// Dividing by the length again turns the projected distance into a fraction: a target 3
		// units along a 12-unit rail gives 0.25.
		float lineScalar = Vector3.Dot(lineDir, smoothedTargetPosition - targetStart) / lineMagnitude;
		lineScalar = Mathf.Clamp01(lineScalar);
		// Smoothstep easing: 0.25 becomes 3(0.0625) − 2(0.015625) = 0.15625, so the camera moves
		// slowly near either end of its rail.
		lineScalar = 3f * lineScalar * lineScalar  - 2f * lineScalar * lineScalar * lineScalar;
		Vector3 camPos = Vector3.Lerp(cameraStartPos.transform.position, cameraEndPos.transform.position, lineScalar);
		Vector3 lookDir = smoothedTargetPosition - camPos;
		
		// Adding one unit of up aims the camera slightly above the smoothed target point.
		Quaternion lookRotation = Quaternion.LookRotation(lookDir + new Vector3(0,1,0));

		SetCameraPositionAndRotation(camPos, lookRotation,CameraBlendMode.Set);
		
		//Update FOV
		float fov = FoV;


		endFOV = fov;
		
		base.CameraUpdate();
	}
	
	public override void OnStart() {
		initialPosition = transform.position;
		gameObject.SetActive(false);
		cameraName = "LinearTrackCam";
		SetCameraPosition(transform.position, CameraBlendMode.Set);
	}
}
