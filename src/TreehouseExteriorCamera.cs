/*
 * Drives a follow camera around a target using per-area settings from child
 * TreehouseExteriorCameraData components; the area is picked each update by testing the target's
 * position, or the hero's move-to destination, against their regions, with the highest priority
 * winning. CameraUpdate eases look angles, target offset, distance, position and FOV toward the
 * active settings, and a sphere cast pulls the camera in when the cast hits geometry. User drags
 * add a rotation offset and pinches change the zoom; both ease back to rest after a tap or five
 * idle seconds. ResetCamera snaps all eased values and runs on activation, on a new target, or
 * when the target jumps.
 */
using UnityEngine;

public class TreehouseExteriorCamera : CameraBase
{
    [Group("TreehouseCam")]
    public Transform m_target = null;
    [Group("TreehouseCam")]
    public float m_angleSmoothTimeXZ = 35.0f;
    [Group("TreehouseCam")]
    public float m_angleSmoothTimeY = 60.0f;
    [Group("TreehouseCam")]
    public float m_fovSmoothTime = 50.0f;
    [Group("TreehouseCam")]
    public float m_posSmoothTimeXZ = 15.0f;
    [Group("TreehouseCam")]
    public float m_posSmoothTimeY = 40.0f;
    [Group("TreehouseCam")]
    public float m_distSmoothTime = 30.0f;
    [Group("TreehouseCam")]
    public float m_offsetSmoothTime = 10.0f;

    /// <summary>
    /// Includes inactive children, because UpdateActiveCameraData disables every data object except
    /// the active one.
    /// </summary>
    private TreehouseExteriorCameraData[] m_cameraData;
    private TreehouseExteriorCameraData m_activeCameraData;

    private Quaternion m_smoothedLookDir;
    private Vector3 m_smoothedOffset;
    private Vector3 m_smoothedCamPos;
    private Vector3 m_smoothedLookAngles;
    private float m_smoothedFov;

    /// <summary>
    /// SmoothDamp velocity state for each eased value; ResetCamera zeroes them so a snap carries no
    /// leftover momentum.
    /// </summary>
    private Vector3 m_offsetVel = Vector3.zero;
    private Vector3 m_posVel = Vector3.zero;
    private Vector3 m_angleVel = Vector3.zero;
    private float m_fovVel = 0f;
    private float m_smoothedDistance = 5.0f;
    private float m_distVel = 0.0f;

    private Vector3 m_lastTargetPos = Vector3.zero;
    /// <summary>
    /// User rotation from dragging, applied in front of the computed look rotation and eased back
    /// to identity when returning to rest.
    /// </summary>
    private Quaternion m_currentOffsetRotation = Quaternion.identity;
    private HeroControlScript m_heroControl = null;

    private Vector2 m_previousDragPos = Vector2.zero;

    // When true, the camera slides back to look directly forward
    private bool m_returnToRest = false;
    /// <summary>
    /// Seconds left before returning to rest on its own; drag and pinch set it to 5.
    /// </summary>
    private float m_returnToRestTimer = 0.0f;
    public float m_returnToRestSmoothing = 0.2f;

    /// <summary>
    /// Divides the FOV, so values above 1 zoom in; pinching keeps it within m_zoomMin–m_zoomMax.
    /// </summary>
    private float m_zoomAmount = 1.0f;
    public float m_zoomMin = 0.5f;
    public float m_zoomMax = 5.0f;
    public float m_zoomSpeed = 0.1f;

    private float m_pinchPreviousGap = 0.0f;

    void Awake()
    {
        positionBlend = CameraBlendMode.Set;
        rotationBlend = CameraBlendMode.Set;

        // Grab all the camera data objects
        m_cameraData = this.GetComponentsInChildren<TreehouseExteriorCameraData>(true);
    }

    void Start()
    {
        if (m_target == null)
        {
            m_target = TheGame.Instance.hero.transform;
        }

        if (m_target != null)
        {
            m_heroControl = m_target.GetComponentInChildren<HeroControlScript>();
            UpdateActiveCameraData();
        }
    }

    void OnEnable()
    {
        FingerGestures.AddGestureEventHandler(OnGesture, this, 1);
    }

    void OnDisable()
    {
        FingerGestures.RemoveGestureEventHandler(OnGesture, this);
    }

    /// <summary>
    /// Gestures are handled only while this is the current camera and the camera manager is not
    /// paused; drags and pinches keep ownership, while taps are passed on.
    /// </summary>
    FingerGestures.HandlerResult OnGesture(Gesture gesture, bool isOwned)
    {
        if (!CameraManager.Paused && IsCurrentCamera())
        {
            if (gesture as DragGesture != null)
            {
                OnDrag(gesture as DragGesture);
                return FingerGestures.HandlerResult.KeepOwnership;
            }
            else if (gesture as TapGesture != null)
            {
                OnTap(gesture as TapGesture);
                return FingerGestures.HandlerResult.Ignore;
            }
            else if (gesture as PinchGesture != null)
            {
                OnPinch(gesture as PinchGesture);
                return FingerGestures.HandlerResult.KeepOwnership;
            }
        }
        return FingerGestures.HandlerResult.Ignore;
    }

