/*
 * Turns drag gestures into a yaw rotation: each drag's horizontal delta, scaled by xRotSpeed, adds
 * to an angle about the vertical axis that is applied to the transform.
 */
using UnityEngine;

public class BoxGestures : MonoBehaviour {

    private float curX;
    private float curY;
    public float xRotSpeed = -0.1f;
    public float yRotSpeed = -0.1f;

#region Monobehaviour_Methods

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
#endregion
	
#region Gesture_Methods

    void OnDrag(DragGesture gesture)
    {
        curX += gesture.DeltaMove.x *xRotSpeed;
        curY += gesture.DeltaMove.y *yRotSpeed;

        // The rotation is rebuilt from the running angle, so it replaces whatever rotation the
        // object had.
        transform.rotation = Quaternion.Euler(new Vector3(0,curX,0));

    }
	
#endregion
}
