/*
 * Slides the camera along a spline to the point nearest a spot just past the target and aims it at
 * that spot. It also sets a field of view that narrows as the target moves away. SetNewSpline
 * swaps the path and works out from the camera's current facing whether the view is turned half
 * around. The two Rotate methods flip that same choice.
 */
using UnityEngine;

public class ArenaCam : CameraBase
{
    [GroupAttribute("Camera Target")]
    public Transform target;

    [GroupAttribute("Spline")]
    public Spline CurrentSpline;
    [GroupAttribute("Spline")]
    public bool Direction = false;
    [GroupAttribute("Spline")]
    public float TargetOffset;

    [GroupAttribute("Spline")]
    public WrapMode wMode = WrapMode.Clamp;
    [GroupAttribute("Spline")]
    private int Iterations = 5;

    [GroupAttribute("FOV")]
    public float maxFOV = 60;
    [GroupAttribute("FOV")]
    public float minFOV = 20;
    [GroupAttribute("FOV")]
    public float fovMaxScale = 40;
    [GroupAttribute("FOV")]
    public float fovMinScale = 5; 

    /// <summary>
    /// Sets the Camera component's field of view straight away, apart from the endFOV that each
    /// update computes.
    /// </summary>
    public override void CameraMakeActive()
    {
        GetComponent<Camera>().fieldOfView = maxFOV;
    }

    public override void SetTarget(Transform newTarget)
    {
        target = newTarget;
    }

    public void SetNewSpline(Spline spline)
    {
        CurrentSpline = spline;
        //set direction
	    float currentPoint = SplineHelpers.WrapValue(spline.GetClosestPointParam(transform.position, 5), 0,1, WrapMode.Clamp);
        Quaternion lookAtrotation = spline.GetOrientationOnSpline(currentPoint);
	    // The camera faces against the spline orientation when its forward points away from the
	    // spline's forward.
	    Direction = (Vector3.Dot(transform.forward, lookAtrotation * Vector3.forward) < 0);
    }

    public Spline GetCurrentSpline()
    {
        return CurrentSpline;
    }

    public override bool AlignPlayerToMovementDirection()
    {
        return true;
    }

    /// <summary>
    /// Both rotate methods toggle Direction in the same way, so either one reverses the current
    /// choice and returns the new value.
    /// </summary>
    public bool RotateClockwise()
    {
        Direction = !Direction;
        return Direction;
    }

    public bool RotateAntiClockwise()
    {
        Direction = !Direction;
        return Direction;
    }

	/// <summary>
	/// Uses the closest spline parameter to the aim point, so the camera follows the target along
	/// the path. For the field of view, the distance is clamped to fovMinScale..fovMaxScale and
	/// endFOV becomes atan(minFOV / distance) times 57, close to degrees. With the defaults, a
	/// distance of 5 gives about 76, 20 gives about 45 and 40 gives about 26.
	/// </summary>
	public override void CameraUpdate ()
    {
        if (target == null || CurrentSpline == null)
                return;

        Vector3 FT = target.transform.position - transform.position;
        FT.y = 0;
            float distanceToTarget = Vector3.Distance(target.transform.position, transform.position);
        // Flattened direction divided by the 3D distance, so its length falls below 1 when the
        // target is higher or lower than the camera.
        FT = FT * (1 / distanceToTarget);
        Vector3 targetPos = target.position + FT * TargetOffset;
        
        float currentPoint = SplineHelpers.WrapValue(CurrentSpline.GetClosestPointParam(targetPos, Iterations),0,1,wMode);
        Vector3 FinalPos = CurrentSpline.GetPositionOnSpline(currentPoint);
        
        Vector3 pos = FinalPos; 

        Quaternion Orientation = Quaternion.LookRotation(targetPos - FinalPos);
        Vector3 RotateAmt = Orientation.eulerAngles;
        RotateAmt.z = 0;
        // Direction adds 180 to the yaw, turning the view to face away from the aim point while
        // the spline position stays the same.
        if(Direction)
        {
            RotateAmt.y += 180;
        }
        Orientation.eulerAngles = RotateAmt;
        SetCameraPositionAndRotation(pos, Orientation, CameraBlendMode.Blend);
        
        //FOV
        distanceToTarget = Mathf.Clamp(distanceToTarget, fovMinScale, fovMaxScale);
        // Tan(A) = O/A
        endFOV = Mathf.Atan(minFOV / distanceToTarget) * 57; // approx 57 degree per radian

        base.CameraUpdate();
    }

    


    public override void OnStart()
    {
        gameObject.SetActive(false);
        cameraName = "ArenaCam";
    }
}
