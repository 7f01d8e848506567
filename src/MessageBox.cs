/*
 * A popup that shows in one of three styles. AudioHide plays "Popdown" without a close button.
 * CloseButton and Hold both play "PopdownHold", and only CloseButton shows the button. Close plays
 * "PopdownHide", while Hide deactivates the popup and calls the action given to Show.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MessageBox : MonoBehaviour 
{
	public enum PopupType { AudioHide, CloseButton, Hold };
	public PopupType m_PopupType;
	public Button m_CloseButton;
	private Animator m_Animator;
	
	public Text m_Text;
	
	private Action m_OnClose;
	
	void GetAnimator()
	{
		// The animator starts disabled on every Show, and each popup type enables it again before
		// playing.
		m_Animator = GetComponent<Animator>();
		if(m_Animator)
			m_Animator.enabled = false;
	}
	
	public void Hide()
	{
		gameObject.SetActive(false);
		if(m_OnClose != null)
			m_OnClose();
	}
	
	public void Close()
	{
		// Close needs an Animator; without one it does nothing.
		if(m_Animator)
		{
			Singleton<SoundEffectManager>.Instance.PlayClip(@"craft_menu_cross");
			m_Animator.Play("PopdownHide");
		}
	}
	
	public void Show(Action OnClose = null)
	{
		m_OnClose = OnClose;
		gameObject.SetActive(true);
		GetAnimator();
		
		switch(m_PopupType)
		{
		case PopupType.AudioHide:
		{
			m_CloseButton.gameObject.SetActive(false);
			m_Animator.enabled = true;
			m_Animator.Play ("Popdown");
		}
			break;
			
		case PopupType.CloseButton:
		{
			m_CloseButton.gameObject.SetActive(true);
			m_Animator.enabled = true;
			
			///WORKAROUND FOR N5-40 
			m_Animator.Play ("PopdownHold");
			m_Animator.enabled = true;
			///WORKAROUND FOR N5-40
		}
			break;
		case PopupType.Hold:
		{
			m_CloseButton.gameObject.SetActive(false);
			m_Animator.enabled = true;
			m_Animator.Play ("PopdownHold");
		}
			break;
		}
	}
}
