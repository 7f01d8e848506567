/*
 * Touch fly camera: one joystick moves along local axes, and the other turns with yaw and a
 * clamped pitch.
 */
using UnityEngine;

public class MobileFlyCam : MonoBehaviour
{
    public Joystick moveTouchPad;
    public Joystick rotateTouchPad;
    public float forwardSpeed = 3f;
    public float sideSpeed = 2f;
    public float rotateSpeed = 30f;

    private void Update()
    {
        Transform transform = base.transform;
        // Joystick x strafes and y moves forward, scaled by speed and deltaTime as world units per
        // second.
        Vector3 vector = transform.TransformDirection(new Vector3(moveTouchPad.position.x * sideSpeed, 0f, moveTouchPad.position.y * forwardSpeed));
        transform.position += vector * Time.deltaTime;

        Vector3 euler = transform.rotation.eulerAngles;
        euler.y += rotateTouchPad.position.x * rotateSpeed * Time.deltaTime;
        // Wraps the 0..360 value from eulerAngles into -180..180, e.g. 350 becomes -10, so that
        // clamping keeps small upward angles.
        float x = euler.x;
        while (x < -180f)
        {
            x += 360f;
        }
        while (x > 180f)
        {
            x -= 360f;
        }
        // Pushing the stick up pitches the view up; rotateSpeed is shared by yaw and pitch,
        // limited to ±85 degrees.
        euler.x = Mathf.Clamp(x - rotateTouchPad.position.y* rotateSpeed * Time.deltaTime, -85f, 85f);
        transform.rotation = Quaternion.Euler(euler);
    }
}
