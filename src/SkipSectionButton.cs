/*
 * Disables its own GameObject on Awake and has a click handler with an empty body.
 */
using UnityEngine;

public class SkipSectionButton : MonoBehaviour {
	void Awake()
	{
		gameObject.SetActive(false);
	}

	public void OnClick()
	{
	}
}
