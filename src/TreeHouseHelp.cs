/*
 * Pauses game timing, plays the message sequence, and unpauses when the last message closes.
 */
using UnityEngine;

public class TreehouseHelp : MonoBehaviour 
{
	public MessageSequence m_Messages;
	
	public void Show()
	{
		TimingManager.Pause();
		m_Messages.Show(OnComplete);
	}
	
	public void OnComplete()
	{
		TimingManager.UnPause();
	}
	
}
