/*
 * Holds a fixed camera pose, reapplying its own transform's position and rotation and curFOV
 * without blending on activation, in Awake and on every late update. Targets passed to it are
 * ignored.
 */
using UnityEngine;

//handler for unexpected null cams.
public class NullCam : CameraBase 
{
    [Group("FOV")]
    public float curFOV = 60f;



    public override void CameraMakeActive()
    {
        SetCameraPositionAndRotation(transform.position, transform.rotation, CameraBlendMode.Set);
        currentFOV = endFOV = curFOV;
    }

    public override void SetTarget(Transform newTarget)
    {
        
    }

    public override void CameraLateUpdate()
    {
        SetCameraPositionAndRotation(transform.position, transform.rotation, CameraBlendMode.Set);
        currentFOV = endFOV = curFOV;
        base.CameraUpdate();
    }

    /// <summary>
    /// Deactivates its own GameObject at once but still seeds the pose and FOV so they are valid
    /// before first use.
    /// </summary>
    void Awake()
    {
        gameObject.SetActive(false);
        cameraName = "NullCam";
        SetCameraPositionAndRotation(transform.position, transform.rotation, CameraBlendMode.Set);
        currentFOV = endFOV = curFOV;
    }

    void OnDestroy()
    {
        Starship.Log("NullCam being destroyed");
    }
}