    void OnPinch(PinchGesture gesture)
    {
        if (!CameraManager.Paused && IsCurrentCamera())
        {
            if (gesture.Phase == ContinuousGesturePhase.Updated)
            {
                // Change is relative to the finger gap: delta 20 at gap 200 with speed 0.1 adds
                // 0.01 to the zoom.
                float delta = (gesture.Delta / gesture.Gap) * m_zoomSpeed;
                m_zoomAmount += delta;
                m_zoomAmount = Mathf.Clamp(m_zoomAmount, m_zoomMin, m_zoomMax);
                m_returnToRest = false;
                m_returnToRestTimer = 5.0f;
            }
        }
    }

    void OnDrag(DragGesture gesture)
    {
        if (!CameraManager.Paused && IsCurrentCamera())
        {
            if (gesture.Phase == ContinuousGesturePhase.Started)
            {
                // Capturing the start position makes the first update's rotation zero.
                m_previousDragPos = gesture.Position;
            }

            m_returnToRest = false;
            m_returnToRestTimer = 5.0f;

            Camera theCamera = CameraManager.Instance.theCamera;
            Vector3 previousRayDir = theCamera.ScreenPointToRay(m_previousDragPos).direction;
            Vector3 rayDir = theCamera.ScreenPointToRay(gesture.Position).direction;

            // Create a quaternion which represents the (small) additional rotation required to go from the current screen direction to the new one
            Quaternion dirChange = Quaternion.FromToRotation(rayDir, previousRayDir);

            // Accumulate this with any existing offsets
            m_currentOffsetRotation = dirChange * m_currentOffsetRotation;
            Vector3 angles = m_currentOffsetRotation.eulerAngles;

            m_previousDragPos = gesture.Position;
        }
    }

    void OnTap(TapGesture gesture)
    {
        if (!CameraManager.Paused && IsCurrentCamera())
        {
            // A tap starts returning to rest at once instead of waiting for the timer.
            m_returnToRest = true;
            m_returnToRestTimer = 0.0f;
        }
    }

    public override void CameraMakeActive()
    {
        base.CameraMakeActive();
        ResetCamera();
    }

    void ResetCamera()
    {
        UpdateActiveCameraData();

        m_currentOffsetRotation = Quaternion.identity;

        if (m_activeCameraData != null && m_target != null)
        {
            m_smoothedLookAngles = m_activeCameraData.m_lookDirectionAngles;
            m_smoothedLookDir = Quaternion.Euler(m_activeCameraData.m_lookDirectionAngles);
            m_smoothedOffset = m_activeCameraData.m_targetOffset;

            m_smoothedDistance = m_activeCameraData.m_distance;
            m_smoothedFov = m_activeCameraData.m_fov;

            // The offset is rotated by yaw only, so it turns with the camera's heading but not its
            // pitch; the camera then sits m_smoothedDistance back along the look direction.
            Quaternion targetRotOnlyInY = Quaternion.Euler(0.0f, m_smoothedLookAngles.y, 0.0f);
            Vector3 targetPos = m_target.transform.position + (targetRotOnlyInY * m_smoothedOffset);
            m_smoothedCamPos = targetPos + (m_smoothedLookDir * (Vector3.forward * -m_smoothedDistance));
            Quaternion newRot = Quaternion.LookRotation((targetPos - m_smoothedCamPos).normalized, m_smoothedLookDir * Vector3.up);

            SetFOV(m_smoothedFov);

            SetCameraPositionAndRotation(m_smoothedCamPos, newRot);

            m_lastTargetPos = m_target.transform.position;
        }

        m_offsetVel = Vector3.zero;
        m_posVel = Vector3.zero;
        m_angleVel = Vector3.zero;
        m_fovVel = 0.0f;
        m_distVel = 0.0f;

        m_returnToRest = false;
        m_returnToRestTimer = 0.0f;
    }

    /// <summary>
    /// Assigning the current target does nothing; any other target, including null, resets the
    /// camera.
    /// </summary>
    public override void SetTarget(Transform newTarget)
    {
        if (m_target != newTarget)
        {
            m_target = newTarget;
            m_heroControl = null;

            if (m_target != null)
            {
                m_lastTargetPos = m_target.transform.position;
                m_heroControl = m_target.GetComponentInChildren<HeroControlScript>();
            }

            ResetCamera();
        }
    }

