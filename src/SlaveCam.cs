/*
 * Copies the master transform into the camera with its rotation axes remapped, and turns
 * zoomTransform's local Y angle into a focal length and field of view.
 */
using UnityEngine;

public class SlaveCam : CameraBase {


	[Group("Transforms")]
	public Transform master;

	[Group("Transforms")]
	public Transform zoomTransform;

	[Group("Maya Aperture")]
	public float m_verticalApertureVal = 0.945f;

	[Group("Maya Aperture")]
	public float m_horizontalApertureVal = 1.417f;
	
	public override void CameraMakeActive()
	{
	}
	
	public override void OnStart()
	{
		gameObject.SetActive(false);
		
		cameraName = "SlaveCam";
	}
	
	public override void CameraLateUpdate()
	{
		if (master != null)
		{		
			currentPosition = master.position;
			// Euler remap: new x comes from the master's z, new y from its y minus 90, and new z
			// from its x.
			currentRotation = Quaternion.Euler(new Vector3(master.rotation.eulerAngles.z, master.rotation.eulerAngles.y-90, master.rotation.eulerAngles.x));
		}
		
		if( zoomTransform != null ) {
			float focalLength = 0.0f;
			// Angles above 180 are folded back, so 350 reads as a focal length of 10.
			if( zoomTransform.localEulerAngles.y < 180.0f ) {
				focalLength = zoomTransform.localEulerAngles.y;
			} else {
				focalLength = 360.0f-zoomTransform.localEulerAngles.y;
			}
			if( Mathf.Abs(focalLength) < 1.0f ) {
				Starship.LogError("Can't have a zero focal length for a camera!");
				focalLength = 35.0f; // soft fail
			}
				
			float aperture = 25.4f; // only matters for relative calculations
			// Vertical FOV in degrees is 2·atan(half the aperture height / focal length);
			// 0.945·25.4 ≈ 24.0, so a focal length of 35 gives about 37.8°.
			currentFOV = (180.0f/Mathf.PI)*2.0f*Mathf.Atan((m_verticalApertureVal*aperture/2.0f)/focalLength);
		}

		base.CameraLateUpdate();
	}
}
