/*
 * Places the camera at targetOffset, rotated into the target's frame, and copies the target's
 * rotation on each update that has a target.
 */
using UnityEngine;

public class ShoulderCam : CameraBase {
    [Group("Camera Target")]
    public Transform target;
    [Group("Camera Target")]
    public Vector3 targetOffset = new Vector3(0.2f, 1.2f, -0.5f);

    public override void OnStart() {
        gameObject.SetActive(false);
        cameraName = "ShoulderCam";
    }

    public override bool AlignPlayerToMovementDirection() {
        return true;
    }

    public override void SetTarget(Transform newTarget)
    {
        target = newTarget;
    }

    public override void CameraUpdate() {

        if (target) {
            // With the default offset the camera sits 0.2 right, 1.2 up and 0.5 behind in the
            // target's local axes.
            Vector3 offset = target.transform.rotation * targetOffset;

            Vector3 pos = target.transform.position + offset;
            Quaternion rot = target.transform.rotation;

            SetCameraPositionAndRotation(pos, rot, CameraBlendMode.Blend);
            base.CameraUpdate();
        }
    }
}
