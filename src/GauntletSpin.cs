/*
 * Spins its transform about local z relative to its parent, at RotateRate degrees per second of
 * real time.
 */
using UnityEngine;

public class GauntletSpin : MonoBehaviour {

	public float RotateRate = 1.0f;
	private float m_fTimer = 0.0f;
	
	void Start () {
		m_fTimer = 0.0f;
	}
	
	// Update is called once per frame
	void Update () 
	{
		m_fTimer +=  TimingManager.realDeltaTime;
		transform.rotation = transform.parent.rotation * Quaternion.Euler(0.0f, 0.0f, RotateRate * m_fTimer);
	}
}
