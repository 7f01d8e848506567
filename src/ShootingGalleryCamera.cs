/*
 * Positions a camera by blending between two splines: a main one, and a cover one used while in
 * cover or aim-zoomed. Each frame CameraUpdate eases a blend weight toward 1 or 0 and eases the
 * pan values toward their targets. UpdateSplines then finds the parameter on each spline closest
 * to a ray from the target, lags the parameters and rotations, mixes the two splines by the blend
 * weight, and adds pan rotation and a vertical offset. SetSplines and CameraMakeActive snap every
 * filtered value with CameraBlendMode.Set, while per-frame updates use Blend. Nothing moves unless
 * the target and both splines are set.
 */
using UnityEngine;

public class ShootingGalleryCamera : CameraBase {

    [Group("Camera Target")]
    public Transform m_target;

    [Group("Splines"), Hovertip("spline to use when not in cover")]
    public Spline m_mainSpline;
    [Group("Splines"), Hovertip("spline to use when in cover")]
    public Spline m_coverSpline;
    [Group("Splines"), Hovertip("How we handle wraps on the splines")]
    public WrapMode m_wrapMode = WrapMode.Clamp;

    [Group("Camera Target"), Hovertip("ray direction from target - used to find closest point on splines.")]
    private Vector3 m_closestPointRayDirection = Vector3.forward;
    /// <summary>
    /// SetTarget resets this to zero so the next update normally sees movement and runs a fresh
    /// search.
    /// </summary>
    private Vector3 m_lastTargetPos = Vector3.zero;

    // state of cover
    private float m_splineBlend = 0.0f;
    /// <summary>
    /// SmoothDamp velocity for m_splineBlend; zeroed whenever cover or zoom flips, so each new ease
    /// starts from rest.
    /// </summary>
    private float m_blendChangeVel = 0.0f;
    private bool m_inCover = false;
    private bool m_aimZoom = false;

    // filtered values of splines
    private float m_mainSplineTargetParam;
    /// <summary>
    /// Smoothed parameter that trails m_mainSplineTargetParam; the cover pair below works the same
    /// way.
    /// </summary>
    private float m_mainSplineParam;
    private float m_coverSplineTargetParam;
    private float m_coverSplineParam;
    private Vector3 m_coverSplinePos;
    private Vector3 m_mainSplinePos;
    private Quaternion m_mainSplineTargetRotation;
    private Quaternion m_coverSplineTargetRotation;
    private Quaternion m_mainSplineRotation;
    private Quaternion m_coverSplineRotation;

    /// <summary>
    /// Upward offset added to the camera position; only ShieldZoom sets it.
    /// </summary>
    private float m_zOffset;

    /// <summary>
    /// Stays true while the windowed search keeps moving the parameter, so searches continue after
    /// the target stops until the change drops to 0.001 or less.
    /// </summary>
    private bool m_doFullUpdate = false;
    /// <summary>
    /// Half-width of the windowed search in parameter units, 1/Length; a spline of length 20 gives
    /// 0.05.
    /// </summary>
    private float m_mainSplineSearchDist = 1.0f;
    private float m_coverSplineSearchDist = 1.0f;
    /// <summary>
    /// SmoothDamp time for the blend while aim-zoomed; the aimZoom setter picks 0.1 or 0.5, and
    /// ShieldZoom can override it.
    /// </summary>
    private float m_aimZoomBlendRate = 0.1f;

    // panning pseudo input when zooming
    [Group("Camera Panning"), Hovertip("amount to pan camera horizontally when aiming a mortar.")]
    public float m_panHorizontalDegrees = 10f;
    [Group("Camera Panning"), Hovertip("amount to pan camera vertically when aiming a mortar.")]
    public float m_panVerticalDegrees = 10f;
    /// <summary>
    /// Scales vertical pan into a vertical offset; with -0.6, a full pan of 1 lowers the camera by
    /// 0.6.
    /// </summary>
    public float m_panningZScale = -0.6f;

    private Vector2 m_normalisedPanning = Vector2.zero;
    private Vector2 m_normalisedPanningTarget = Vector2.zero;
    private float m_panChangeVelX = 0f;
    private float m_panChangeVelY = 0f;
    /// <summary>
    /// SmoothDamp time for panning; a value of 0 makes the pan move almost at once.
    /// </summary>
    private float m_panTargetDuration = 0f;

