// Stand-in for the Standard Assets (Mobile) Joystick script: the touch held in its screen zone gives
// position in -1..1, measured from where the finger went down (touchPad) or from the zone's centre.
using UnityEngine;

public class Joystick : MonoBehaviour
{
	public bool touchPad;
	public Rect touchZone;      // screen pixels; an empty zone is the whole screen
	public float range = 100f;  // pixels for a full deflection
	public Vector2 position;

	int fingerId = -1;
	Vector2 origin;

	void Update()
	{
		Rect zone = touchZone.width > 0f ? touchZone : new Rect(0f, 0f, Screen.width, Screen.height);
		bool held = false;
		foreach (Touch t in Input.touches)
		{
			if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) continue;
			if (fingerId == -1 && zone.Contains(t.position))
			{
				fingerId = t.fingerId;
				origin = touchPad ? t.position : zone.center;
			}
			if (t.fingerId != fingerId) continue;
			held = true;
			Vector2 d = (t.position - origin) / range;
			position = new Vector2(Mathf.Clamp(d.x, -1f, 1f), Mathf.Clamp(d.y, -1f, 1f));
		}
		if (!held)
		{
			fingerId = -1;
			position = Vector2.zero;
		}
	}
}
