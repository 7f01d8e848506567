/*
 * Drives a thought-bubble portal and its trail of dots from a one-finger drag that starts in the
 * top-left corner of the view. OnGesture and the public calls such as ActivateCinematic,
 * GoFullscreen, LockToTarget, ResetToDocked and UnlockFromTarget mostly switch the mode, reset
 * blend values and fade the portal in or out. LateUpdate then reads that mode each frame to place,
 * scale and turn the portal, lay the dots between the head point and the portal, and smooth the
 * camera push. While dragging, UpdateLockon can move the bubble into Locked on a target it points
 * at. Other code reads the smoothed camera rotation and field-of-view factor through
 * GetCameraAdjustment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ThoughtBubbleTouchControls : Singleton<ThoughtBubbleTouchControls>
{
	public Transform thoughtHeadTransform;
	public Camera fantasyCamera;

	Transform portalTransform;
	/// <summary>
	/// One entry for each child mesh that is not the portal, filled in Start and walked in order by
	/// LateUpdate.
	/// </summary>
	DotInfo[] thoughtDots = null;
	[GroupAttribute("Main bubble")]
	public float scaleWhenInactive = 0.3f;
	[GroupAttribute("Main bubble")]
	public float scaleWhenActive = 0.6f;
	[GroupAttribute("Main bubble")]
	public float scaleWhenOveridden = 0.6f;
	[GroupAttribute("Main bubble")]
	public float overrideZDist = 0.5f;
	[GroupAttribute("Main bubble")]
	public float scaleWhenLocked = 0.6f;

	[GroupAttribute("Main bubble")]
	public float bubblePositionSmoothing;

	[GroupAttribute("Main bubble")]
	public float bubblePositionLockedSmoothing;	

	[GroupAttribute("Main bubble")]
	public float verticalOffsetMul;	
	
	[GroupAttribute("Main bubble")]
	public float aspectRatio;	
	
	[GroupAttribute("Main bubble")]
	public float cinematicBlendSmoothing = 0.3f;	
	
	/// <summary>
	/// Multiplies cinematicBlendSmoothing in the Cinematic and Fullscreen blends and is set from
	/// the blendTimeMul arguments. A product nearer 1 slows the blend, and one nearer 0 makes it
	/// almost instant.
	/// </summary>
	float blendSmoothingMul = 1.0f;

	[GroupAttribute("Dots")]
	public AnimationCurve dotDipCurve;
	[GroupAttribute("Dots")]
	public AnimationCurve dotScaleCurve;
	[GroupAttribute("Dots")]
	public AnimationCurve dotSmoothingCurve;
	[GroupAttribute("Dots")]
	public float dotWobbleScale;
	[GroupAttribute("Dots")]
	public float dotWobbleSpeed;
	[GroupAttribute("Dots")]
	public float dotScaleSmoothing;
	[GroupAttribute("Dots")]
	public float dotScale = 0.1f;

	SoundEffectManager.Emitter m_soundEmitter;

	/// <summary>
	/// Docked sits in the screen corner, Dragging follows the finger, Locked follows a lock-on
	/// target, Cinematic blends the portal onto a given transform, and Fullscreen grows it to fill
	/// the camera view.
	/// </summary>
	enum Mode
	{
		Docked,
		Dragging,
		Locked,
        Cinematic,
        Fullscreen
	}

	Mode currentMode;
	
	/// <summary>
	/// scaleLerp eases the bubble between its inactive and active scale, and lockLerp eases it
	/// between its active and locked scale. LateUpdate moves each by 2 per second, so a full change
	/// takes half a second.
	/// </summary>
	float scaleLerp = 0.0f;
	float lockLerp = 0.0f;

	Vector2 smoothDragPos = new Vector2(1, 1);

	/// <summary>
	/// Blends from last frame's position (trackPos) toward this frame's target. Mode changes set it
	/// to 0 and LateUpdate raises it by deltaTime, so the bubble glides for about a second before
	/// it tracks exactly at 1.
	/// </summary>
	float dockLerp = 1.0f;
	int dragLayermask;
	Vector2 dragPos;

	[GroupAttribute("Camera push")]
	public float offsetRotScale;
	[GroupAttribute("Camera push")]
	public float camRotSmoothing;

	[GroupAttribute("Camera push")]
	public float fovMulSmoothing;

	Quaternion camRot = Quaternion.identity;
	float curFovMul = 1.0f;

	[GroupAttribute("Camera push")]
	public float dragFovMul = 1.0f;
	
	
	[GroupAttribute("Lockon targets")]
	public float lockonTime = 0.5f;
	[GroupAttribute("Lockon targets")]
	public float m_lockonDistThreshold = 1.0f;
	[System.NonSerialized]
	public Transform[] lockonTargets;
	/// <summary>
	/// Seconds that the same target has stayed nearest the aim ray. The count must pass lockonTime
	/// before the mode becomes Locked.
	/// </summary>
	float lockonTargetTime = 0.0f;
	Transform currentLockTarget;
	/// <summary>
	/// LockToTarget clears this, so its lock is not dropped when the target leaves the screen, and
	/// the dots hide during that lock.
	/// </summary>
	bool autoDisengageTarget = true;

	bool m_offsetActive;
	float smoothScale;

	private TestMovePortal TestMovePortalscript;
    
    private PortalCameraControlNearZ PortalCamControl;

	/// <summary>
	/// Sorts the child meshes. One that carries TestMovePortal becomes the portal and may supply
	/// the fantasy camera; if several carry it, the last one found wins. Every other mesh becomes a
	/// dot, in the order found.
	/// </summary>
	void Start()
	{
		var dotTransforms = new List<Transform>();
		
		foreach (var meshRenderer in GetComponentsInChildren<MeshRenderer>())
		{
			// Main portal
			if (meshRenderer.GetComponent<TestMovePortal>() != null) 
			{
				portalTransform = meshRenderer.transform;
				TestMovePortalscript = meshRenderer.GetComponent<TestMovePortal>();
				if (fantasyCamera == null)
				{
					fantasyCamera = TestMovePortalscript.cameraToAlignTo;
				}
			}
			else
			{
				dotTransforms.Add(meshRenderer.transform);
			}
		}
	
		thoughtDots = new DotInfo[dotTransforms.Count];
		int i = 0;

		foreach (var dotTransform in dotTransforms)
		{
			thoughtDots[i].transform = dotTransform;
			// Staggers when the dots appear. With 4 dots the offsets are 0, 0.25, 0.5 and 0.75, so
			// as the shared dotScale value rises, the dot nearest the head shows first.
			thoughtDots[i].scaleOffset = i/(float)(thoughtDots.Length);
			// Gives each dot a wobble speed factor between 0.8 and 1.2, so the dots do not wobble
			// in step.
			thoughtDots[i].timeOffset = UnityEngine.Random.value * 0.4f + 0.8f;
			i++;
		}


		dragLayermask = ~LayerMask.NameToLayer("Default");

		// Seeds trackPos so the first dockLerp blend starts from where the portal already is.
		trackPos = portalTransform.position;

		// Unity runs OnEnable before Start. A camera that is already assigned is therefore
		// switched on there and switched off here, until GoFullscreen or a later enable turns it
		// on again.
		DisableFantasyCamera();
        // SetMode toggles scissoring only when this component was found.
        PortalCamControl = fantasyCamera.gameObject.GetComponent<PortalCameraControlNearZ>();
	}

	/// <summary>
	/// Scissoring is on only while dragging, and off for Locked, Cinematic and Fullscreen. Entering
	/// Docked leaves it as it was.
	/// </summary>
	void SetMode( Mode mode )
	{
		switch ( mode )
		{
	        default:
	            break;
			case Mode.Dragging:
				if ( PortalCamControl ) {
					PortalCamControl.EnableScissor = true;
				}
				break;
			case Mode.Locked:
			case Mode.Cinematic:
			case Mode.Fullscreen:
				if ( PortalCamControl ) {
					PortalCamControl.EnableScissor = false;
				}
				break;
		}
			
		currentMode = mode;
	}

	public bool IsDocked()
	{
		return currentMode == Mode.Docked;
	}

	/// <summary>
	/// Returns the camera push that LateUpdate smooths. It is a small rotation toward the bubble's
	/// screen position, plus a field-of-view factor that moves toward dragFovMul while dragging and
	/// back toward 1 otherwise.
	/// </summary>
	public Quaternion GetCameraAdjustment( out float fovMul )
	{
		fovMul = curFovMul;
		return camRot;
	}

	public void DisableFantasyCamera()
	{
		if (null != fantasyCamera)
		{
			fantasyCamera.gameObject.SetActive(false);
		}
	}

	public void EnableFantasyCamera()
	{
		if (null != fantasyCamera)
		{
			fantasyCamera.gameObject.SetActive(true);
		}
	}

	void OnEnable()
	{
		FingerGestures.AddGestureEventHandler(OnGesture, this, 0);

		EnableFantasyCamera();
	}

	void OnDisable()
	{
		FingerGestures.RemoveGestureEventHandler(OnGesture, this);
		
		DisableFantasyCamera();
	}

	Transform lookAtOverride = null;
	/// <summary>
	/// While an override target is set, dragging places the bubble at overrideZDist instead of 0.5,
	/// uses scaleWhenOveridden and skips the lock-on search.
	/// </summary>
	public void EnableOverride( Transform lookAtTarget )
	{
		lookAtOverride = lookAtTarget;
	}

	public void DisableOverride()
	{
		lookAtOverride = null;
	}

	public void GoFullscreen(float blendTimeMul = 1.0f)
    {
		blendSmoothingMul = blendTimeMul;
        SetMode(Mode.Fullscreen);
            
		EnableFantasyCamera();
		TestMovePortalscript.FadeIn();
	}

	
		
	public Vector3 screenCornerPos;

	FingerGestures.HandlerResult OnGesture( Gesture gesture, bool isOwned )
	{
		var dragGesture = gesture as DragGesture;

		if (dragGesture == null || dragGesture.Fingers.Count != 1)
			return FingerGestures.HandlerResult.Ignore;
	
		// After Started, a later phase counts only if this handler already owns the drag, which it
		// does by returning KeepOwnership below.
		if ( dragGesture.Phase != ContinuousGesturePhase.Started && !isOwned )
		{
			return FingerGestures.HandlerResult.Ignore;
		}

		switch ( dragGesture.Phase )
		{
			case ContinuousGesturePhase.Started:
				var uiPos = Singleton<CameraManager>.Instance.theCamera.ScreenToViewportPoint( (Vector3)gesture.StartPosition );

				// The viewport origin is bottom-left, so this accepts a press within 20% of the
				// width and 20% of the height from the top-left corner, and only while docked.
				if ( currentMode == Mode.Docked && uiPos.x <= 0.2f && uiPos.y >= 0.8f )
				{
					// A looping sound starts here, and LateUpdate fades its volume in with
					// scaleLerp during the drag.
					m_soundEmitter = Singleton<SoundEffectManager>.instance.PlayClip("playcloud", volume:1.0f, loop:true);
					SetMode( Mode.Dragging );
					dockLerp = 0.0f;
					// Both positions start at the touch, so the smoothed position does not glide
					// in from an old spot.
					dragPos = smoothDragPos = gesture.StartPosition;
					// The camera push restarts from neutral for each drag.
					curFovMul = 1.0f;
					camRot = Quaternion.identity;

					TestMovePortalscript.FadeIn();
				}
				else
				{
					return FingerGestures.HandlerResult.Ignore;
				}
			break;
			case ContinuousGesturePhase.Ended:
				if ( currentMode == Mode.Dragging )
				{
					dockLerp = 0.0f;
					SetMode( Mode.Docked );
					TestMovePortalscript.FadeOut();
				}
				// The sound stops on any Ended phase, even when not dragging. The reference is
				// cleared so the sound is not stopped twice.
				if( m_soundEmitter != null ) 
				{
					Singleton<SoundEffectManager>.instance.StopClip(m_soundEmitter, fadeTime:0.5f);
					m_soundEmitter = null;
				}
			break;
			default:
			break;
		}

		// Runs for every accepted phase, so LateUpdate always aims at the latest finger position.
		dragPos = gesture.Position;

		return FingerGestures.HandlerResult.KeepOwnership;
	}
	
	Vector3 trackPos;

	public bool IsLockedOnTarget() 
	{
		return currentMode == Mode.Locked;
	}

	/// <summary>
	/// An initialDockLerp of 1 snaps straight to the corner, while smaller values glide there. If
	/// the bubble is already docked, only the fade-out runs.
	/// </summary>
	public void ResetToDocked( float initialDockLerp = 1.0f )
	{
		if ( currentMode != Mode.Docked )
		{
			dockLerp = initialDockLerp;
			SetMode( Mode.Docked );
		}
		
		TestMovePortalscript.FadeOut();
	}

	public Transform cinematicTransform = null;
	bool m_instantRotationInCinematic;

	/// <summary>
	/// With snapImmediate, the portal jumps to the transform now, with its Y scale multiplied by
	/// aspectRatio. Otherwise LateUpdate blends it there frame by frame.
	/// </summary>
	public void ActivateCinematic( Transform transform, bool snapImmediate, float blendTimeMul = 1.0f, bool instantRotationInCinematic = false )
	{
		if ( snapImmediate )
		{
			portalTransform.position = transform.position;
			portalTransform.rotation = transform.rotation;
            portalTransform.localScale = Vector3.Scale(transform.localScale, new Vector3(1, aspectRatio, 1));
		}

		blendSmoothingMul = blendTimeMul;
		SetMode( Mode.Cinematic );
		TestMovePortalscript.FadeIn();
		cinematicTransform = transform;
		this.m_instantRotationInCinematic = instantRotationInCinematic;
	}

	/// <summary>
	/// Only lockImmediately switches mode, and it takes lockonTargets[0], so the array needs at
	/// least one target. Without lockImmediately, only autoDisengageTarget is cleared.
	/// </summary>
	public void LockToTarget( bool lockImmediately = false )
	{
		autoDisengageTarget = false;

		if ( lockImmediately )
		{
			currentLockTarget = lockonTargets[0];
			SetMode( Mode.Locked );
			dockLerp = 0.0f;

			TestMovePortalscript.FadeIn();
		}
	}


	
	public void UnlockFromTarget()
	{
		if ( currentMode == Mode.Locked )
		{
			SetMode( Mode.Docked );
			dockLerp = 0.0f;
			currentLockTarget = null;

			TestMovePortalscript.FadeOut();
		}
	}

	/// <summary>
	/// Finds the point 0.5 world units from the camera along the ray through screenCornerPos, a
	/// viewport point whose z is the sampling depth. The normalize keeps the dock distance the same
	/// whatever that depth is.
	/// </summary>
	Vector3 GetCurrentCornerDockPos()
	{
		var cam = Singleton<CameraManager>.Instance.theCamera;
		Vector3 basePos = cam.ViewportToWorldPoint( screenCornerPos );
		Vector3 dockPos = cam.transform.position + (basePos - cam.transform.position).normalized * 0.5f;

		return dockPos;
	}

	/// <summary>
	/// Aims a ray from the camera through the portal and picks the target whose nearest point on
	/// that ray is closest, as long as it is under m_lockonDistThreshold. That same target must
	/// stay closest for more than lockonTime seconds; with 0.5 at 60 frames per second, that is
	/// about 31 frames in a row. Switching to another target or losing all targets restarts the
	/// count.
	/// </summary>
	void UpdateLockon()
	{
		Transform closestTarget = null;

		Vector3 portalPos = portalTransform.position;
		Vector3 camPos = Singleton<CameraManager>.Instance.theCamera.transform.position;
		Ray ray = new Ray( camPos, (portalPos - camPos).normalized );
		float closestDist = m_lockonDistThreshold;

		if ( lockonTargets != null )
		{
			foreach ( var target in lockonTargets )
			{
				Vector3 point = ray.ClosestPoint( target.position );
				float dist = Vector3.Distance( point, target.position );
				if ( dist < closestDist )
				{
					closestDist = dist;
					closestTarget = target;
				}
			}
		}

		if ( closestTarget == null )
		{
			lockonTargetTime = 0.0f;
			currentLockTarget = null;
		}
		else if ( closestTarget != currentLockTarget )
		{
			currentLockTarget = closestTarget;
			lockonTargetTime = 0.0f;
		}
		else
		{
			lockonTargetTime += Time.deltaTime;
			if ( lockonTargetTime > lockonTime )
			{
				SetMode( Mode.Locked );
			}
		}
	}

	/// <summary>
	/// Per-dot state kept across frames. It is a struct, so it is changed through thoughtDots[i]
	/// and never through a local copy.
	/// </summary>
	struct DotInfo
	{
		public Transform transform;
		public float dotScale;
		public float scaleOffset;
		public float timeVal;
		public float timeOffset;
		public Vector3 smoothedPos;
	}

	void LateUpdate()
	{
		// Grab internals
		Mode curMode = currentMode;

		var viewCamera = Singleton<CameraManager>.Instance.theCamera;

		// Calculate lock value ( do this fully framerate dependent we don't want to bother with smoothing this )
		if ( curMode == Mode.Locked )
		{
			// Lock during certain timeframe
			lockLerp = Mathf.Min( 1, lockLerp + Time.deltaTime*2 );
		}
		else 
		{
			lockLerp = Mathf.Max( 0, lockLerp - Time.deltaTime*2 );
		}

		float usedScaleWhenActive = Mathf.Lerp( scaleWhenActive, scaleWhenLocked, lockLerp );
		// Scales the bubble with the camera's field of view against 55 degrees, so at 110 degrees
		// the bubble is twice as large in world terms.
		usedScaleWhenActive *= viewCamera.fieldOfView / 55;
		Quaternion posCamAdjust = Quaternion.identity;
		Vector3 dockPos = GetCurrentCornerDockPos();

		// FOV smoothing
		var newFovMul = currentMode == Mode.Dragging ? dragFovMul : 1.0f;
		// Lerp(target, current, Pow(s, dt)) is the frame-rate independent smoothing used
		// throughout, where s is the share of the old gap left after one second. With s at 0.1 and
		// 60 frames per second, each frame keeps about 96% of the gap.
		curFovMul = Mathf.Lerp( newFovMul, curFovMul, Mathf.Pow( fovMulSmoothing, Time.deltaTime ) );

		// Smoothstep of scaleLerp, so the scale eases in and out: 0.25 gives about 0.156, and 0.5
		// gives 0.5.
		float scalenow = 3 * scaleLerp * scaleLerp - 2 * scaleLerp * scaleLerp * scaleLerp;

		// Settings
		switch ( curMode )
		{
			case Mode.Dragging:
				smoothDragPos = Vector2.Lerp( dragPos, smoothDragPos, Mathf.Pow( bubblePositionSmoothing, Time.deltaTime ) );

				// Do some offset to look in the drag direction

				var viewDelta = (Vector2)viewCamera.ScreenToViewportPoint((Vector3)smoothDragPos) - new Vector2(0.5f, 0.5f);

				// Turns the camera toward the bubble. A bubble at viewport (0.9, 0.5) gives a
				// delta of (0.4, 0), and so a yaw of 0.4 times offsetRotScale with no pitch.
				posCamAdjust = Quaternion.Euler( viewDelta.y * -offsetRotScale, viewDelta.x * offsetRotScale, 0.0f );

				Vector3 screenPos = smoothDragPos;
				screenPos.z = 0.5f;
				dockPos = viewCamera.ScreenToWorldPoint( screenPos );

				float zDist = null == lookAtOverride ? 0.5f : overrideZDist;

				// Keeps the bubble at a fixed distance from the camera along the touch ray,
				// whatever depth ScreenToWorldPoint sampled.
				dockPos = viewCamera.transform.position + (dockPos - viewCamera.transform.position).normalized * zDist;

				scaleLerp = Mathf.Min( 1, scaleLerp + Time.deltaTime*2 );

				// Fade audio in
				if( m_soundEmitter != null && m_soundEmitter.source != null ) 
				{
					m_soundEmitter.source.volume = m_soundEmitter.volume * scaleLerp * Singleton<SoundEffectManager>.instance.sfxVolume;
				}

				if ( null == lookAtOverride ) 
				{
					UpdateLockon();
				}
			break;
			case Mode.Locked:
				// UpdateLockon or LockToTarget sets currentLockTarget before this mode is entered.
				Vector3 targetPos = currentLockTarget.position;
				float usedZDist = Vector3.Dot( targetPos - viewCamera.transform.position, viewCamera.transform.forward );
				float usedScale = Mathf.Lerp( scaleWhenInactive, usedScaleWhenActive, scalenow ) * usedZDist;
				Vector3 offset = viewCamera.transform.up * usedScale * verticalOffsetMul;

				// Subtracting the upward offset here roughly cancels the one added when the portal
				// is placed below, so the bubble itself, not just its anchor, ends up over the
				// target.
				var desiredPos = viewCamera.WorldToScreenPoint(targetPos - offset);
				var foo = viewCamera.ScreenToViewportPoint(desiredPos);
				
				if ( autoDisengageTarget )
				{
					// A target outside 0 to 1 on either viewport axis drops the lock and re-docks,
					// unless the lock came from LockToTarget.
					if ( foo.x < 0.0f || foo.y < 0.0f || foo.x > 1.0f || foo.y > 1.0f )
					{
						// Dock it
						SetMode( Mode.Docked );
						dockLerp = 0.0f;
						currentLockTarget = null;
					}
				}


				// Transform to viewport space
				smoothDragPos = Vector2.Lerp( desiredPos, smoothDragPos, Mathf.Pow( bubblePositionLockedSmoothing, Time.deltaTime ) );


				var lockviewDelta = (Vector2)viewCamera.ScreenToViewportPoint((Vector3)smoothDragPos) - new Vector2(0.5f, 0.5f);
				posCamAdjust = Quaternion.Euler( lockviewDelta.y * -offsetRotScale, lockviewDelta.x * offsetRotScale, 0.0f );


				Vector3 lockscreenPos = smoothDragPos;
				lockscreenPos.z = 0.5f;
				dockPos = viewCamera.ScreenToWorldPoint( lockscreenPos );

				dockPos = viewCamera.transform.position + (dockPos - viewCamera.transform.position).normalized * 0.5f;
				scaleLerp = Mathf.Min( 1, scaleLerp + Time.deltaTime*2 );
			break;
	        case Mode.Cinematic:
				// One blend factor is shared by position, rotation and scale, so all three arrive
				// together.
				float blendSmoothing = Mathf.Pow( cinematicBlendSmoothing*blendSmoothingMul, Time.deltaTime );
				portalTransform.position = Vector3.Lerp( cinematicTransform.position, portalTransform.position, blendSmoothing );

				if ( m_instantRotationInCinematic )
				{
					portalTransform.rotation = cinematicTransform.rotation;
				}
				else
				{
					portalTransform.rotation = Quaternion.Slerp( cinematicTransform.rotation, portalTransform.rotation, blendSmoothing );
				}
				
				portalTransform.localScale = Vector3.Lerp( Vector3.Scale(cinematicTransform.localScale, new Vector3(1, aspectRatio, 1)), portalTransform.localScale, blendSmoothing );
				scaleLerp = 1;
				// dockPos follows the portal, so the dockLerp blend below tracks the portal and
				// trackPos stays current.
				dockPos = portalTransform.position;
	        break;
	        case Mode.Fullscreen:
				scaleLerp = 1;
				dockPos = portalTransform.position;
	        break;
			default:
				// Docked: the bubble shrinks back over half a second and forgets any lock-on
				// candidate.
				scaleLerp = Mathf.Max( 0, scaleLerp - Time.deltaTime*2 );
				
				currentLockTarget = null;
				lockonTargetTime = 0.0f;
			break;
		}

		if ( dockLerp < 1.0f )
		{
			dockLerp = Mathf.Min( 1.0f, dockLerp + Time.deltaTime );
		}

		// At dockLerp 0 the bubble stays where it was last frame; at 1 it sits exactly on dockPos.
		Vector3 dockPos2 = Vector3.Lerp( trackPos, dockPos, dockLerp );

		// Properly track target only per depth plane orthogonal to camera
		float usedZDist2 = Vector3.Dot( dockPos2 - viewCamera.transform.position, viewCamera.transform.forward );
		// Scale is multiplied by depth along the camera's forward axis, so the bubble keeps the
		// same on-screen size at any distance.
		float lookAtScale = (null == lookAtOverride) ? usedScaleWhenActive : scaleWhenOveridden;
		float usedScale2 = Mathf.Lerp( scaleWhenInactive, lookAtScale, scalenow ) * usedZDist2;

		Vector3 cameraPos = viewCamera.transform.position;
		Vector3 cameraForward = viewCamera.transform.forward;
		Vector3 cameraUp = viewCamera.transform.up;
		Vector3 cameraRight = viewCamera.transform.right;

		Quaternion usedRot = Quaternion.LookRotation( cameraForward );

		switch ( currentMode )
		{
	        // Cinematic already set the portal transform in the first switch, so it is left
	        // untouched here.
	        case Mode.Cinematic:
	        break;
	        case Mode.Fullscreen:
				// blendSmoothingMul scales cinematicBlendSmoothing here, as in the Cinematic case.
				float fullscreenBlend = Mathf.Pow( cinematicBlendSmoothing*blendSmoothingMul, Time.deltaTime );
				// Places the portal just past the near clip plane, facing along the camera's view,
				// and grows it toward a scale of 100.
				portalTransform.position = Vector3.Lerp( cameraPos + cameraForward * (viewCamera.nearClipPlane + 1e-05f), portalTransform.position, fullscreenBlend );
				portalTransform.rotation = Quaternion.Slerp( usedRot, portalTransform.rotation, fullscreenBlend );
				portalTransform.localScale = Vector3.Lerp( new Vector3(100, 100, 100), portalTransform.localScale, fullscreenBlend );
	        break;
	        default:
				portalTransform.rotation = usedRot;

		        // The Y scale takes aspectRatio, and the portal is raised by the verticalOffsetMul
		        // share of its size, matching the offset Locked subtracts.
		        portalTransform.localScale = new Vector3(1, aspectRatio, 1) * usedScale2;
				portalTransform.position = dockPos2 + viewCamera.transform.up * usedScale2 * verticalOffsetMul;
	        break;
		}

		// Stored for next frame's dockLerp blend.
		trackPos = dockPos2;
	        
        // Set dots
		Vector3 thoughtHeadPos = thoughtHeadTransform.position;
		// Dots run from a point 1 unit from the camera toward the head to a point 0.7 units toward
		// the portal, both on rays from the camera.
		thoughtHeadPos = viewCamera.transform.position + (thoughtHeadPos - viewCamera.transform.position).normalized * 1;

		// Sets the target for each dot's dotScale. At 2 every dot shows fully, because each offset
		// is below 1; at -1 they all shrink away, the last dots first.
		float minHideDist = -1;

		if ( currentMode == Mode.Dragging ||
			(currentMode == Mode.Locked && autoDisengageTarget))
		{
			minHideDist = 2.0f;
		}

		Vector3 usedPortalPos = portalTransform.position;
		usedPortalPos = viewCamera.transform.position + (usedPortalPos - viewCamera.transform.position).normalized * 0.7f;

		float t = 0.0f;
		// A spacing of 1/(n+1) that starts one step in keeps the dots strictly between the two
		// ends, so 4 dots sit at 0.2, 0.4, 0.6 and 0.8.
		float delta = 1.0f / (thoughtDots.Length + 1);

		t += delta;
		
		for (int i = 0; i < thoughtDots.Length; i++)
		{
			thoughtDots[i].dotScale = Mathf.Lerp( minHideDist, thoughtDots[i].dotScale, Mathf.Pow(dotScaleSmoothing, Time.deltaTime) );
			// With a smoothed value of 0.5 and 4 dots, the sizes come out as 0.5, 0.25, 0 and 0.
			var scale = Mathf.Clamp01(thoughtDots[i].dotScale-thoughtDots[i].scaleOffset);

			var theTransform = thoughtDots[i].transform;

			Vector3 dotWantPos = Vector3.Lerp( thoughtHeadPos, usedPortalPos, t );
			float zDist = Vector3.Dot( dotWantPos - viewCamera.transform.position, viewCamera.transform.forward );

			var dotScaleT = dotScale * zDist * scale * dotScaleCurve.Evaluate(t);
			// Sags each dot downward along camera up by dotDipCurve at its place in the chain, in
			// proportion to the dot's size.
			Vector3 dotScaleOffset = viewCamera.transform.up * dotDipCurve.Evaluate(t) * dotScaleT * -1;

			Vector3 useWantedPos = dotWantPos + dotScaleOffset;

			// Each dot's smoothing share comes from dotSmoothingCurve at its place t, so dots
			// along the chain can lag by different amounts.
			thoughtDots[i].smoothedPos = Vector3.Lerp( useWantedPos, thoughtDots[i].smoothedPos, Mathf.Pow(dotSmoothingCurve.Evaluate(t), Time.deltaTime) );

			thoughtDots[i].timeVal += Time.deltaTime * thoughtDots[i].timeOffset * dotWobbleSpeed;
			float wobbleScaleX = Mathf.Sin( thoughtDots[i].timeVal );
			float wobbleScaleY = Mathf.Cos( thoughtDots[i].timeVal );

			// The wobble traces a circle in the camera plane, and multiplying by zDist keeps its
			// on-screen size the same at any depth.
			theTransform.position = thoughtDots[i].smoothedPos + ( (cameraUp * wobbleScaleY +  cameraRight * wobbleScaleX) ) * dotWobbleScale * zDist;
			theTransform.localScale = Vector3.one * dotScaleT;
			theTransform.rotation = usedRot;

			t += delta;
		}

		// Set cam adjust
		camRot = Quaternion.Slerp( posCamAdjust, camRot, Mathf.Pow( camRotSmoothing, Time.deltaTime) );
	}
}