    /// <summary>
    /// Per-second fraction of the previous camera position kept; at 60 fps, 0.01 keeps about 0.926
    /// of it each frame.
    /// </summary>
    public float m_targetLag = 0.01f;

    /// <summary>
    /// Acts only on a real change and restarts the blend velocity from zero.
    /// </summary>
    public bool inCover {
        set {
            if (value != m_inCover) {
                m_inCover = value;
                m_blendChangeVel = 0.0f;
            }
        }
        get {
            return m_inCover;
        }
    }

    public bool aimZoom {
        set {
            if (value != m_aimZoom) {
                m_aimZoom = value;
                m_blendChangeVel = 0.0f;
                m_aimZoomBlendRate = m_aimZoom ? 0.1f : 0.5f;
            }
        }
        get {
            return m_aimZoom;
        }
    }

    /// <summary>
    /// The property must be set first, because its setter overwrites m_aimZoomBlendRate, which is
    /// replaced here afterwards.
    /// </summary>
    public void ShieldZoom(bool setZoom, float blendRate, float zOffset) {

        aimZoom = setZoom;
        m_aimZoomBlendRate = blendRate;
        m_zOffset = zOffset;
    }

    /// <summary>
    /// Returns the current camera if it is this type, or the first matching camera inside a
    /// BlenderCam (m_camera1 before m_camera2), otherwise null.
    /// </summary>
    public static ShootingGalleryCamera GetActiveInstance() {
        CameraBase camera = Singleton<CameraManager>.Instance.GetCurrentCamera();
        if (camera is ShootingGalleryCamera) {
            return camera as ShootingGalleryCamera;
        }

        if (camera is BlenderCam) {
            BlenderCam blenderCam = camera as BlenderCam;
            if (blenderCam.m_camera1 is ShootingGalleryCamera) {
                return blenderCam.m_camera1 as ShootingGalleryCamera;
            }

            if (blenderCam.m_camera2 is ShootingGalleryCamera) {
                return blenderCam.m_camera2 as ShootingGalleryCamera;
            }

        }
        return null;
    }

    public override void CameraMakeActive()
    {
        // Snaps the blend to the end that matches the current state, so activating the camera does
        // not ease in.
        m_splineBlend = (m_inCover | m_aimZoom) ? 1.0f : 0.0f;
        m_blendChangeVel = 0f;
        m_normalisedPanning.x = 0.0f;
        m_normalisedPanning.y = 0.0f;

        SetSplines(m_mainSpline, m_coverSpline);
        UpdateSplines(CameraBlendMode.Set);
    }

    public override void SetTarget(Transform newTarget)
    {
        m_target = newTarget;

        m_lastTargetPos = Vector3.zero;
    }

    public void SetSplines(Spline mainSpline, Spline coverSpline) {
        m_mainSpline = mainSpline;
        m_coverSpline = coverSpline;

        if ( m_mainSpline ) {
            m_mainSplineSearchDist = 1.0f / m_mainSpline.Length;
        }
        if ( m_coverSpline ) {
            m_coverSplineSearchDist = 1.0f / m_coverSpline.Length;
        }

        UpdateSplines(CameraBlendMode.Set);
    }

    public void SetClosestPointRayDirection(Vector3 direction) {
        m_closestPointRayDirection = direction;
    }

