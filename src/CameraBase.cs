/*
 * Holds one virtual camera's state as a current and an end value for position, rotation and field
 * of view, and eases the current values toward the end values each frame. Setters take a
 * CameraBlendMode: Set writes both current and end so the change is immediate, Blend writes only
 * the end so CameraUpdate moves toward it, and DontChange ignores the value. CameraManager drives
 * the active instance by calling CameraUpdate, then CameraLateUpdate and SetCamera, which copies
 * the current values onto a Unity Camera. Fade calls are forwarded to the CameraManager singleton,
 * and subclasses extend behaviour through the virtual hooks.
 */
using UnityEngine;

public class CameraBase : PimpedMonoBehaviour
{
    public enum CameraBlendMode
    {
        DontChange  = 0,    // Leave unaffected
        Set     = 1,    // Set immediately
        Blend   = 2     // Blend gradually
    }


    [Hovertip("Apply FOV to horizontal axis")]
    [Group("FOV")]
    public bool fixHorizontalFOV;

    [Group("Drag to Pan")]
    [Hovertip("Allow user to pan the camera")]
    public bool enablePan = false;

    public string cameraName    = "no name";

    /// <summary>
    /// End values are the targets that CameraUpdate moves toward; the current values below are what
    /// SetCamera applies.
    /// </summary>
    protected Vector3 endPosition;
    protected float endFOV      = 60.0f;
    protected Quaternion endRotation;

    protected Vector3 currentPosition;
    protected float currentFOV  = 60.0f;
    protected Quaternion currentRotation;

    [Hovertip("Positional blend used when switching to camera")]
    [Group("Blending")]
    public CameraBlendMode positionBlend = CameraBlendMode.Set;

    [Hovertip("Rotational blend used when switching to camera")]
    [Group("Blending")]
    public CameraBlendMode rotationBlend = CameraBlendMode.Set;

    [Group("Clip Planes")]
    public float farClip        = 1000;
    [Group("Clip Planes")]
    public float nearClip       = 0.3f;

    [Hovertip("Time to blend to new position")]
    [Group("Blending")]
    public float smoothTime = 0.25f;

    [Hovertip("Rotational speed cap in degrees/sec")]
    [Group("Blending")]
    public float  smoothAngle = 200.0f;

    [Hovertip("Scaling applied to pan")]
    [Group("Drag to Pan")]
    public float panSensitivity = 0.1f;

    [Group("Drag to Pan")]
    [Hovertip("Rate of return when finger removed")]
    public float panReturn      = 2;

    /// <summary>
    /// When true, CameraUpdate advances with real time instead of game time, so the camera keeps
    /// easing while game time is stopped.
    /// </summary>
    protected bool  m_RealTimeClock = false;
    /// <summary>
    /// SmoothDamp velocity for position; it must persist across frames for the easing to stay
    /// continuous.
    /// </summary>
    protected Vector3 m_velocity    = Vector3.zero;

    /// <summary>
    /// FOV is damped as the x component of these vectors, and m_lerpWorkspace keeps its SmoothDamp
    /// velocity between frames.
    /// </summary>
    protected Vector3 m_lerpSource      = Vector3.zero;
    protected Vector3 m_lerpDest        = Vector3.zero;
    protected Vector3 m_lerpWorkspace   = Vector3.zero;


    /// <summary>
    /// Pan offset from the current drag after panSensitivity scaling; SetCamera turns its x into
    /// yaw and its y into pitch.
    /// </summary>
    Vector2 angularMove=Vector2.zero;


    virtual public void OnAwake()
    {

    }
    virtual public void OnStart()
    {
        
    }

    void Awake()
    {
        // Every camera starts inactive and CameraManager activates one when it becomes current, so
        // Start and the pan subscription run only then.
        gameObject.SetActive(false);
        OnAwake();
    }

    void Start()
    {

        if (enablePan)
        {
            FingerGestures.OnGestureEvent += HandleOnGestureEvent;
        }

        OnStart();
    }

    void OnDestroy()
    {
        // Mirrors the check in Start so the handler is removed only when it was added; enablePan
        // must not change in between.
        if (enablePan)
        {
            FingerGestures.OnGestureEvent -= HandleOnGestureEvent;
        }
    }


    public bool IsCurrentCamera()
    {
        return CameraManager.Instance.GetCurrentCamera() == this;
    }

    public float GetFov()
    {
        return currentFOV;
    }

    virtual public void SetTarget(Transform newTarget)
    {
    }

    // A hook to let certain cameras override the rotation
    virtual public bool    AlignPlayerToMovementDirection()
    {
        return true;
    }

    /// <summary>
    /// CameraManager calls this each time the camera becomes current, before its GameObject is
    /// activated.
    /// </summary>
    virtual public void CameraMakeActive()
    {
    }


