using UnityEngine;

public class SplineCamera : CameraBase
{
    [Group("Camera Target")]
    public Transform target;

    [Group("Spline")]
    public Spline CurrentSpline;

    /// <summary>
    /// Which Way Around the spline we go
    /// </summary>
    [Group("Spline")]
    private bool Direction;

    /// <summary>
    /// The Z roation, that we apply to keeo the horizon level
    /// </summary>
    [Group("Camera Target"), Hovertip("Camera Z rotation")]
    public float CameraZRotation;

    // find closest point useing a ray, or just find the nearest spline point to the position specified
    [Group("Camera Target"), Hovertip("find clostest spline point useing a ray, or just the nearest point?")]
    public bool m_findClosestPointWithRay = false;
	
	[Group("Spline"), Hovertip("How we handle wraps on the spline")]
	public WrapMode wrapMode = WrapMode.Clamp;

    /// <summary>
    /// Number of iterations used to step along the spline to find the closest point to the target.
    /// </summary>
    [Group("Spline")]
    private int Iterations = 5;
    // increasing the iterations will make this slower, but more accurate

    /// <summary>
    /// The Distance back, at which we place our position on the spline
    /// </summary>
    [Group("Camera Target"), Hovertip("Camera Distance back from target")]
    public float CameraOffset = -2;

    /// <summary>
    /// How rigidly the _position will be enforced onto the spline
    /// </summary>
    [Group("Camera Target"), Hovertip("How rigidly we stick to the spline")]
    public float SideShiftMultiplier = 0.8f;

    [Group("Camera Target"), Hovertip("make camera look along spline, or at the target?")]
    public bool m_alignViewDirectionWithSpline = true;

    [Group("Camera Target"), Hovertip("if m_findClosestPointWithRay is true, use this ray direction")]
    public Vector3 m_closestPointRayDirection = Vector3.forward;

    // {we set up the position of the camera by finding a pont at a certain distance back from the target
    // { and then we can also try to shift the actual camera position sideways so the target ends up
    // { exactly in the center of the screen, shifting the camera position sideways, in the plane of the
    // { spline curve
    // {
    public override void CameraMakeActive()
    {
        MoveAlongSpline(CameraBlendMode.Set);
    }

    public override Spline GetSpline()
    {
        return CurrentSpline;
    }

    public void SetNewSpline(Spline spline)
    {
        CurrentSpline = spline;
        // Direction is derived from the current camera pose at the point of the spline nearest the
        // camera.
        float u = spline.GetClosestPointParam(transform.position, 5, 0, 1, 0.01f, 0.01f);
        u = SplineHelpers.WrapValue(u, 0, 1, WrapMode.Clamp);
        Quaternion quats = spline.GetOrientationOnSpline(u);
        // The camera faces against the spline orientation when its forward points away from the
        // spline's forward.
        Direction = Vector3.Dot(transform.forward, quats * Vector3.forward) < 0;
    }

    public override void SetTarget(Transform newTarget)
    {
        target = newTarget;
    }

    public void SetClosestPointRayDirection(Vector3 direction) {
        m_closestPointRayDirection = direction;
    }

    /// <summary>
    /// Both rotate calls just toggle Direction and return its new value.
    /// </summary>
    public bool RotateClockwise()
    {
        return Direction = !Direction;
    }

    public bool RotateAntiClockwise()
    {
        return Direction = !Direction;
    }

    public override void CameraUpdate()
    {
        MoveAlongSpline(CameraBlendMode.Blend);
        base.CameraUpdate();
    }

    /// <summary>
    /// find the closest spline point to where our position 
    /// is and then find the position on the spline at a defined distance back
    /// than shift out position sideways to center the target in the view
    /// </summary>
    private void MoveAlongSpline(CameraBlendMode blend)
    {
        if (target == null || CurrentSpline == null)
            return;

        Vector3 pos;
        Quaternion quats;

        if (m_alignViewDirectionWithSpline) {
            // CameraOffset is negative by default, so the sample point lies behind the target.
            Vector3 _targetPoint = target.position + target.forward * CameraOffset;

            // Find the closest spline point to that, using many iterations
            // this is the quickest way, but it doesn't give us a point exactly back along the direction of 'target.forward'
            float u;
            if (!m_findClosestPointWithRay) {
                u = CurrentSpline.GetClosestPointParam(_targetPoint, Iterations, 0, 1, 0.01f, 0.01f);
            } else {
                // Ray search gives a point along m_closestPointRayDirection instead of the plain
                // nearest point.
                u = CurrentSpline.GetClosestPointParamToRay(new Ray(_targetPoint, m_closestPointRayDirection), Iterations, 0, 1, 0.01f, 0.01f);
            }
            u = SplineHelpers.WrapValue(u, 0, 1, wrapMode);
            Vector3 _localTargetPos = CurrentSpline.GetPositionOnSpline(u);

            // Calculate how much to shift the camera sideways ( how close we 
            // want to stick to the spline path, in trade-off with how much 
            // we want the _target to stay in the center of the view)
            // the bigger this value is, the more we stick to the spline
            // the smaller this value, the more we face the _target directly
            // although the most accurate solution is to set this to 1, it is sometimes 
            // desirable to have a little lag, or a little less accuracy in favour 
            // of the target always staying in view
            Vector3 offset = (_targetPoint - _localTargetPos) * (SideShiftMultiplier);

            // The sideways shift stays horizontal, so the camera height always comes from the
            // spline.
            offset.y = 0;

            pos = _localTargetPos + offset;

            quats = CurrentSpline.GetOrientationOnSpline(u);
            Vector3 xform = quats.eulerAngles;
            // Only the spline's yaw is kept; pitch is set from CameraZRotation and roll is zeroed
            // to keep the horizon level.
            xform.x = CameraZRotation;
            xform.z = 0;
            if (Direction)
                xform.y += 180;

            quats.eulerAngles = xform;
        } else {
            float u;
            if (!m_findClosestPointWithRay) {
                u = CurrentSpline.GetClosestPointParam(target.position, Iterations, 0, 1, 0.01f, 0.01f);
            } else {
                u = CurrentSpline.GetClosestPointParamToRay(new Ray(target.position, m_closestPointRayDirection), Iterations, 0, 1, 0.01f, 0.01f);
            }
            u = SplineHelpers.WrapValue(u, 0, 1, wrapMode);
            pos = CurrentSpline.GetPositionOnSpline(u);
            CurrentSpline.rotationMode = Spline.RotationMode.Node; // mark we want the spline to control the rotation
            quats = CurrentSpline.GetOrientationOnSpline(u);
        }

        SetCameraPositionAndRotation( pos, quats,  blend );
    }

    public override void OnStart()
    {
        gameObject.SetActive(false);

        cameraName = "SplineCam";
    }
}
