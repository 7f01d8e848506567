/*
 * Orbits a camera around a target transform inside a bounded azimuth/elevation window, driven by
 * touch drag (rotate), pinch (zoom) and tap. Each CameraUpdate forms the rotation as a smoothed
 * look direction, taken from the target's forward vector, multiplied by m_rotationAroundTarget,
 * the user-controlled offset. It then places the camera m_distance behind that rotation.
 * SetRotationAroundTarget and LookAt start tweens that CameraUpdate advances, and sight-seeing
 * mode takes over the offset after a spell with no gestures. IsWorldPositionViewable tests against
 * the window computed in the last update, and the evade fields scale distance, vertical offset and
 * FOV by m_evadeBlend.
 */
using UnityEngine;

public class RailCam : CameraBase 
{
    /// <summary>
    /// Inspector settings for the idle auto-orbit; angles are in degrees and durations in seconds
    /// of game time.
    /// </summary>
    [System.Serializable]
    public class SightSeeingModeData
    {
        public bool m_rotateLeft;
        public float m_oscillationCentreDegrees;
        public float m_timeDelay = 10f;
        public float m_rotateDuration = 20f;
        public float m_oscillationDuration = 12f; // how long the up/down left/right the crate does
        public float m_oscillationDistanceDegrees = 45f;
        public float m_distance = 1.5f;
    }

    /// <summary>
    /// Per-instance auto-orbit state: idle time, which every gesture handler resets to zero, and
    /// the elevation the oscillation currently swings around.
    /// </summary>
    public class SightSeeingModeRuntime
    {
        public float m_timeSinceLastInteraction;
        public float m_oscillationCentreElevation;
    }

    public float m_initialAzimuth;
    public float m_azimuthCentre; //the azimuth of the middle of the range. 
    public float m_elevationCentre; //the elevation of the middle of the range
    public float m_dragSpeed = 0.2f;
    public float m_distanceSpeed = 3f;
    public float m_minDistance = 1.8f;
    public float m_maxDistance = 4.5f;
    public float m_initialElevation = 5f;
    public float m_initialDistance = 1.8f;
    public float m_azimuthRange = 180f;
    public float m_elevationRange = 160f;
    public float m_verticalOffsetScale = 0.1f;

    [HideInInspector]
    public bool m_sightSeeingModeActive;
    [SerializeField]
    public SightSeeingModeData m_sightSeeingModeData = new SightSeeingModeData();
    SightSeeingModeRuntime m_sightSeeingModeRuntime = new SightSeeingModeRuntime();

    bool m_updateLocation = true;

    /// <summary>
    /// True only when sight-seeing mode is on and the camera has been idle longer than m_timeDelay,
    /// which is when UpdateSightSeeingMode actually drives the rotation.
    /// </summary>
    public bool sightSeeingCamRunning { get { return m_sightSeeingModeActive && m_sightSeeingModeRuntime.m_timeSinceLastInteraction > m_sightSeeingModeData.m_timeDelay; } }

    /// <summary>
    /// When false, CameraUpdate stops clamping and positioning: the camera stays where it is, turns
    /// toward the target and lets the orbit offset ease back to identity.
    /// </summary>
    public bool updateLocation { set { m_updateLocation = value; } }

    [Group("FOV")]
    public float m_fov = 60f;
    public Transform m_target;
    float m_distance;
    Quaternion m_rotationAroundTarget;
    Vector3 m_lookVector;
    Quaternion m_smoothedLookQuat;
    Quaternion m_inverseSmoothedLookQuat;
    Quaternion m_localSpaceInverseRotation;

    bool m_tweening;
    Quaternion m_startRotationAroundTarget;
    Quaternion m_finalRotationAroundTarget;
    float m_startDistance;
    float m_finalDistance;
    float m_tweenTimer;

    bool m_interactionEnabled = true;
    Vector2 m_visibleRange = Vector2.zero;

    float m_verticalFacingScale = 1f;
    float m_targetVerticalFacingScale = 1f;

    /// <summary>
    /// The getter reports the current eased value, but the setter only sets the goal, and
    /// CameraUpdate closes 5% of the gap per update. The value scales the vertical part of the
    /// target's forward vector, so 0 keeps the look direction level.
    /// </summary>
    public float verticalFacingScale { get { return m_verticalFacingScale; } set { m_targetVerticalFacingScale = value; } }

    [HideInInspector]
    public float m_evadeBlend;
    [HideInInspector]
    public Vector2 m_evadeDirection = Vector3.up;
    public float m_evadeDistanceChange;
    public float m_evadeFovMultiplier = 1f;
    public float m_evadeVerticalOffsetScale = 1f;