    public override void CameraUpdate()
    {
        // Easing toward the cover spline takes 0.75 in cover, or m_aimZoomBlendRate when zoomed;
        // easing back to the main spline takes 0.5.
        if ((m_inCover | m_aimZoom) && m_splineBlend < 1.0f) {

            float blendRate = (m_aimZoom) ? m_aimZoomBlendRate : 0.75f;
            m_splineBlend = Mathf.SmoothDamp(m_splineBlend, 1.0f, ref m_blendChangeVel, blendRate);

        } else if (!(m_inCover | m_aimZoom) && m_splineBlend > 0.0f ){

            float blendRate = (m_aimZoom) ? m_aimZoomBlendRate : 0.5f;
            m_splineBlend = Mathf.SmoothDamp(m_splineBlend, 0.0f, ref m_blendChangeVel, blendRate);
        }

        m_normalisedPanning.x = Mathf.SmoothDamp(m_normalisedPanning.x, m_normalisedPanningTarget.x, ref m_panChangeVelX, m_panTargetDuration);
        m_normalisedPanning.y = Mathf.SmoothDamp(m_normalisedPanning.y, m_normalisedPanningTarget.y, ref m_panChangeVelY, m_panTargetDuration);

        // Keeps the pan within the range of one full pan step in either direction, even if
        // SmoothDamp overshoots.
        m_normalisedPanning.x = Mathf.Clamp(m_normalisedPanning.x, -1.0f, 1.0f);
        m_normalisedPanning.y = Mathf.Clamp(m_normalisedPanning.y, -1.0f, 1.0f);

        UpdateSplines(CameraBlendMode.Blend);

        base.CameraUpdate();
    }

    public void SetNormalisedPanning(float normPanX, float normPanY, float targetDuration) {
        m_normalisedPanningTarget.x = Mathf.Clamp(normPanX, -1.0f, 1.0f);
        m_normalisedPanningTarget.y = Mathf.Clamp(normPanY, -1.0f, 1.0f);
        m_panTargetDuration = targetDuration;
    }

