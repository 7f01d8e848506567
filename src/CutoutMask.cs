/*
 * Forwards animation events from one mask to its CutoutSequence: a finished cut moves on to the
 * next mask, and an ended animation starts the restart delay.
 */
using UnityEngine;

public class CutoutMask : MonoBehaviour {

	public CutoutSequence m_SequenceHandler;
	
	public void CutComplete()
	{
		m_SequenceHandler.NextMask();
	}
	
	public void AnimComplete()
	{
		m_SequenceHandler.OnAnimEnded();
	}
	
	
}
