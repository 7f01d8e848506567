/*
 * Every m_flushInterval seconds of frame time, optionally forces a garbage collection and unloads
 * unused assets. The timer resets to zero, so any overshoot past the interval is dropped.
 */
using UnityEngine;

public class FlushEverything : MonoBehaviour {

	public float m_flushInterval;

	public bool m_doGCCollect;
	public bool m_doResourceUnload;

	private float m_timer;

	// Update is called once per frame
	void Update () {

		m_timer += Time.deltaTime;
		if(m_timer > m_flushInterval)
		{
			m_timer = 0.0f;

			if(m_doGCCollect)
			{
				System.GC.Collect();
			}

			if(m_doResourceUnload)
			{
				Resources.UnloadUnusedAssets();
			}
		}
	}
}
