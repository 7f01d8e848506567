/*
 * Follows a target from a camera anchored at its starting position, moving only partway toward the
 * target while looking at it, and lets touch gestures add a temporary rotation and zoom on top.
 * CameraUpdate smooths the target position, places the camera between initialPosition and the
 * target using followScale, then combines the look rotation with the thought-bubble adjustment and
 * currentOffsetRotation. OnGesture passes drag, pinch and tap events on only while this is the
 * current, unpaused camera. Drag and pinch accumulate into currentOffsetRotation and ZoomAmount,
 * and a tap sets returnToRest so both ease back toward rest each frame.
 */
using UnityEngine;

public class ElasticFixedCam : CameraBase {
	
	[Group("Camera Target")]
	public Transform target;
	[Group("Camera Target")]
	public bool FlipDirection;
	[Group("Camera Target")]
	public float TargetYOffset = -2f;
	[Group("Camera Target")]
	public Vector3 followScale;
	[Group("Camera Target")]
	public float TargetPositionSmoothing;
	[Group("Camera Target")]
	public float MinimumTargetDistance;
	
	[Group("FOV")]
	public float FoV = 60f;
	[Group("FOV")]
	public float zoomMin = 0.5f, zoomMax= 4f;
	[Group("FOV")]
	public float returnToRestSmoothing = 0.99f;
	[Group("FOV")]
	public float zoomSpeed;
	[Group("FOV")]
	public Transform autoZoomTarget;
	[Group("FOV")]
	public AnimationCurve autoZoomFOVCurve;
	/// <summary>
	/// Smoothed auto-zoom multiplier carried between frames and eased toward the curve value in
	/// CameraUpdate.
	/// </summary>
	public float m_smoothedAutoZoomMul = 1;
	[Group("FOV")]
	public float autoZoomSmoothing;

	float ZoomAmount = 1f;
	public bool debugStuff;

	Quaternion currentOffsetRotation = Quaternion.identity;
	bool returnToRest = false;

	[HideInInspector]
	public Vector3 initialPosition;
	Vector3 smoothedTargetPosition;
	/// <summary>
	/// Cleared on activation and on a target change so the next update snaps the smoothed position
	/// onto the target instead of drifting from an old point.
	/// </summary>
	bool hasSmoothedTargetPosition;

	public override void CameraMakeActive () {
		SetCameraPosition(transform.position, CameraBlendMode.Set);
		currentFOV = FoV;
		currentPosition = transform.position;
		currentRotation = transform.rotation;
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
		//Follow Player
		if (!target) target = Singleton<TheGame>.Instance.hero.transform;
		if (!hasSmoothedTargetPosition) {
			smoothedTargetPosition = target.transform.position + new Vector3(0, TargetYOffset, 0);
			hasSmoothedTargetPosition = true;
		}
		// drifting smooth position jump when the player teleports
		smoothedTargetPosition = Vector3.Lerp(target.transform.position + new Vector3(0, TargetYOffset, 0), smoothedTargetPosition, TargetPositionSmoothing);

		Vector3 released = initialPosition;

		// Horizontal offset from the anchor to the target; Y is zeroed so the minimum-distance
		// check ignores height.
		Vector3 lookDir = Vector3.Scale(smoothedTargetPosition - released, new Vector3(1,0,1));
		
		float magnitude = Vector3.Magnitude(lookDir);
		
		//Lets the camera come closer when the player is too close
		if (magnitude<MinimumTargetDistance) {
			// Pushes the anchor away from the target: with MinimumTargetDistance 5 and a
			// horizontal gap of 3 it moves 2 units back, restoring a gap of 5.
			released -= lookDir.normalized * (MinimumTargetDistance-magnitude);
		}
		
		lookDir = smoothedTargetPosition - released;
		// followScale works per axis: a component of 0 keeps the camera at the anchor on that
		// axis, and 1 puts it on the target.
		Vector3 pos = released + Vector3.Scale(lookDir,followScale);
		lookDir = smoothedTargetPosition - pos;
		
		// Adding one unit of up to the direction aims the camera slightly above the smoothed
		// target point.
		Quaternion lookRotation = Quaternion.LookRotation(lookDir + new Vector3(0,1,0));

		//Lets the bubble think cam affect both rotation & FOV to act as cam input
		float fovAdjustmentFactor = 1.0f;
		
		float distance;
		Quaternion cameraAdjustmentRotation = ThoughtBubbleTouchControls.Instance.GetCameraAdjustment(out distance);
		lookRotation = lookRotation * cameraAdjustmentRotation;
		fovAdjustmentFactor *= distance;


		//Reset rotation when finger lift 
		if (returnToRest) {
			// Raising the smoothing to the frame time makes the decay independent of frame rate:
			// with 0.99 and half a second, lerpFactor is about 0.995, the share of offset and zoom
			// that is kept.
			float lerpFactor = Mathf.Pow(returnToRestSmoothing, TimingManager.realDeltaTime);
			currentOffsetRotation = Quaternion.Slerp(Quaternion.identity, currentOffsetRotation, lerpFactor);
			ZoomAmount = Mathf.Lerp(1, ZoomAmount, lerpFactor);
		}

		lookRotation = currentOffsetRotation * lookRotation;
		
		//Don't tilt camera
		lookRotation = Quaternion.Euler(Vector3.Scale(new Vector3(1,1,0),lookRotation.eulerAngles));

		SetCameraPositionAndRotation(pos, lookRotation,CameraBlendMode.Set);

		if (debugStuff)
			Starship.Log( "Update " + name + " at " + pos + " init= " + initialPosition );

		//Update FOV
		float fov = FoV;
		//Lets the bubble think change FOV
		fov *= fovAdjustmentFactor;

		// change FOV when target moves between specified regions
		float targetMul = 1;
		if (autoZoomTarget != null && target != null) {
			targetMul = autoZoomFOVCurve.Evaluate(Vector3.Distance(autoZoomTarget.position, target.position));
		}
		// Uses the same frame-time easing as the return to rest; the target multiplier stays 1
		// when there is no autoZoomTarget.
		m_smoothedAutoZoomMul = Mathf.Lerp (targetMul, m_smoothedAutoZoomMul, Mathf.Pow(autoZoomSmoothing, Time.deltaTime));
		// Zooming in divides the FOV: a base of 60 with ZoomAmount 2 and multipliers of 1 gives
		// 30.
		currentFOV = endFOV = fov * m_smoothedAutoZoomMul / ZoomAmount;
		base.CameraUpdate();
	}
	
