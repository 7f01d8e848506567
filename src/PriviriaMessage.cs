/*
 * A component whose Hide deactivates the GameObject it sits on.
 */
using UnityEngine;

public class PriviriaMessage : MonoBehaviour {
	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