    public Vector3 lookVector { get { return m_lookVector; } }

    public override void SetTarget(Transform newTarget)
    {
        m_target = newTarget;
    }

    /// <summary>
    /// Returns the current camera if it is a RailCam. During a BlenderCam transition it returns
    /// whichever blended camera is a RailCam, checking m_camera1 first. Otherwise it returns null.
    /// </summary>
    public static RailCam GetActiveInstance()
    {
        CameraBase curCam = CameraManager.Instance.GetCurrentCamera();
        if (curCam is RailCam)
        {
            return curCam as RailCam;
        }
        else if (curCam is BlenderCam)
        {
            BlenderCam bl = curCam as BlenderCam;
            if (bl.m_camera1 is RailCam)
            {
                return bl.m_camera1 as RailCam;
            }
            if (bl.m_camera2 is RailCam)
            {
                return bl.m_camera2 as RailCam;
            }
        }
        return null;
    }

    public override void CameraMakeActive()
    {
        // Clears any evade effect so a newly activated camera starts at its plain distance and
        // FOV.
        m_evadeBlend = 0f;
        m_evadeDirection = Vector3.up;
        SetCameraPositionAndRotation(transform.position, transform.rotation, CameraBlendMode.Set);
        currentFOV = endFOV = m_fov;
    }

    /// <summary>
    /// Turns the orbit so the camera looks from the target toward position. The world direction is
    /// carried into the smoothed look frame by the inverse look rotation, because
    /// m_rotationAroundTarget is applied after m_smoothedLookQuat.
    /// </summary>
    public void LookAt(Vector3 position, float desiredDistance = -1f, float tweenDuration = 0.3f)
    {
        m_tweenDuration = tweenDuration;
        m_finalDistance = desiredDistance;

        Vector3 direction = position - m_target.position;
        direction.Normalize();

        Quaternion desiredRotation = m_inverseSmoothedLookQuat * Quaternion.LookRotation( direction );

        SetRotationAroundTarget( desiredRotation, desiredDistance, tweenDuration );
    }

    /// <summary>
    /// Snaps instead of tweening: restores the initial orbit and distance and rebuilds the look
    /// rotation straight from the target's forward vector, skipping the usual smoothing.
    /// </summary>
    public void Reset()
    {
        ResetRotationAroundTarget();

        m_lookVector = Vector3.forward;
        if (m_target != null)
        {
            Vector3 lookForward = m_target.forward;
            lookForward.y *= m_verticalFacingScale;

            // A target facing straight up or down with the scale at 0 leaves a zero vector that
            // cannot be normalized, so the forward default is kept.
            if (lookForward.sqrMagnitude > 0.000001f)
            {
                m_lookVector = lookForward.normalized;
            }
        }

        m_smoothedLookQuat = Quaternion.LookRotation(m_lookVector);
        m_inverseSmoothedLookQuat = Quaternion.Inverse(m_smoothedLookQuat);
        transform.rotation = m_smoothedLookQuat * m_rotationAroundTarget;
    }

    /// <summary>
    /// Restores the initial elevation, azimuth and distance and cancels any tween. It logs an error
    /// if clamping moves the initial angles by more than 0.01 degrees, meaning they lie outside the
    /// window.
    /// </summary>
    public void ResetRotationAroundTarget()
    {
        m_rotationAroundTarget = Quaternion.Euler(m_initialElevation, m_initialAzimuth, 0f);
        m_distance = m_initialDistance;

        Quaternion prevRotation = m_rotationAroundTarget;
        ClampRotationAroundTarget();

        if (Mathf.Abs(Quaternion.Angle(m_rotationAroundTarget, prevRotation)) > 0.01f)
        {
            Starship.LogError("RailCam : Intial Aziuth or Elevation are outside of the defined range!");
        }

        m_tweening = false;

    }