	public override void OnAwake () {
		initialPosition = transform.position;
		cameraName = "ElasticFixedCam";
		SetCameraPosition(transform.position, CameraBlendMode.Set);
	}
	
	float pinchPreviousGap;
	FingerGestures.HandlerResult OnPinch(PinchGesture gesture) {
		if (gesture.Phase == ContinuousGesturePhase.Started) {
			returnToRest = false;
			pinchPreviousGap = gesture.Gap;
		}
		// The ratio of the current to the previous finger gap makes zoom multiplicative: gaps of
		// 100 then 120 scale ZoomAmount by 1.2.
		float newZoom = gesture.Gap/pinchPreviousGap;
		float zoomBefore = ZoomAmount;
		ZoomAmount *= newZoom;
		ZoomAmount = Mathf.Clamp(ZoomAmount, zoomMin, zoomMax);
		pinchPreviousGap = gesture.Gap;

		// re-pivot about the pinch end position
		newZoom = ZoomAmount/zoomBefore;
		Camera mainCamera = CameraManager.Instance.theCamera;
		Vector3 oldCamDir = mainCamera.transform.forward;
		Vector3 newCamDir = mainCamera.ScreenPointToRay(gesture.Position).direction;
		Quaternion rot = Quaternion.FromToRotation(oldCamDir, newCamDir);
		float a;
		Vector3 axis;
		rot.ToAngleAxis(out a, out axis);
		// Scales the angle toward the pinch point by the fractional zoom change, so a 10 percent
		// zoom in turns 10 percent of the way toward the fingers, and zooming out turns the other
		// way.
		a *= newZoom-1;
		rot = Quaternion.AngleAxis(a, axis);
		currentOffsetRotation = rot * currentOffsetRotation;

		return FingerGestures.HandlerResult.KeepOwnership;
	}
	
	Vector2 previousDragPos;

	void OnEnable() {		
		// OnGesture is registered only while the component is enabled, and OnDisable removes it
		// again.
		FingerGestures.AddGestureEventHandler(OnGesture, this, 1);
	}
	
	void OnDisable() {
		FingerGestures.RemoveGestureEventHandler(OnGesture, this);
	}
	
	FingerGestures.HandlerResult OnGesture(Gesture gesture, bool isOwned) {
		if (CameraManager.Paused || !IsCurrentCamera())
			return FingerGestures.HandlerResult.Ignore;
		if (gesture is DragGesture)
			return OnDrag(gesture as DragGesture);
		else if (gesture is TapGesture)
			return OnTap(gesture as TapGesture);
		else if (gesture is PinchGesture) 
			return OnPinch(gesture as PinchGesture);
		
		return FingerGestures.HandlerResult.Ignore;
	}
	
	FingerGestures.HandlerResult OnDrag(DragGesture gesture) {
		if (CameraManager.Paused)
			return FingerGestures.HandlerResult.KeepOwnership;
		if (gesture.Phase==ContinuousGesturePhase.Started) {
			previousDragPos = gesture.Position;
		}
		returnToRest = false;
		// perform a screen ray cast to obtain the rotation difference from the previous drag position
		// apply this rotation difference to the target
		Camera mainCamera = CameraManager.Instance.theCamera;
		Vector3 oldCamDir = mainCamera.ScreenPointToRay(previousDragPos).direction;
		Vector3 newCamDir = mainCamera.ScreenPointToRay(gesture.Position).direction;
		// Maps the ray under the current finger position onto the ray under the previous one;
		// premultiplying adds this drag step to the accumulated offset.
		Quaternion rot = Quaternion.FromToRotation(newCamDir, oldCamDir);
		currentOffsetRotation = rot * currentOffsetRotation;
		
		previousDragPos = gesture.Position;
		return FingerGestures.HandlerResult.KeepOwnership;
	}
	
	FingerGestures.HandlerResult OnTap(TapGesture gesture) {
		if (CameraManager.Paused)
			return FingerGestures.HandlerResult.KeepOwnership;
		returnToRest = true;
		
		// Unlike drag and pinch, a tap returns Ignore instead of KeepOwnership.
		return FingerGestures.HandlerResult.Ignore;
	}
}
