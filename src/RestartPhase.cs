/*
 * Clicking this object's collider calls HUDSettings.Restart.
 */
using UnityEngine;

public class RestartPhase : MonoBehaviour 
{
	void OnMouseDown()
	{
        HUDSettings.Restart();
	}
}
