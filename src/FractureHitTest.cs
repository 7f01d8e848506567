/*
 * Test driver that fractures scenery under the pointer. A left mouse press or release, or a touch
 * that began this frame, is raycast from the main camera. Any FracturableScenery on the hit
 * collider's object then swaps its static mesh for the fractured one.
 */
using UnityEngine;

public class FractureHitTest : MonoBehaviour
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

		if (Input.GetMouseButtonDown(0))
		{
			bDoHitTest = true;
			vecMousePos = Input.mousePosition;
		}
		else if (Input.GetMouseButtonUp(0))
		{
			bDoHitTest = true;
			vecMousePos = Input.mousePosition;
		}

		// A began touch overrides the mouse position, and only the first such touch is used.
		foreach (Touch itouch in Input.touches)
		{
			if (itouch.phase == TouchPhase.Began)
			{
				vecMousePos = itouch.position;
				bDoHitTest = true;
				break;
			}
		}

		if ( bDoHitTest)
		{
			Vector3 vec = Camera.main.ScreenToViewportPoint(vecMousePos);

			// Points above the top of the camera's view are ignored.
			if (vec.y > 1.0f)
			{
				return;
			}

			Ray ray = Camera.main.ScreenPointToRay(vecMousePos);

			RaycastHit hit = new RaycastHit();

			if (Physics.Raycast(ray.origin, ray.direction, out hit))
			{
				GameObject gameObject = hit.collider.gameObject;

				// Fracture dat thang
				FracturableScenery fs = gameObject.GetComponent<FracturableScenery>();

				// The bool cast uses Unity's object check, which is false when GetComponent found
				// nothing.
				if ((bool) fs)
				{
					fs.ReplaceStaticMeshWithFractured(new Vector3(0.0f, 0.0f, 0.0f), false, true);
				}
			}
		}
	}
}
