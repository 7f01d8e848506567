/*
 * A mouse click on this object's collider hands off to HUDSettings.ExitToTreehouse.
 */
using UnityEngine;

public class ExitToTreehouse : MonoBehaviour 
{
	void OnMouseDown()
	{
		HUDSettings.ExitToTreehouse();
	}
}
