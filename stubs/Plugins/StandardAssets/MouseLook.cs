// Stand-in for the Standard Assets MouseLook script: turns its transform by the "Mouse X"/"Mouse Y" axes.
using UnityEngine;

public class MouseLook : MonoBehaviour
{
	public float sensitivityX = 15f;
	public float sensitivityY = 15f;
	public float minimumY = -60f;
	public float maximumY = 60f;

	float rotationY;

	void Update()
	{
		rotationY = Mathf.Clamp(rotationY + Input.GetAxis("Mouse Y") * sensitivityY, minimumY, maximumY);
		float yaw = transform.localEulerAngles.y + Input.GetAxis("Mouse X") * sensitivityX;
		transform.localEulerAngles = new Vector3(-rotationY, yaw, 0f);
	}
}