    public override void OnAwake()
    {
        // The look state is seeded even though the object starts inactive, so LookAt and
        // IsWorldPositionViewable have valid rotations before the first update.
        gameObject.SetActive(false);
        cameraName = "RailCam";
        m_interactionEnabled = true;

        m_distance = m_initialDistance;

        m_lookVector = Vector3.forward;
        m_smoothedLookQuat = Quaternion.LookRotation(m_lookVector);
        m_inverseSmoothedLookQuat = Quaternion.Inverse(m_smoothedLookQuat);
        m_localSpaceInverseRotation = m_inverseSmoothedLookQuat * Quaternion.Euler(m_elevationCentre, m_azimuthCentre, 0f);

        m_rotationAroundTarget = Quaternion.Euler(m_initialElevation, m_initialAzimuth, 0f);

        //record intial elev/azim to provide error checking
        Quaternion prevRotation = m_rotationAroundTarget;
        ClampRotationAroundTarget();

        if (Mathf.Abs(Quaternion.Angle(m_rotationAroundTarget, prevRotation)) > 0.01f)
        {
            Starship.LogError("RailCam : Intial Aziuth or Elevation are outside of the defined range!");
        }
    }


    public override void CameraUpdate()
    {
        // Same zero-length guard as in Reset: the previous look vector stays when the scaled
        // forward vanishes.
        if (m_target != null)
        {
            Vector3 lookForward = m_target.forward;
            lookForward.y *= m_verticalFacingScale;

            if (lookForward.sqrMagnitude > 0.000001f)
            {
                m_lookVector = lookForward.normalized;
            }
        }

        if (m_tweening)
        {
            m_tweenTimer -= TimingManager.gameDeltaTime;

            if (m_tweenTimer >= 0f)
            {
                // Progress through the tween, shaped by m_tweenCurve; with a 0.3 s duration and
                // 0.15 s left, the curve is evaluated at 0.5.
                float blend = m_tweenCurve.Evaluate((m_tweenDuration - m_tweenTimer) / m_tweenDuration);
                m_rotationAroundTarget = Quaternion.Slerp(m_startRotationAroundTarget, m_finalRotationAroundTarget, blend);
                m_distance = Mathf.Lerp(m_startDistance, m_finalDistance, blend);
            }
            else
            {
                // Once the timer passes zero the end values are applied exactly, so the tween
                // always lands on its goal.
                m_tweening = false;
                m_rotationAroundTarget = m_finalRotationAroundTarget;
                m_distance = m_finalDistance;
            }
        }

        if (m_sightSeeingModeActive)
        {
            UpdateSightSeeingMode();
        }

        if(m_updateLocation)
        {
            // Drag and sight-seeing changes are applied unclamped and limited here, before the
            // rotation is used.
            ClampRotationAroundTarget();

            if(m_lookVector.sqrMagnitude > 0.01f)
            {
                // Eases 10% toward the target's facing on each update, so a sudden turn of the
                // target swings the camera gradually.
                m_smoothedLookQuat = Quaternion.Slerp(m_smoothedLookQuat, Quaternion.LookRotation(m_lookVector), 0.1f);   
            }
        }
        else
        {
            // m_target is read here without a null check, so a target must be set whenever
            // location updates are off.
            m_smoothedLookQuat = Quaternion.Slerp(m_smoothedLookQuat, Quaternion.LookRotation((m_target.position - transform.position).normalized), 0.1f);
            m_rotationAroundTarget = Quaternion.Slerp(m_rotationAroundTarget, Quaternion.identity, 0.1f);
        }

        m_inverseSmoothedLookQuat = Quaternion.Inverse(m_smoothedLookQuat);

        transform.rotation = m_smoothedLookQuat * m_rotationAroundTarget;

        // caclulate the totalFov of the camera
        float horzSpan = m_fov * Screen.width/Screen.height;
        // The horizontal span approximates horizontal FOV as vertical FOV times aspect ratio. With
        // fov 60 at 16:9 the span is about 106.7, so x = (180 + 106.7) / 2 ≈ 143.3 and y = (160 +
        // 60) / 2 = 110 degrees either side of the window centre.
        m_visibleRange.x = ( m_azimuthRange + horzSpan ) * 0.5f;        
        m_visibleRange.y = ( m_elevationRange + m_fov ) * 0.5f; 

        // Maps world directions into a frame whose forward is the centre of the orbit window;
        // IsWorldPositionViewable relies on it.
        m_localSpaceInverseRotation = m_inverseSmoothedLookQuat * Quaternion.Euler(m_elevationCentre, m_azimuthCentre, 0f);

        if(m_target && m_updateLocation)
        {
            Vector3 centre = m_target.position;

            float distance = m_distance;
            float verticalScale = m_verticalOffsetScale;

            // With m_evadeBlend 0.5, m_evadeDirection.y 1 and m_evadeVerticalOffsetScale 0,
            // evadeScale is 0.5 and the vertical offset is halved. A sideways evade (y 0) leaves
            // the offset unchanged.
            if (m_evadeBlend > 0f)
            {
                distance += m_evadeDistanceChange * m_evadeBlend;

                float evadeScale = m_evadeBlend * Mathf.Abs(m_evadeDirection.y);

                verticalScale *= (1f - evadeScale + evadeScale * m_evadeVerticalOffsetScale);
            }

            // Steps back from the target along the camera's own forward by distance, then lifts by
            // m_distance times the scale, so the lift ignores the evade distance change.
            Vector3 position = centre 
                - (transform.forward) * distance
                + Vector3.up * m_distance * verticalScale;

            transform.position = position;
        }

        SetCameraPositionAndRotation(transform.position, transform.rotation, CameraBlendMode.Set);

        float endFOV = m_fov;

        // Blends FOV toward m_evadeFovMultiplier by the evade amount; blend 1 with multiplier 1.2
        // turns 60 into 72.
        if (m_evadeBlend > 0f)
        {
            endFOV *= (1f - m_evadeBlend + m_evadeBlend * m_evadeFovMultiplier);
        }

        currentFOV = this.endFOV = endFOV;

        m_verticalFacingScale = Mathf.Lerp(m_verticalFacingScale, m_targetVerticalFacingScale, 0.05f);

        base.CameraUpdate();
    }

