/*
 * Called when the timeout display finishes; it hides itself and activates the assigned results
 * object.
 */
using UnityEngine;

public class RecycleTimeout : MonoBehaviour {


	public GameObject m_RecycleResults;

	public void TimeoutFinished()
	{
		gameObject.SetActive(false);
		m_RecycleResults.SetActive(true);
	}

}
