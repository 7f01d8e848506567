/*
 * Keeps the camera at its own transform, turns it to face optionalTarget when one is set, and
 * applies the fov value on each update.
 */
using UnityEngine;

public class SimpleFixedCam : CameraBase {
	
	[Hovertip("Optional Target"), Group("Camera Target")]
	public Transform optionalTarget;

	[Hovertip("Field of View"), Group("FOV")]
	public float fov = 60f;
	
	public override void CameraUpdate()
	{
		if(optionalTarget != null)
		{
			Quaternion rot = Quaternion.LookRotation(optionalTarget.position - transform.position);
			SetCameraPositionAndRotation(transform.position, rot);
		}
		else
		{
			SetCameraPositionAndRotation(transform.position, transform.rotation);
		}

		SetFOV(fov);
		base.CameraUpdate();
	}
	
	public override void OnStart()
	{
		gameObject.SetActive(false);
		
		cameraName = "SimpleFixedCam";
	}
}
