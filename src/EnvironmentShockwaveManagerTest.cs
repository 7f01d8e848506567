/*
 * Test driver for shockwaves: on a left or right mouse press it casts a ray from the main camera
 * through the cursor and triggers an environment shockwave at the first physics hit, with fixed
 * shockwave arguments.
 */
using UnityEngine;

public class EnvironmentShockwaveManagerTest : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
		Vector2 vecMousePos = new Vector2(0.0f, 0.0f);
		bool bDoHitTest = false;
		bool bClockwiseShockwave = true;

		// The left button is checked first, so it wins when both are pressed in the same frame.
		if (Input.GetMouseButtonDown(0))
		{
			bDoHitTest = true;
			vecMousePos = Input.mousePosition;
		}
		else if (Input.GetMouseButtonDown(1))
		{
			bDoHitTest = true;
			vecMousePos = Input.mousePosition;

			bClockwiseShockwave = false;
		}

		if ( bDoHitTest)
		{
			// A viewport y above 1 means the cursor is above the top of the camera's view, so the
			// press is ignored.
			if (Camera.main.ScreenToViewportPoint(vecMousePos).y > 1.0f)
			{
				return;
			}

			Ray ray = Camera.main.ScreenPointToRay(vecMousePos);

			RaycastHit hit = new RaycastHit();
			
			if (Physics.Raycast(ray.origin, ray.direction, out hit))
			{
				EnvironmentShockwaveManager.Get().TriggerShockwave(hit.point, 0.85f, 0.35f, 30.0f, 1.33f, 1.85f);
			}
		}
	}
}
