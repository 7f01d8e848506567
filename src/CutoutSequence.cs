/*
 * Loops a cutting demonstration. A hand animation plays, and each finished cut reveals the next
 * mask in m_Masks. After the last mask the cut background shows for m_RestartDelay seconds before
 * everything restarts. Update times that delay with TimingManager.realDeltaTime.
 */
using UnityEngine;

public class CutoutSequence : MonoBehaviour {

	public GameObject[] m_Masks;
	public GameObject m_Hand;

	public GameObject m_Background;
	public GameObject m_BackgroundCut;

	public float m_RestartDelay = 2;
	
	/// <summary>
	/// Index of the current mask. NextMask ends the cycle once it reaches m_Masks.Length; with 3
	/// masks, the third increment ends it.
	/// </summary>
	private int m_nMask;

	private State m_State;
	private float m_fTimer;

	public enum State
	{
		Idle,
		RestartDelay
	}
	
	private void ActivateMask()
	{
		m_Masks[m_nMask].SetActive(true);
		Animator anim = m_Masks[m_nMask].GetComponent<Animator>();
		anim.Play("Cutout");
	}
	
	public void StartHelp()
	{
		m_nMask = 0;
		m_Hand.SetActive(true);
		m_State = State.Idle;
		m_Background.SetActive(true);
		m_BackgroundCut.SetActive(false);

		// Kick off the original animation
		Animator anim = m_Hand.GetComponent<Animator>();
		anim.Play("Cut");

	}

	private void Start ()
	{
		StartHelp();
	}

	public void Restart()
	{
		// Reset all the animations
		m_nMask = 0;
		m_Background.SetActive(true);
		m_BackgroundCut.SetActive(false);
		
		// Turning the hand off and back on resets its animator before "Cut" replays from the
		// start.
		m_Hand.SetActive(false); // Stop the anim
		m_Hand.SetActive(true); // Start it again
		Animator anim = m_Hand.GetComponent<Animator>();
		anim.Play("Cut");
		anim.playbackTime = 0;
	}

	private void Update ()
	{
		// The timer grows in every state, and OnAnimEnded zeroes it so the delay counts from the
		// end of the cycle.
		m_fTimer += TimingManager.realDeltaTime;

		switch(m_State)
		{
			case State.RestartDelay:
			{
				if(m_fTimer > m_RestartDelay )
				{
					Restart();
					m_State = State.Idle;
				}
			}
			break;
		}

	
	}

	public void OnAnimEnded()
	{
		m_Background.SetActive(false);
		m_BackgroundCut.SetActive(true);
		foreach(GameObject mask in m_Masks)
			mask.SetActive(false);
		m_fTimer = 0;
		m_State = State.RestartDelay;
	}
	
	public void NextMask()
	{
		m_nMask++;
		if(m_nMask >= m_Masks.Length)
		{
			OnAnimEnded();
		}
		else
		{
			ActivateMask();
		}
	}
}
