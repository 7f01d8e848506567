/*
 * Per-frame keyboard and mouse fly camera that moves along its own local axes and turns with yaw
 * and a clamped pitch.
 */
using UnityEngine;

public class DesktopFlyCam : MonoBehaviour
{
    public float forwardSpeed = 3f;
    public float sideSpeed = 2f;
    public float rotateSpeed = 300f;
    public float pitchSpeed = 300f;

    private void Update()
    {
        // The local vector is converted to world space, so a pitched camera also moves vertically
        // when going forward.
        var moveDir = transform.TransformDirection(new Vector3(Input.GetAxis("Horizontal") * sideSpeed, 0, Input.GetAxis("Vertical")* forwardSpeed));
        transform.position += moveDir * Time.deltaTime;

        Vector3 euler = transform.rotation.eulerAngles;
        euler.y += Input.GetAxis("Mouse X") * rotateSpeed * Time.deltaTime;
        // eulerAngles.x comes back in 0..360; wrapping maps 350 to -10 so the ±85 clamp keeps it
        // instead of snapping to 85.
        float x = euler.x;
        while (x < -180f)
        {
            x += 360f;
        }
        while (x > 180f)
        {
            x -= 360f;
        }
        // Subtracting Mouse Y makes an upward mouse move lower x, which pitches the view up.
        euler.x = Mathf.Clamp(x - Input.GetAxis("Mouse Y") * pitchSpeed * Time.deltaTime, -85f, 85f);
        transform.rotation = Quaternion.Euler(euler);
    }
}
