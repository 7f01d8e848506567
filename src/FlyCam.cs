/*
 * Flies the camera freely from mouse and keyboard input in Update. Mouse movement accumulates yaw
 * and pitch, the movement axes push the camera along its forward and right vectors, Shift or
 * Control scale the speed, and Q and E move it up or down. It writes the transform directly and
 * does not override CameraUpdate.
 */
using UnityEngine;

public class FlyCam : CameraBase {
    
    // Set this to the speed you want to be able to move your camera at.  
    [Group("Move Params")]
    public float climbSpeed = 4;
    [Group("Move Params")]
	public float normalMoveSpeed = 10;
    [Group("Move Params")]
	public float slowMoveFactor = 0.25f;
    [Group("Move Params")]
	public float fastMoveFactor = 3;
    [Group("Move Params")]
    public float cameraSensitivity = 90;
    
  
    // Internal use only  
    float rotationX = 0.0f;  
    float rotationY = 0.0f;  
   
  
    void Start () {
		gameObject.SetActive(false);
		cameraName = "FlyCam";
	}
  
    void Update () {  
        
		rotationX += Input.GetAxis("Mouse X") * cameraSensitivity * Time.deltaTime;
		rotationY += Input.GetAxis("Mouse Y") * cameraSensitivity * Time.deltaTime;
		// Pitch is clamped between straight up and straight down, while yaw accumulates without
		// limit.
		rotationY = Mathf.Clamp (rotationY, -90, 90);
	
		// The rotation is rebuilt from the accumulated angles each frame, yaw about world up and
		// then pitch about the local left axis, so no roll builds up.
		transform.localRotation = Quaternion.AngleAxis(rotationX, Vector3.up);
		transform.localRotation *= Quaternion.AngleAxis(rotationY, Vector3.left);

		if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {  
			// With the defaults, fast mode moves at 10 × 3 = 30 units per second and slow mode at
			// 10 × 0.25 = 2.5.
			transform.position += transform.forward * (normalMoveSpeed * fastMoveFactor) * Input.GetAxis("Vertical") * Time.deltaTime;  
			transform.position += transform.right * (normalMoveSpeed * fastMoveFactor) * Input.GetAxis("Horizontal") * Time.deltaTime;
		}  
		else if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {  
			transform.position += transform.forward * (normalMoveSpeed * slowMoveFactor) * Input.GetAxis("Vertical") * Time.deltaTime;  
			transform.position += transform.right * (normalMoveSpeed * slowMoveFactor) * Input.GetAxis("Horizontal") * Time.deltaTime;
		}  
		else {  
			transform.position += transform.forward * normalMoveSpeed * Input.GetAxis("Vertical") * Time.deltaTime;  
			transform.position += transform.right * normalMoveSpeed * Input.GetAxis("Horizontal") * Time.deltaTime;
		}  
	
		if (Input.GetKey (KeyCode.Q))
			transform.position +=  transform.up * climbSpeed * Time.deltaTime;  
		if (Input.GetKey (KeyCode.E))
		transform.position -= transform.up * climbSpeed * Time.deltaTime;
		
		if (Input.GetKeyDown(KeyCode.Insert)) {
		}
    }
} 
