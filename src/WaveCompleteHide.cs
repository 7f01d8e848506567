/*
 * HideAll stops this object's Animator playback and then deactivates the object.
 */
using UnityEngine;

public class WaveCompleteHide : MonoBehaviour
{

	// Use this for initialization

	public WaveCompleteHide()
	{
	}


	public void HideAll()
	{
		Animator anim = gameObject.GetComponent<Animator>();
		anim.StopPlayback();
		gameObject.SetActive(false);
	}
}