    void UpdateSightSeeingMode()
    {
        if(!m_sightSeeingModeActive)
        {
            return;
        }

        Vector3 rotationEuler = m_rotationAroundTarget.eulerAngles;

        float elev = rotationEuler.x;
        float azim = rotationEuler.y;

        m_sightSeeingModeRuntime.m_timeSinceLastInteraction += TimingManager.gameDeltaTime;
        // Until the delay passes, the current elevation is recorded so the oscillation later
        // starts from the user's last pose.
        if(m_sightSeeingModeRuntime.m_timeSinceLastInteraction < m_sightSeeingModeData.m_timeDelay)
        {
            m_sightSeeingModeRuntime.m_oscillationCentreElevation = elev;
            return;
        }

        // One full turn per m_rotateDuration seconds; the default 20 s gives 18 degrees per
        // second.
        if(m_sightSeeingModeData.m_rotateLeft)
        {
            azim -= TimingManager.gameDeltaTime * (360f / m_sightSeeingModeData.m_rotateDuration);
        }
        else
        {
            azim += TimingManager.gameDeltaTime * (360f / m_sightSeeingModeData.m_rotateDuration);
        }

        // Time since auto-orbit began, wrapped into one period, so the sine makes one up-down
        // cycle every m_oscillationDuration seconds, swinging m_oscillationDistanceDegrees each
        // way.
        float t = m_sightSeeingModeRuntime.m_timeSinceLastInteraction - m_sightSeeingModeData.m_timeDelay;
        t %= m_sightSeeingModeData.m_oscillationDuration;

        float angle = Mathf.Sin((t / m_sightSeeingModeData.m_oscillationDuration) * Mathf.PI * 2f);

        // The swing centre and the distance each drift 1% per update toward the configured values,
        // easing away from the user's last pose.
        m_sightSeeingModeRuntime.m_oscillationCentreElevation = Mathf.LerpAngle(m_sightSeeingModeRuntime.m_oscillationCentreElevation, m_sightSeeingModeData.m_oscillationCentreDegrees, 0.01f);

        elev = m_sightSeeingModeRuntime.m_oscillationCentreElevation + angle * m_sightSeeingModeData.m_oscillationDistanceDegrees;

        m_distance = Mathf.Lerp(m_distance, m_sightSeeingModeData.m_distance, 0.01f);

        // Left unclamped here; CameraUpdate clamps it afterwards when location updates are on.
        m_rotationAroundTarget = Quaternion.Euler(elev, azim, 0f);
    }

    /// <summary>
    /// Keeps the orbit within the centre ± half range on each axis. Euler angles arrive in 0–360,
    /// so offsets from the centre are wrapped to [-180, 180) before clamping. With centre 0 and
    /// azimuth range 180, a yaw of 200 becomes -160 and is clamped to -90, while a pitch of 350
    /// becomes -10 and stays. Roll is dropped.
    /// </summary>
    void ClampRotationAroundTarget()
    {
        Vector3 rotationEuler = m_rotationAroundTarget.eulerAngles;

        float elev = rotationEuler.x;
        float azim = rotationEuler.y;

        elev -= m_elevationCentre;
        azim -= m_azimuthCentre;

        if(elev >= 180)
        {elev -= 360;}
        else if(elev < -180)
        {elev += 360;}

        if(azim >= 180)
        {azim -= 360;}
        else if(azim < -180)
        {azim += 360;}

        elev = Mathf.Clamp(elev, -( m_elevationRange * 0.5f), +( m_elevationRange * 0.5f));
        azim = Mathf.Clamp(azim, -( m_azimuthRange * 0.5f ), +( m_azimuthRange * 0.5f ) );

        m_rotationAroundTarget = Quaternion.Euler(elev + m_elevationCentre, azim + m_azimuthCentre, 0f);
    }

