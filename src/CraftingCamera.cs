/*
 * Orbits a camera around a centre point, driven by drag and pinch gestures. ResetInitialState
 * captures the starting distance and angles once from the scene setup, then restores them on awake
 * and on every activation. The gesture handlers only change elevation, azimuth, pan offset and
 * zoom amount. CameraUpdate turns that state into a transform each frame through
 * UpdateOrbitInternal, then passes it to the base camera. The mode field decides whether a drag
 * orbits or pans.
 */
using UnityEngine;

public class CraftingCamera : CameraBase
{
	public float fov = 60.0f;
	public float dragElevationSpeed = 100.0f;
	public float dragAzimuthSpeed = 100.0f;
	public float orbitMinElevation = -80.0f;
	public float orbitMaxElevation = 80.0f;
	public float orbitMinAzimuth = -1080.0f;
	public float orbitMaxAzimuth = 1080.0f;
	public float orbitDist = 1.0f;

	public Transform orbitCentre;
	/// <summary>
	/// Divides the orbit distance: the camera stands orbitDist / m_zoomAmount from the centre, so a
	/// value of 2 halves the distance.
	/// </summary>
	float m_zoomAmount = 1.0f;
	public float m_zoomMin = 1;
	public float m_zoomMax = 1;
	public float m_pinchZoomSpeed;
	[System.NonSerialized]
	public float m_maxZoomOverride = 0;
	/// <summary>
	/// Maps the zoom amount to a sideways shift along the azimuth-only X axis, applied in rotate
	/// mode only.
	/// </summary>
	public AnimationCurve m_zoomTrackCurve;

	public float m_panModeElevation = 70;
	public float m_rotateModeElevation = 20;

	public CraftingCameraMode m_cameraMode;

	bool m_initialStateCaptured = false;

	public enum CraftingCameraMode
	{
		RotateTiltAndZoom,
		PanAndZoom
	}

	void ResetInitialState()
	{
		// camera setup
		if (!m_initialStateCaptured)
		{
			Starship.Assert(orbitCentre != null, "Crafting camera has no orbitCentre");
			Vector3 euler = transform.rotation.eulerAngles;
			// orbitCentrePos is placed along the camera's forward vector at the measured distance,
			// so it matches orbitCentre only if the camera already faces it.
			orbitDist = Vector3.Distance(transform.position, orbitCentre.transform.position);
			orbitCentrePos = transform.position + transform.forward * orbitDist;
			m_initialElevation = currentElevation = euler.x;
			m_initialAzimuth = currentAzimuth = euler.y;
			m_initialStateCaptured = true;
		}


		// Everything below runs on every reset, so reactivating the camera discards earlier pan,
		// zoom and rotation changes.
		currentElevation = m_initialElevation;
		currentAzimuth = m_initialAzimuth;
		panOffset = Vector3.zero;
		m_zoomAmount = 1;

		// The mode's fixed elevation overrides the captured one; only the captured azimuth
		// survives the reset.
		if (m_cameraMode == CraftingCameraMode.PanAndZoom)
		{
			currentElevation = m_panModeElevation;
		}
		else
		{
			currentElevation = m_rotateModeElevation;
		}
	}

	Vector3 panOffset;
	public Vector3 m_panMaxOffset;

	float currentElevation; // rot about X
	float m_initialElevation;
	float currentAzimuth; // rot about Y
	float m_initialAzimuth;
	Vector3 orbitCentrePos; // center of orbit

	Vector3 m_panReferencePoint;

