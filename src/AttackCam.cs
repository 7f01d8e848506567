/*
 * Places the camera on the line from an attached transform towards a target, set back by the
 * offset's z and raised by its y, looking along that line. It only moves once both SetTarget and
 * AttachTo have been given transforms.
 */
using UnityEngine;

public class AttackCam : CameraBase
{
    [GroupAttribute("Camera Target")]
    public Vector3 m_targetOffset = new Vector3(0.2f, 1.2f, -0.5f);

    [GroupAttribute("Camera Target")]
    private Transform m_attached = null;
    private Transform m_target = null;

    public override void OnStart()
    {
        gameObject.SetActive(false);
        cameraName = "AttackCam";
    }

    public override bool AlignPlayerToMovementDirection()
    {
        return true;
    }

    public override void SetTarget(Transform newTarget)
    {
        m_target = newTarget;
    }

    public void AttachTo(Transform attached)
    {
        m_attached = attached;
    }

    public override void CameraUpdate()
    {
        if (m_target != null && m_attached != null)
        {
            Vector3 attached2Target = m_target.position - m_attached.position;

            // Example: attached at the origin, target at (0,0,10), default offset gives (0, 1.2,
            // -0.5), half a unit behind the attached transform.
            Vector3 zAdjustedTargetPos = m_attached.position + attached2Target.normalized * m_targetOffset.z;
            zAdjustedTargetPos.y += m_targetOffset.y;
            
            Quaternion lookRot = Quaternion.LookRotation(attached2Target);

            SetCameraPositionAndRotation(zAdjustedTargetPos, lookRot, CameraBlendMode.Blend);
        }

        base.CameraUpdate();
    }
}