    private void UpdateSplines(CameraBlendMode blend) {
        if ( m_target == null || m_mainSpline == null || m_coverSpline == null ) {
            return;
        }

        // A squared distance of 1e-6 means the target has moved about 0.001 units.
        Vector3 targetLength = m_target.position - m_lastTargetPos;
        if ( targetLength.sqrMagnitude > 0.000001f ) {
            m_doFullUpdate = true;
        } else if ( blend == CameraBlendMode.Set ) {
            m_doFullUpdate = true;
        }

        m_lastTargetPos = m_target.position;

        Ray closestPointRay = new Ray(m_target.position, m_closestPointRayDirection);

        if (m_doFullUpdate) {
	            m_doFullUpdate = false;
            if ( blend == CameraBlendMode.Set ) {
                // Set searches the whole 0..1 range and snaps both the smoothed and target
                // parameters to the result.
                m_mainSplineParam = m_mainSplineTargetParam = m_mainSpline.GetClosestPointParamToRay(closestPointRay, 2, 0f, 1f, 0.01f, 0.01f);
            } else {
		float oldSplineTargetParam = m_mainSplineTargetParam;
		float splineSearchDist = m_mainSplineSearchDist/4.0f;
                // Blend searches only ±m_mainSplineSearchDist around the last result, clamped to
                // 0..1, with a step of a quarter of that width; for example 0.45..0.55 with step
                // 0.0125 around 0.5.
                m_mainSplineTargetParam = m_mainSpline.GetClosestPointParamToRay(closestPointRay, 2, Mathf.Max(0f, m_mainSplineTargetParam-m_mainSplineSearchDist), Mathf.Min(1f, m_mainSplineTargetParam+m_mainSplineSearchDist), splineSearchDist, 0.05f);
		// A change larger than 0.001 requests another search next frame, so the window can follow
		// the target.
		if (Mathf.Abs(m_mainSplineTargetParam-oldSplineTargetParam) > 0.001f) {
			m_doFullUpdate = true;
		}
            }

            if ( blend == CameraBlendMode.Set ) {
                m_coverSplineParam = m_coverSplineTargetParam = m_coverSpline.GetClosestPointParamToRay(closestPointRay, 2, 0f, 1f, 0.01f, 0.01f);
            } else {
		float oldSplineTargetParam = m_coverSplineTargetParam;
		float splineSearchDist = m_coverSplineSearchDist/4.0f;
                // The same windowed search as for the main spline, using the cover spline's own
                // search width.
                m_coverSplineTargetParam = m_coverSpline.GetClosestPointParamToRay(closestPointRay, 2, Mathf.Max(0f, m_coverSplineTargetParam-m_coverSplineSearchDist), Mathf.Min(1f, m_coverSplineTargetParam+m_coverSplineSearchDist), splineSearchDist, 0.05f);
		if (Mathf.Abs(m_coverSplineTargetParam-oldSplineTargetParam) > 0.001f) {
			m_doFullUpdate = true;
		}
            }
        }

        float positionalLag = 0.2f;
        float rotationalLag = 0.8f;

        // if we want speed independence, should account for game time
        const float baseFramerate = 60.0f; // this is the reference these lag values were chosen at
        // Rescales the lag chosen at 60 fps to the real frame time; at 30 fps the exponent is 2,
        // so 0.2 becomes 1 - 0.8² = 0.36.
        float positionalLag2 = 1.0f - Mathf.Pow(1.0f - positionalLag, (float)TimingManager.gameDeltaTime / (1.0f/baseFramerate));
        float rotationalLag2 = 1.0f - Mathf.Pow(1.0f - rotationalLag, (float)TimingManager.gameDeltaTime / (1.0f/baseFramerate));

        // Lerp from target to old with weight positionalLag2, so about 20% of the old parameter is
        // kept each 60 fps frame.
        m_mainSplineParam = Mathf.Lerp(m_mainSplineTargetParam, m_mainSplineParam, positionalLag2);
        m_mainSplinePos = m_mainSpline.GetPositionOnSpline(m_mainSplineParam);
        m_mainSpline.rotationMode = Spline.RotationMode.Node; // make sure we don't mess with the spline, as it might not be intended for this
        m_mainSplineTargetRotation = m_mainSpline.GetOrientationOnSpline(m_mainSplineParam);

        m_coverSplineParam = Mathf.Lerp(m_coverSplineTargetParam, m_coverSplineParam, positionalLag2);
        m_coverSplinePos = m_coverSpline.GetPositionOnSpline(m_coverSplineParam);
        m_coverSpline.rotationMode = Spline.RotationMode.Node; // make sure we don't mess with the spline, as it might not be intended for this
        m_coverSplineTargetRotation = m_coverSpline.GetOrientationOnSpline(m_coverSplineParam);

        // Set snaps the rotations; Blend moves about 80% of the way toward the target rotation per
        // 60 fps frame.
        if ( blend == CameraBlendMode.Set ) {
            m_mainSplineRotation = m_mainSplineTargetRotation;
        } else {
            m_mainSplineRotation = Quaternion.Slerp(m_mainSplineRotation, m_mainSplineTargetRotation, rotationalLag2);
        }

        if ( blend == CameraBlendMode.Set ) {
            m_coverSplineRotation = m_coverSplineTargetRotation;
        } else {
            m_coverSplineRotation = Quaternion.Slerp(m_coverSplineRotation, m_coverSplineTargetRotation, rotationalLag2);
        }

        // A blend of 0 gives purely the main spline and 1 purely the cover spline.
        Vector3 pos = Vector3.Lerp(m_mainSplinePos, m_coverSplinePos, m_splineBlend);
        Quaternion rot = Quaternion.Slerp(m_mainSplineRotation, m_coverSplineRotation, m_splineBlend);

        // extra panning rotation for gameplay feedback
        Quaternion panningRotation = Quaternion.AngleAxis(m_normalisedPanning.x * m_panHorizontalDegrees, Vector3.up);
        // Yaw about world up, then pitch about right, premultiplied so the pan is applied on top
        // of the spline rotation; x = 0.5 with 10 degrees gives 5° of yaw.
        panningRotation *= Quaternion.AngleAxis(m_normalisedPanning.y * m_panVerticalDegrees, Vector3.right);
        rot = panningRotation * rot;

        // extra panning z offset for gameplay feedback
        float panningZ = m_normalisedPanning.y * m_panningZScale + m_zOffset;
        // Despite its name, this offset is applied along world up.
        Vector3 panningZVec = panningZ * Vector3.up;

        pos += panningZVec;

        // a little extra lag to fake the weight of the turret
        if ( blend != CameraBlendMode.Set ) {
            // Lerps toward the camera's previous position by Pow(m_targetLag, dt); skipped on Set
            // so a snap lands exactly.
            float targetLag = Mathf.Pow(m_targetLag, (float)TimingManager.gameDeltaTime);
            pos = Vector3.Lerp(pos, currentPosition, targetLag);
        }

        SetCameraPositionAndRotation( pos, rot,  blend );
    }

    public override void OnStart()
    {
        // Starts inactive until the camera system activates it.
        gameObject.SetActive(false);

        cameraName = "ShootingGalleryCamera";
    }
}
