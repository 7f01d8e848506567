/*
 * Moves the camera along a spline from parameter 0 towards 1 while aiming it at a point just past
 * the target, then can hand control to a follow-up camera. CameraMakeActive rewinds the parameter
 * and starts the run. Each CameraUpdate advances the parameter by a speed read from a curve. A
 * clamped run stops updating once it reaches the end.
 */
using UnityEngine;

public class AnimatedCamera : CameraBase
{
    public CameraBase finalCamera;
    [GroupAttribute("Camera Target")]
    public Transform target;

    [GroupAttribute("Spline")]
    public Spline CurrentSpline;
    [GroupAttribute("Spline")]
    public float maxVelocity = 0.1f;
    [GroupAttribute("Spline")]
    public float TargetOffset;
    [GroupAttribute("Spline")]
    public AnimationCurve velocityCurve;
    [GroupAttribute("Spline")]
    public WrapMode wrap = WrapMode.Clamp;
    float position = 0;
    float direction = 1;
    [GroupAttribute("Spline")]
    private int Iterations = 5;
    /// <summary>
    /// Gates MoveAlongSpline: nothing moves until CameraMakeActive sets it, and a clamped run
    /// clears it at the end.
    /// </summary>
    bool update;

    public bool IsActive()
    {
        return update;
    }

    public override void CameraMakeActive()
    {
        position = 0;
        direction = 1;
        MoveAlongSpline(CameraBlendMode.Set);
        update = true;
    }
    public override void CameraUpdate()
    {
        MoveAlongSpline(CameraBlendMode.Blend);
        base.CameraUpdate();
    }

    void MoveAlongSpline(CameraBlendMode blend)
    {
        if (target == null || CurrentSpline == null || !update)
            return;

        Vector3 FT = target.transform.position - transform.position;
        FT.y = 0;
        float distanceToTarget = Vector3.Distance(target.transform.position, transform.position);
        // The direction is flattened but divided by the full 3D distance, so its length drops
        // below 1 when heights differ: a target 3 units across and 4 up gives 3/5 = 0.6.
        FT = FT * (1 / distanceToTarget);
        Vector3 targetPos = target.position + FT * TargetOffset;
        float velocitySpeed = velocityCurve.Evaluate(position) * maxVelocity;
        // Example: position 0.5, curve value 1, maxVelocity 0.1 and a 0.02 s frame give 0.502; at
        // that speed a full run takes 10 s.
        float positionCheck = position + direction * velocitySpeed * TimingManager.realDeltaTime;
        position = SplineHelpers.WrapValue(positionCheck, 0, 1, wrap);
        if (wrap == WrapMode.PingPong)
        {
            if (positionCheck >= 1)
                direction = -1;
            else if (positionCheck <= 0)
                direction = 1;
        }
        // Tests the unwrapped value, so reaching the end pops this camera and pushes finalCamera
        // in every wrap mode.
        if (positionCheck >= 1)
        {
            if (finalCamera != null)
            {
                Singleton<CameraManager>.Instance.PopCamera();
                Singleton<CameraManager>.Instance.PushCamera(finalCamera);
            }
            if (wrap != WrapMode.Loop && wrap != WrapMode.PingPong)
            {
                update = false;
            }
        }

        Vector3 newpos = CurrentSpline.GetPositionOnSpline(position);
        Quaternion Orientation = Quaternion.LookRotation(targetPos - newpos);
        Vector3 RotateAmt = Orientation.eulerAngles;
        // Zeroing the z angle removes roll so the horizon stays level.
        RotateAmt.z = 0;
        Orientation.eulerAngles = RotateAmt;

        SetCameraPositionAndRotation(newpos, Orientation, CameraBlendMode.Blend);
        base.CameraUpdate();

    }

    public override void OnStart()
    {
        gameObject.SetActive(false);
        cameraName = "AnimationCam";
    }


}
