/*
 * Shows a list of MessageBoxes one after another. Each box's close calls OnMessageClosed, which
 * shows the next box and reports its index to OnChange; after the last box it calls OnComplete.
 */
using System;
using UnityEngine;

public class MessageSequence : MonoBehaviour {
	
	public MessageBox[] m_MessageList;
	private Action m_OnComplete;
	private Action<int> m_OnChange;

	private int m_CurrentMessage;
	
	public void Show(Action OnComplete = null, Action<int> OnChange = null)
	{
		m_CurrentMessage = 0;
		// With an empty list nothing is shown, and OnComplete is not called from here.
		if(m_MessageList.Length > 0)
			m_MessageList[0].Show(OnMessageClosed);
		
		m_OnChange = OnChange;
		m_OnComplete = OnComplete;
	}
	
	public void OnMessageClosed()
	{
		m_CurrentMessage ++;
		if(m_CurrentMessage < m_MessageList.Length)
		{
			m_MessageList[m_CurrentMessage].Show(OnMessageClosed);
			if (m_OnChange != null)
				m_OnChange(m_CurrentMessage);
				
		}
		else if( m_OnComplete != null )
		{
			m_OnComplete();
		}
	}
}