    void UpdateActiveCameraData()
    {
        // With no data objects there is nothing to apply; with no target the first data object is
        // used.
        if (m_cameraData.Length == 0)
        {
            m_activeCameraData = null;
            return;
        }
        if (m_target == null)
        {
            m_activeCameraData = m_cameraData[0];
            return;
        }

        // Check if the target is defined as being inside any of the camera regions.
        Vector3 testPos = m_target.transform.position;

        if (m_heroControl != null)
        {
            // While the hero is walking to a point, the destination is tested instead, so the
            // camera switches area before the hero arrives.
            if (m_heroControl.IsMovingToPosition())
            {
                testPos = m_heroControl.MoveToPositionTarget();
            }
        }

        TreehouseExteriorCameraData newCameraData = null;
        foreach (TreehouseExteriorCameraData camData in m_cameraData)
        {
            if (camData == null)
            {
                continue;
            }
            camData.gameObject.SetActive(false);
            if (camData.TestRegions(testPos))
            {
                // The strictly greater test keeps the first object found when priorities tie.
                if (newCameraData == null || camData.m_priority > newCameraData.m_priority)
                {
                    newCameraData = camData;
                }
            }
        }

        if (newCameraData != null)
        {
            m_activeCameraData = newCameraData;
        }

        // If no region contains the position, the previous active data stays in use; the first
        // object is used only when nothing was active yet.
        if (m_activeCameraData == null)
        {
            m_activeCameraData = m_cameraData[0];
        }

        if (m_activeCameraData != null)
        {
            m_activeCameraData.gameObject.SetActive(true);
        }
    }

