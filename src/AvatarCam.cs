/*
 * Keeps the camera at offsets given in the target's own frame and looks from one offset point to
 * the other. Switching from one target to another starts a tween that lasts as long as the time of
 * the curve's last key. The tween blends from the old target's pose at the moment of the switch to
 * the new target's live pose.
 */
using UnityEngine;

public class AvatarCam : CameraBase
{
    public Transform m_target = null;
    private bool m_tweening = false;
    private float m_tweenTimer = 0;
    private Vector3 m_tweenStartTargetPos;
    private Quaternion m_tweenStartTargetRotation;

    public Vector3 m_targetOffset = Vector3.zero;
    public Vector3 m_positionOffset = Vector3.zero;
    public float m_fov = 60;
    
    public AnimationCurve m_tweenCurve = AnimationCurve.Linear(0.0f, 0.0f, 0.4f, 1.0f);

    public override void SetTarget(Transform newTarget)
    {
        // A tween needs both an old and a new target; setting the first target or clearing it just
        // cuts over.
        if (newTarget != null && m_target != null)
        {
            m_tweenTimer = 0;
            m_tweening = true;

            m_tweenStartTargetPos = m_target.transform.position;
            m_tweenStartTargetRotation = m_target.transform.rotation;
        }
        else
        {
            m_tweening = false;
        }

        m_target = newTarget;
    }

    public override void CameraMakeActive()
    {
        // Cancels any tween, runs an update, then snaps with Set mode so the camera starts at its
        // computed pose instead of easing in. With no target the update returns early and the snap
        // uses the transform's existing pose.
        m_tweening = false;

        CameraUpdate();

        SetCameraPositionAndRotation(transform.position, transform.rotation, CameraBlendMode.Set);
        currentFOV = endFOV = m_fov;
    }

    public override void OnAwake()
    {
        gameObject.SetActive(false);
        cameraName = "AvatarCam";
    }

    public override void CameraUpdate()
    {
        if (m_target == null) return;

        Vector3 targetPos = m_target.transform.position;
        Quaternion targetRotation = m_target.transform.rotation;

        if (m_tweening)
        {
            m_tweenTimer += TimingManager.realDeltaTime;
            // With the default curve the last key is at 0.4, so the tween lasts 0.4 s of real
            // time. Clamping the timer makes the last tweening frame land exactly at the end.
            float maxTweenDuration = m_tweenCurve.keys[m_tweenCurve.keys.Length - 1].time;

            // stop tween
            if (m_tweenTimer >= maxTweenDuration)
            {
                m_tweening = false;
                m_tweenTimer = maxTweenDuration;
            }

            // See where we are on the tween curve
            float tweenPercent = m_tweenTimer / maxTweenDuration;
            float curvePos = m_tweenCurve.Evaluate(tweenPercent);
            
            // Lerp between the start and end target pos
            targetPos = Vector3.Lerp(m_tweenStartTargetPos, targetPos, curvePos);
            targetRotation = Quaternion.Slerp(m_tweenStartTargetRotation, targetRotation, curvePos);
        }

        // Offsets turn with the target: a position offset of (0,0,-2) stays 2 units behind it
        // whichever way it faces.
        Vector3 correctedPosition = targetPos + (targetRotation * m_positionOffset);
        Vector3 correctedTarget = targetPos + (targetRotation * m_targetOffset);

        Vector3 forwardDirection = ( correctedTarget - correctedPosition ).normalized;
        Quaternion correctedRotation = Quaternion.LookRotation(forwardDirection);

        transform.position = correctedPosition;
        transform.rotation = correctedRotation;
        SetCameraPositionAndRotation(correctedPosition, correctedRotation);
        currentFOV = m_fov;

        base.CameraUpdate();
    }

}