    public void SetFromCamera(CameraBase camera)
    {
        SetDestinationFromCamera(camera, positionBlend, rotationBlend);
    }

    public void SetFromCamera(CameraBase cameraBase, CameraBlendMode commonBlend)
    {
        SetDestinationFromCamera(cameraBase, commonBlend, commonBlend);
    }


    public void SetSourceFromCamera(CameraBase srcCam)
    {
        // Copies only the current values; end values and velocities stay, so a following Blend
        // eases from the other camera's view toward this camera's own targets.
        currentPosition = srcCam.currentPosition;
        currentFOV = srcCam.currentFOV;
        currentRotation = srcCam.currentRotation;
    }

    public void SetDestinationFromCamera(CameraBase destCam, CameraBlendMode posBlend, CameraBlendMode rotBlend)
    {
        // Position mode also governs FOV. Passing the camera itself, as PushCamera does, makes Set
        // snap current to its own ends and makes Blend leave the ends unchanged.
        if (posBlend == CameraBlendMode.Set)
        {
            currentPosition = destCam.endPosition;
            endPosition = destCam.endPosition;
            currentFOV = destCam.endFOV;
            endFOV = destCam.endFOV;
        }
        else if (posBlend == CameraBlendMode.Blend)
        {
            endPosition = destCam.endPosition;
            endFOV = destCam.endFOV;
        }

        if (rotBlend == CameraBlendMode.Set)
        {
            currentRotation = destCam.endRotation;
            endRotation = destCam.endRotation;
        }
        else if (rotBlend == CameraBlendMode.Blend)
        {
            endRotation = destCam.endRotation;
        }
    }


    public void SetFOV(float fov)
    {
        SetFOV(fov, positionBlend);
    }

    public void SetFOV(float fov, CameraBlendMode posBlend)
    {
        // FOV is stored in vertical degrees, so horizontal input is converted before either value
        // is written.
        fov = FOVToVertical(fov);

        if (posBlend == CameraBlendMode.Set)
        {
            currentFOV = fov;
            endFOV = fov;
        }
        else if (posBlend == CameraBlendMode.Blend)
        {
            endFOV = fov;
        }
    }

    public void SetCameraPositionAndRotation(Vector3 newTargetPosition, Quaternion newTargetRotation)
    {
        SetCameraPositionAndRotation(newTargetPosition, newTargetRotation, positionBlend, rotationBlend);
    }

    public void SetCameraPositionAndRotation(Vector3 newTargetPosition, Quaternion newTargetRotation, CameraBlendMode commonBlend)
    {
        SetCameraPositionAndRotation(newTargetPosition, newTargetRotation, commonBlend, commonBlend);
    }

    public void SetCameraPositionAndRotation(Vector3 newTargetPosition, Quaternion newTargetRotation, CameraBlendMode posBlend, CameraBlendMode rotBlend)
    {
        if (posBlend == CameraBlendMode.Set)
        {
            currentPosition = newTargetPosition;
            endPosition = newTargetPosition;
        }
        else if (posBlend == CameraBlendMode.Blend)
        {
            endPosition = newTargetPosition;
        }

        if (rotBlend == CameraBlendMode.Set)
        {
            currentRotation = newTargetRotation;
            endRotation = newTargetRotation;
        }
        else if (rotBlend == CameraBlendMode.Blend)
        {
            endRotation = newTargetRotation;
        }
    }

    public Vector3  GetCameraPosition()
    {
        return currentPosition;
    }

    public Quaternion   GetCameraRotation()
    {
        return currentRotation;
    }


    public void SetCameraPosition(Vector3 newTargetPosition)
    {
        SetCameraPosition(newTargetPosition, positionBlend);
    }


    public void SetCameraPosition(Vector3 newTargetPosition, CameraBlendMode blend)
    {
        switch (blend)
        {
            case CameraBlendMode.Set:
                currentPosition = newTargetPosition;
                endPosition = newTargetPosition;
                break;
            case CameraBlendMode.Blend:
                endPosition = newTargetPosition;
                break;
            // DontChange lands here and leaves both values untouched.
            default:
                break;
        }
        
    }


    public void SetCameraRotation(Quaternion newTargetRotation)
    {
        SetCameraRotation(newTargetRotation, rotationBlend);
    }

    public void SetCameraRotation(Quaternion newTargetRotation, CameraBlendMode blend)
    {
        switch (blend)
        {
            case CameraBlendMode.Set:
                currentRotation = newTargetRotation;
                endRotation = newTargetRotation;
                break;
            case CameraBlendMode.Blend:
                endRotation = newTargetRotation;
                break;
            default:
                break;
        }

    }