    public override void CameraUpdate()
    {
        if (m_activeCameraData == null || m_target == null)
        {
            return;
        }
        Vector3 dif = m_target.transform.position - m_lastTargetPos;
        // A move of more than 2 units in one update is treated as a teleport and snaps the camera
        // instead of easing it.
        if (dif.magnitude > 2.0f)
        {
            ResetCamera();
        }
        m_lastTargetPos = m_target.transform.position;

        UpdateActiveCameraData();

        float dt = TimingManager.gameDeltaTime;
        // Very small time steps skip the easing, after the jump check and area selection have
        // already run.
        if (dt < 0.001f)
        {
            return;
        }

        Vector3 targetAngles = m_activeCameraData.m_lookDirectionAngles;

        // Smooth times are scaled by the frame time: 35 at 1/60 s gives about 0.58 s, so the
        // easing speed depends on frame rate.
        m_smoothedLookAngles.x = Mathf.SmoothDampAngle(m_smoothedLookAngles.x, targetAngles.x, ref m_angleVel.x, dt * m_angleSmoothTimeXZ);
        m_smoothedLookAngles.y = Mathf.SmoothDampAngle(m_smoothedLookAngles.y, targetAngles.y, ref m_angleVel.y, dt * m_angleSmoothTimeY);
        m_smoothedLookAngles.z = Mathf.SmoothDampAngle(m_smoothedLookAngles.z, targetAngles.z, ref m_angleVel.z, dt * m_angleSmoothTimeXZ);

        m_smoothedLookDir = Quaternion.Euler(m_smoothedLookAngles);

        // Unlike the other values, the offset's smooth time is used unscaled as seconds, with
        // SmoothDamp's default Time.deltaTime.
        m_smoothedOffset = Vector3.SmoothDamp(m_smoothedOffset, m_activeCameraData.m_targetOffset, ref m_offsetVel, m_offsetSmoothTime);

        Quaternion targetRotOnlyInY = Quaternion.Euler(0.0f, m_smoothedLookAngles.y, 0.0f);
        Vector3 targetPos = m_target.transform.position + (targetRotOnlyInY * m_smoothedOffset);

        Vector3 heroForward = m_target.transform.forward;
        Vector3 cameraForward = m_smoothedLookDir * Vector3.forward;
        heroForward.y = 0.0f;
        cameraForward.y = 0.0f;
        float dot = Vector3.Dot(heroForward.normalized, cameraForward.normalized);

        // If the angle between Jalrano' forward and our camera forward is close to 180 degrees - then adjust the camera distance
        // to make it look more like he is moving off into the distance.
        // (ie We don't want to get a close up view of his back as he is walking towards us.)
        float distance = m_activeCameraData.m_distance;
        // The -0.3 limit means the flattened hero and camera forwards are more than about 107
        // degrees apart.
        if (dot < -0.3f)
        {
            distance += m_activeCameraData.m_facingDistanceAdjust;
        }

        // Smooth the distance
        m_smoothedDistance = Mathf.SmoothDamp(m_smoothedDistance, distance, ref m_distVel, dt * m_distSmoothTime);

        // Calculate the new camera position
        Vector3 camPos = targetPos + (m_smoothedLookDir * (Vector3.forward * -m_smoothedDistance));
        Vector3 dirToNewCamPos = camPos - targetPos;
        // The cast runs from the offset target point toward the desired camera position, and hits
        // are sorted nearest first.
        RaycastHit[] hits = Physics.SphereCastAll(targetPos, 0.15f, dirToNewCamPos.normalized, dirToNewCamPos.magnitude, LayerStateMasks.GetMask(LayerStateMasks.Mask.PathRayCast));
        System.Array.Sort(hits, delegate(RaycastHit a, RaycastHit b)
        {
            return a.distance < b.distance ? -1 : 1;
        });
        if (hits.Length > 0)
        {
            Vector3 hitPoint = hits[0].point;
            float hitDist = hits[0].distance;
            // Hits within 1 unit of the target are ignored; otherwise only X and Z move to the hit
            // point, and outward velocity is cut by 20% so the easing does not push back past the
            // obstacle.
            if (hitDist > 1.0f)
            {
                camPos.x = hitPoint.x;
                camPos.z = hitPoint.z;
                if (Vector3.Dot(m_posVel, dirToNewCamPos) > 0.0f)
                {
                    m_posVel *= 0.8f;
                }
            }
        }
        // Smooth the camera position
        m_smoothedCamPos.x = Mathf.SmoothDamp(m_smoothedCamPos.x, camPos.x, ref m_posVel.x, dt * m_posSmoothTimeXZ);
        m_smoothedCamPos.y = Mathf.SmoothDamp(m_smoothedCamPos.y, camPos.y, ref m_posVel.y, dt * m_posSmoothTimeY);
        m_smoothedCamPos.z = Mathf.SmoothDamp(m_smoothedCamPos.z, camPos.z, ref m_posVel.z, dt * m_posSmoothTimeXZ);

        // Smooth the FOV
        m_smoothedFov = Mathf.SmoothDamp(m_smoothedFov, m_activeCameraData.m_fov, ref m_fovVel, dt * m_fovSmoothTime);

        // Get the new camera rotation
        Quaternion newCamRot = Quaternion.LookRotation((targetPos - m_smoothedCamPos).normalized, Vector3.up);

        // If we are adjusting the camera, (by pinching or dragging, we shouldn't return to rest):
        if (m_returnToRest)
        {
            // Per frame the offset keeps m_returnToRestSmoothing raised to dt, so after one second
            // of frames a fraction equal to that setting remains (0.2 by default); zoom eases
            // toward 1 the same way.
            float interpolator = Mathf.Pow(m_returnToRestSmoothing, TimingManager.gameDeltaTime);
            m_currentOffsetRotation = Quaternion.Slerp(Quaternion.identity, m_currentOffsetRotation, interpolator);

            m_zoomAmount = Mathf.Lerp(1.0f, m_zoomAmount, interpolator);
        }
        else
        {
            // The timer only runs while not returning to rest, and switches to returning when it
            // reaches zero.
            if (m_returnToRestTimer > 0.0f)
            {
                m_returnToRestTimer -= TimingManager.gameDeltaTime;
                if (m_returnToRestTimer <= 0.0f)
                {
                    m_returnToRestTimer = 0.0f;
                    m_returnToRest = true;
                }
            }
        }

        Quaternion targetOffsetRotation = m_currentOffsetRotation * newCamRot;

        // Clamp the angles to the ranges
        Vector3 angles = targetOffsetRotation.eulerAngles;
        angles.z = 0.0f;
        // Euler pitch lies in 0–360: values in 60–180 clamp to 60, and values in 180–300 clamp to
        // 300 (60 the other way); roll is removed.
        if (angles.x > 180.0f)
        {
            if (angles.x < 300.0f)
            {
                angles.x = 300.0f;
            }
        }
        else if (angles.x > 60.0f)
        {
            angles.x = 60.0f;
        }

        targetOffsetRotation = Quaternion.Euler(angles);

        // Want to keep the nice looking up/down ranges so remove the rotation component at this stage
        m_currentOffsetRotation = targetOffsetRotation * Quaternion.Inverse(newCamRot);

        float finalFOV = m_smoothedFov / m_zoomAmount;
        float fovMultiplier = 1.0f;

        float adjustedFOV;
        // This extra rotation and FOV factor are applied after clamping and are not stored in
        // m_currentOffsetRotation.
        Quaternion cameraRotationAdjustment = Singleton<ThoughtBubbleTouchControls>.Instance.GetCameraAdjustment(out adjustedFOV);
        targetOffsetRotation *= cameraRotationAdjustment;
        fovMultiplier *= adjustedFOV;

        // Set the FOV and Position/Rotation of the camera
        SetFOV(finalFOV * fovMultiplier);
        SetCameraPositionAndRotation(m_smoothedCamPos, targetOffsetRotation);
    }
}
