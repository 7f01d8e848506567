/*
 * Moves a camera along a list of splines while it looks at each spline's target, driven by a small
 * state machine. FadeUp blends into Orbit. Orbit waits a random time and then fades down. FadeDown
 * switches to the next spline, wrapping around, snaps there and fades up again. ExitOrbit fades
 * out into Finished, which isFinished reports to the owning scene. Each spline entry keeps its own
 * progress, and all entries are reset to 0 when the camera becomes active.
 */
using UnityEngine;


/// <summary>
/// One orbit path: the spline to follow, the transform to look at, and a progress value that
/// OrbitTreeHouse keeps wrapped into 0 to 1.
/// </summary>
[System.Serializable]
public class TreehouseCamera{
	
	public Spline 	spline;
	
	public Transform	target;
	
	public float	posOnSpline;
}

public class TreeHouseCam : CameraBase
{
    enum CameraMode
    {
        FadeUp,
        FadeDown,
        Orbit,
        ExitFadeDown,
        Finished,
    }

    CameraMode mode;

    Transform cameraTarget;
    Spline CurrentSpline;

    public TreehouseCamera[] cameraSplines;

    /// <summary>
    /// Set to -1 when the list is empty; CameraUpdate then skips the state machine and only runs
    /// the base update.
    /// </summary>
    public int splineIndex;

    /// <summary>
    /// Fraction of the spline covered per second; at 0.05 one full lap takes 20 seconds.
    /// </summary>
    public float splineVelocity = 0.05f;

    public float minTime = 10f;

    public float maxTime = 20f;

    public float fov = 45;

    /// <summary>
    /// Seconds left in Orbit before switching splines, drawn between minTime and maxTime each time
    /// FadeUp finishes.
    /// </summary>
    float remainingTime;

    public bool isFinished()
    {
        return mode == CameraMode.Finished;
    }

    public override void CameraMakeActive()
    {
        mode = CameraMode.FadeUp;
        FadeIn();

        splineIndex = -1;
        if (cameraSplines.Length > 0)
        {
            splineIndex = 0;

            CurrentSpline = cameraSplines[0].spline;
            cameraTarget = cameraSplines[0].target;

            // Set snaps the camera onto the first spline rather than blending from wherever it
            // was.
            OrbitTreeHouse(CameraBlendMode.Set);

            for (int i = 0; i < cameraSplines.Length; i++)
            {
                cameraSplines[i].posOnSpline = 0.0f;
            }
        }
    }

    public override void CameraUpdate()
    {
        if (splineIndex >= 0 && splineIndex < cameraSplines.Length)
        {
            CurrentSpline = cameraSplines[splineIndex].spline;
            cameraTarget = cameraSplines[splineIndex].target;

            SetFOV(fov);

            switch (mode)
            {
                case CameraMode.FadeUp:
                    OrbitTreeHouse(CameraBlendMode.Blend);

                    if (IsFading() == false)
                    {
                        mode = CameraMode.Orbit;

                        remainingTime = Random.Range(minTime, maxTime);
                    }
                    break;

                case CameraMode.FadeDown:
                    if (IsFading() == false)
                    {
                        mode = CameraMode.FadeUp;
                        FadeIn();

                        // Wraps around the list, so with three splines index 2 is followed by 0.
                        splineIndex++;
                        if (splineIndex >= cameraSplines.Length) splineIndex = 0;

                        CurrentSpline = cameraSplines[splineIndex].spline;
                        cameraTarget = cameraSplines[splineIndex].target;

                        // Snaps to the new spline while the screen is still dark, then FadeUp
                        // blends from there.
                        OrbitTreeHouse(CameraBlendMode.Set);
                    }
                    else
                    {
                        OrbitTreeHouse(CameraBlendMode.Blend);
                    }
                    break;

                case CameraMode.Orbit:
                    OrbitTreeHouse(CameraBlendMode.Blend);

					// With a single spline the timer never runs, so the camera orbits until
					// ExitOrbit is called.
					if (cameraSplines.Length > 1)
					{
	                    remainingTime -= Time.deltaTime;
	                    if (remainingTime < 0.0f)
	                    {
	                        mode = CameraMode.FadeDown;
	                        FadeOut();
	                    }
					}
					break;

                case CameraMode.ExitFadeDown:
                    if (!IsFading())
                    {
                        mode = CameraMode.Finished;
                    }
                    break;

                default:
                    break;
            }
        }


        base.CameraUpdate();
    }

    public void ExitOrbit()
    {
        FadeOut();
        mode = CameraMode.ExitFadeDown;
    }

    /// <summary>
    /// Advances the current entry's progress and wraps it with Mathf.Repeat, for example 0.98 +
    /// 0.05 becomes 0.03. It then places the camera at that spline point, facing the target.
    /// </summary>
    void OrbitTreeHouse(CameraBlendMode blend)
    {
        if (cameraSplines.Length > 0)
        {
            TreehouseCamera cam = cameraSplines[splineIndex];

            cam.posOnSpline += splineVelocity * Time.deltaTime;
			cam.posOnSpline = Mathf.Repeat(cam.posOnSpline, 1.0f);

            Vector3 pos = CurrentSpline.GetPositionOnSpline(cam.posOnSpline);
            Quaternion rot = Quaternion.LookRotation(cameraTarget.position - pos);
            SetCameraPositionAndRotation(pos, rot, blend);
        }
    }

	public override void OnStart()
	{
		cameraName = "TreeHouseCam";
	}
}