	void UpdateOrbitInternal()
	{
		// update orbit
		
		currentElevation = Mathf.Clamp(currentElevation, orbitMinElevation, orbitMaxElevation);
		// Clamping here also covers values set outside OnDrag, such as the mode elevations from
		// ResetInitialState.
		currentAzimuth = Mathf.Clamp(currentAzimuth, orbitMinAzimuth, orbitMaxAzimuth);
		Quaternion orbitRot = Quaternion.Euler(currentElevation, currentAzimuth, 0.0f);
		base.transform.rotation = orbitRot;

		// pan
		Quaternion onlyYRot = Quaternion.Euler(0, currentAzimuth, 0);
		Vector3 zoomPanAmount = Vector3.zero;
		if (m_cameraMode == CraftingCameraMode.RotateTiltAndZoom)
		{
			zoomPanAmount = new Vector3(m_zoomTrackCurve.Evaluate(m_zoomAmount), 0, 0);
		}
		Vector3 worldSpaceOffset = panOffset + onlyYRot * zoomPanAmount;
		// Example: with orbitDist 4 and zoom 2, the camera sits 2 units back along forward from
		// the offset centre.
		base.transform.position = orbitCentrePos + worldSpaceOffset  - (base.transform.forward * orbitDist * (1.0f / m_zoomAmount));
	}

	public override void CameraUpdate()
	{
		UpdateOrbitInternal();

		SetFOV(fov);
		SetCameraPositionAndRotation(transform.position, transform.rotation);

		// call base
		base.CameraUpdate();
	}

	void ChangeBlendModeToSet()
	{
		positionBlend = CameraBlendMode.Set;
		rotationBlend = CameraBlendMode.Set;
	}

	public override void CameraMakeActive()
	{
		ResetInitialState();

		base.CameraMakeActive();
	}

	public override void OnAwake()
	{
		ResetInitialState();

		cameraName = "CraftingCamera";
	}	void OnDrag(DragGesture gesture)
	{
		// Drag deltas are scaled by the speed fields and clamped at once; in rotate mode only
		// Updated phases count.
		switch (m_cameraMode)
		{
			case CraftingCameraMode.RotateTiltAndZoom:
				if (gesture.Phase != ContinuousGesturePhase.Updated)
				{ break; } 
				// orbit
				currentElevation = Mathf.Clamp(currentElevation + gesture.DeltaMove.y * dragElevationSpeed, orbitMinElevation, orbitMaxElevation);
				currentAzimuth = Mathf.Clamp(currentAzimuth + gesture.DeltaMove.x * dragAzimuthSpeed, orbitMinAzimuth, orbitMaxAzimuth);
				break;
			case CraftingCameraMode.PanAndZoom:
				// On the first frame, the touched surface point becomes the pan reference, falling
				// back to the orbit centre when the ray hits nothing.
				if (gesture.Phase == ContinuousGesturePhase.Started)
				{
					Ray ray = Camera.main.ScreenPointToRay(gesture.Position);
					RaycastHit hit;
					if (Physics.Raycast(ray, out hit))
					{
						m_panReferencePoint = hit.point;

					}
					else
					{
						m_panReferencePoint = orbitCentrePos;
					}
				}
				else
				{
					// Later frames intersect the touch ray with a horizontal plane through that
					// reference, and subtracting the difference moves the camera against the
					// finger's motion.
					Plane plane = new Plane(Vector3.up, m_panReferencePoint);
					Ray ray = Camera.main.ScreenPointToRay(gesture.Position);
					float enter = 0.0f;
					if (plane.Raycast(ray, out enter))
					{
						Vector3 hitPoint = ray.GetPoint(enter);

						Vector3 pointDelta = hitPoint - m_panReferencePoint;
						float panSpeed = 1.0f;
						panOffset -= pointDelta * panSpeed ;
						
					}

					// Clamps each axis separately to the box from -m_panMaxOffset to
					// m_panMaxOffset.
					panOffset = Vector3.Min(panOffset, m_panMaxOffset);
					panOffset = Vector3.Max(panOffset, m_panMaxOffset * -1);
					break;
				}
				break;
		}
		
	}

	void OnPinch(PinchGesture gesture)
	{
		// Ratio of the new finger gap to the old one: a gap of 100 widening by 10 gives 1.1, so
		// zoom grows by 10% and compounds over frames.
		float zoomAmount = (gesture.Delta + gesture.Gap) / gesture.Gap;
		m_zoomAmount *= zoomAmount;
		float maxZoom = Mathf.Max(m_maxZoomOverride, m_zoomMax);
		m_zoomAmount = Mathf.Clamp(m_zoomAmount, m_zoomMin, maxZoom);
	}
}