    public void SetCamera(Camera cam)
    {
        cam.transform.position = currentPosition;
        cam.farClipPlane = farClip;
        cam.nearClipPlane = nearClip;
        cam.fieldOfView   = currentFOV;


        if (enablePan)
        {
            // Pan is layered on the stored rotation without changing it: drag y becomes pitch,
            // negated drag x becomes yaw, and multiplying on the right turns about the camera's
            // own axes. Example: angularMove (10, 0) gives a yaw of -10 degrees relative to
            // currentRotation.
            Vector3 panRot = Vector3.zero;
            panRot.x = angularMove.y;
            panRot.y = -angularMove.x;
            Quaternion panningQ = currentRotation * Quaternion.Euler(panRot);
            cam.transform.rotation = panningQ;

        }
        else
        {
            cam.transform.rotation = currentRotation;
        }

    }

    public float FOVToVertical(float fov)
    {
        if (fixHorizontalFOV)
        {
            // horizontalFOV = 2 * atan( aspect * tan ( verticalFOV /2 ) )

            // Conert to radians
            float fovRadians  = fov * Mathf.Deg2Rad;
            float phi = Mathf.Tan(fovRadians * 0.5f);
            // Converts a horizontal FOV to vertical with the live camera's aspect,
            // 2*atan(tan(h/2)/aspect). Example: 90 at aspect 16/9 gives tan 45 = 1, 1/1.778 =
            // 0.5625, atan 29.4, so about 58.7 vertical. CameraManager.Instance.theCamera must be
            // assigned.
            float t = 2.0f * Mathf.Atan(phi / CameraManager.Instance.theCamera.aspect);
            fov = Mathf.Rad2Deg * t;
        }
        return fov;
    }


    public virtual Spline GetSpline()
    {
        return null;
    }
        

    public string GetName()
    {
        return cameraName;
    }

    public float GetCurrentFadeLevel()
    {
        // These calls hold no state here and forward to the CameraManager singleton, so every
        // camera shares one fade.
        return CameraManager.Instance.GetFadeLevel();
    }

    public bool IsFading()
    {
        return CameraManager.Instance.IsFading();
    }

    public CameraFade FadingState()
    {
        return CameraManager.Instance.FadingState();
    }

    public void FadeOut()
    {
        CameraManager.Instance.FadeOut();
    }

    public void FadeIn()
    {
        CameraManager.Instance.FadeIn();
    }

    public void SetFadeTo(float fadeLevel)
    {
        CameraManager.Instance.SetFadeTo(fadeLevel);
    }

    public void SetFadeTo(float fadeLevel, float time)
    {
        CameraManager.Instance.SetFadeTo(fadeLevel, time);
    }

    public virtual void CameraUpdate()
    {        
        // Do camera interp stuff
        Vector3 destPosition = endPosition;

        float timeDelta = TimingManager.gameDeltaTime;
        if (m_RealTimeClock)
        {
            timeDelta = TimingManager.realDeltaTime;
        }

        // A near-zero delta, such as paused game time, freezes the current state. It also keeps
        // SmoothDamp from being handed a near-zero delta time.
        if (timeDelta <= 0.0001f)
        {
            return;
        }

        // Position eases over roughly smoothTime seconds with no speed cap, while rotation turns
        // by at most smoothAngle*timeDelta degrees per call, e.g. 200 * 0.02 = 4 degrees at 50
        // frames per second.
        currentPosition = Vector3.SmoothDamp(currentPosition, destPosition, ref m_velocity, smoothTime, Mathf.Infinity, timeDelta);
        float angle = smoothAngle  * timeDelta;
        currentRotation = Quaternion.RotateTowards(currentRotation, endRotation, angle);


        // Change FOV
        m_lerpSource.x = currentFOV;
        m_lerpDest.x = endFOV;

        m_lerpSource = Vector3.SmoothDamp(m_lerpSource, m_lerpDest, ref m_lerpWorkspace, smoothTime, Mathf.Infinity, timeDelta);
        currentFOV = m_lerpSource.x;
    }


    void OnGestureEvent(Gesture gesture)
    {
        if ((gesture is DragGesture) && ((gesture.State == GestureRecognitionState.Started) || (gesture.State == GestureRecognitionState.InProgress)))
        {
            DragGesture drag = gesture as DragGesture;

            // An active drag sets the offset from its total movement, e.g. TotalMove (100, 0) with
            // panSensitivity 0.1 gives (10, 0).
            angularMove = panSensitivity * drag.TotalMove;
        }
        else
        {
            // Any other gesture eases the offset toward zero by realDeltaTime*panReturn per event,
            // e.g. 0.02 * 2 moves it 4 percent of the way.
            angularMove = Vector3.Lerp(angularMove, Vector2.zero, TimingManager.realDeltaTime * panReturn);
        }
    }

    void HandleOnGestureEvent(Gesture gesture)
    {    
    }


    /// <summary>
    /// Called by CameraManager in LateUpdate just before SetCamera, so changes made here are
    /// applied the same frame.
    /// </summary>
    virtual public void CameraLateUpdate()
    {
    }
}