    /// <summary>
    /// A tap only restarts the idle timer, which holds off sight-seeing mode for another
    /// m_timeDelay.
    /// </summary>
    void OnTap(TapGesture gesture)
    {
        if(!m_interactionEnabled)
        {
            return;
        }

        m_sightSeeingModeRuntime.m_timeSinceLastInteraction = 0f;
    }

    void OnPinch(PinchGesture gesture)
    {
        if(!m_interactionEnabled)
        {
            return;
        }

        m_sightSeeingModeRuntime.m_timeSinceLastInteraction = 0f;

        // The zoom step scales with the pinch change relative to the finger gap: Delta 20 over Gap
        // 200 at speed 3 moves 0.3 units, then clamps to [m_minDistance, m_maxDistance].
        m_distance -= ( ( gesture.Delta / gesture.Gap ) * m_distanceSpeed );
        m_distance = Mathf.Clamp(m_distance, m_minDistance, m_maxDistance);

        // Both tween ends take the pinched value so the running tween does not interpolate the
        // pinch away.
        if(m_tweening)
        {
            m_startDistance = m_distance;
            m_finalDistance = m_distance;
        }
    }

    void OnDrag(DragGesture gesture)
    {
        if(!m_interactionEnabled)
        {
            return;
        }

        m_sightSeeingModeRuntime.m_timeSinceLastInteraction = 0f;

        // Drags are ignored while a tween runs. Vertical movement inverts into pitch and
        // horizontal movement becomes yaw, times m_dragSpeed, so 10 units at 0.2 give a 2 degree
        // turn.
        if (!m_tweening)
        {
            Vector3 rotationEuler = m_rotationAroundTarget.eulerAngles;

            rotationEuler.x += -gesture.DeltaMove.y * m_dragSpeed;
            rotationEuler.y += gesture.DeltaMove.x * m_dragSpeed;

            rotationEuler.z = 0f;

            m_rotationAroundTarget = Quaternion.Euler(rotationEuler);
        }
    }

    public float m_tweenDuration = 0.3f;

    /// <summary>
    /// Starts a tween from the current orbit and distance, and a negative desiredDistance keeps the
    /// present distance. CameraUpdate advances the tween, and drags are ignored until it ends.
    /// </summary>
    public void SetRotationAroundTarget(Quaternion desiredRotation, float desiredDistance = -1f, float tweenDuration = 0.3f)
    {
        m_startRotationAroundTarget = m_rotationAroundTarget;
        m_finalRotationAroundTarget = desiredRotation;
        m_startDistance = m_distance;

        if (desiredDistance < 0f)
        {
            m_finalDistance = m_distance;
        }
        else
        {
            m_finalDistance = desiredDistance;
        }

        m_tweenDuration = tweenDuration;

        m_tweenTimer = tweenDuration;
        m_tweening = true;
    }

    public void DisableInteraction()
    {
        m_interactionEnabled = false;
    }

    public void EnableInteraction()
    {
        m_interactionEnabled = true;
    }

    /// <summary>
    /// Expresses the camera-to-worldPos direction in the window frame, converts its Euler angles to
    /// signed degrees, then compares yaw to m_visibleRange.x and pitch to m_visibleRange.y from the
    /// last CameraUpdate.
    /// </summary>
    public bool IsWorldPositionViewable(Vector3 worldPos)
    {
        Vector3 viewVector = (m_localSpaceInverseRotation * (worldPos - transform.position).normalized);
        Quaternion viewRotation = Quaternion.LookRotation(viewVector, Vector3.up);

        Vector3 euler = viewRotation.eulerAngles;

        if (euler.x < -180f) euler.x += 360f;
        else if (euler.x > +180f) euler.x -= 360f;

        if (euler.y < -180f) euler.y += 360f;
        if (euler.y > +180f) euler.y -= 360f;

        if(Mathf.Abs(euler.y) > m_visibleRange.x)
        {
            return false;
        }

        if(Mathf.Abs(euler.x) > m_visibleRange.y)
        {
            return false;
        }

        return true;
    }

    public AnimationCurve m_tweenCurve;
}
