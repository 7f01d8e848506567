/*
 * Holds the wave text, and through HideAll stops this object's Animator playback and deactivates
 * it.
 */
using UnityEngine;
using UnityEngine.UI;


public class WaveStartHUD : MonoBehaviour
{
	public Text m_WaveText;

	// Use this for initialization
	
	public WaveStartHUD()
	{
	}
	public void HideAll()
	{
		Animator anim = gameObject.GetComponent<Animator>();
		anim.StopPlayback();
		gameObject.SetActive(false);
	}
}
