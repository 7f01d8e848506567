/*
 * Drives two child cameras together and builds its own pose, field of view and clip planes by
 * interpolating between theirs with one blend value. Lifecycle calls are forwarded to both
 * cameras. Each update runs both cameras, eases the blend value towards its target and then mixes
 * their results. BlendToCameraOfType chooses which camera the blend heads for.
 */
using UnityEngine;

public class BlenderCam : CameraBase
{
    // Camera that will be blended
    public CameraBase m_camera1;
    // Camera that will be blended
    public CameraBase m_camera2;

    // Blend multiplier between the 2 cameras
    public float m_blendValue = 0;

    // Target blend between the 2 cameras
    public float m_targetBlend = 0;
    /// <summary>
    /// Game time left before the blend value starts moving; CameraUpdate counts it down.
    /// </summary>
    private float m_blendDelay;
    /// <summary>
    /// Fraction of the remaining gap closed on each update, not per second.
    /// </summary>
    public float m_targetBlendMultiplier = 1.0f;
    
    public override void OnAwake()
    {       
        m_camera1.OnAwake();
        m_camera2.OnAwake();
    }

    public override void OnStart()
    {
        m_camera1.gameObject.SetActive(true);
        m_camera2.gameObject.SetActive(true);

        m_camera1.OnStart();
        m_camera2.OnStart();
    }

    public void OnDisable()
    {
        m_camera1.gameObject.SetActive(false);
        m_camera2.gameObject.SetActive(false);
    }

    /// <summary>
    /// Overrides the base, so calls through a CameraBase reference reach this method; picks the
    /// camera that has more than half of the blend.
    /// </summary>
    public override bool AlignPlayerToMovementDirection()
    {
        if (m_blendValue > 0.5f)
        {
            return m_camera2.AlignPlayerToMovementDirection();
        }
        return m_camera1.AlignPlayerToMovementDirection();
    }
    
    public override void CameraMakeActive()
    {       
        m_camera1.CameraMakeActive();
        m_camera2.CameraMakeActive();

        BlendCameras();
    }
  
    public override void  SetTarget(Transform newTarget)
    {
        Starship.LogError("Don't directly set a target for BlenderCam - set the target of the blended cameras instead.");
    }
    
	public override void CameraUpdate ()
    {
        m_camera1.CameraUpdate();
        m_camera2.CameraUpdate();

        if (m_blendDelay <= 0)
        {
            // Mathf.Lerp clamps its factor to 0..1, so a multiplier of 1 jumps straight to the
            // target. With 0.1, going from 0 to 1 gives 0.1, 0.19, 0.271 and so on, approaching 1
            // without landing on it exactly.
            m_blendValue = Mathf.Lerp(m_blendValue, m_targetBlend, m_targetBlendMultiplier);
        }
        else
        {
            // While the delay runs the blend holds still, though both cameras keep updating.
            m_blendDelay -= TimingManager.gameDeltaTime;
        }

        BlendCameras();

        base.CameraUpdate();
    }

    public override void CameraLateUpdate()
    {
        m_camera1.CameraLateUpdate();
        m_camera2.CameraLateUpdate();
    }

    void BlendCameras()
    {
        currentPosition = Vector3.Lerp(m_camera1.GetCameraPosition(), m_camera2.GetCameraPosition(), m_blendValue);
        currentRotation = Quaternion.Slerp(m_camera1.GetCameraRotation(), m_camera2.GetCameraRotation(), m_blendValue);
        currentFOV = Mathf.Lerp(m_camera1.GetFov(), m_camera2.GetFov(), m_blendValue);

        // Copying the blended values into the end values keeps current and end equal.
        endPosition = currentPosition;
        endRotation = currentRotation;
        endFOV = currentFOV;

        nearClip = Mathf.Lerp(m_camera1.nearClip, m_camera2.nearClip, m_blendValue);
        farClip = Mathf.Lerp(m_camera1.farClip, m_camera2.farClip, m_blendValue);
    }

    void Awake()
    {
        gameObject.SetActive(false);
        cameraName = "BlenderCam";
    }

    /// <summary>
    /// Checks m_camera1 first, so when both cameras match T the first one is returned; null when
    /// neither matches.
    /// </summary>
    public T GetCameraOfType<T>() where T : CameraBase
    {
        if (m_camera1 is T)
        {
            return m_camera1 as T;
        }
        else if (m_camera2 is T)
        {
            return m_camera2 as T;
        }
        return null;
    }

    public bool BlendToCameraOfType<T>(float lerpMultipler, float delay = 0.0f) where T : CameraBase
    {
        CameraBase camera = GetCameraOfType<T>();

        if (camera == null)
        {
            return false;
        }

        // Target 0 means fully the first camera and 1 means fully the second; a false return
        // leaves the blend settings unchanged.
        if (camera == m_camera1)
        {
            m_targetBlend = 0.0f;
        }
        else
        {
            m_targetBlend = 1.0f;
        }

        m_blendDelay = delay;
        m_targetBlendMultiplier = lerpMultipler;

        return true;
    }
}
