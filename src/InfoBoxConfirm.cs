/*
 * Animates the confirm box in and out. OnHideComplete deactivates the box and reports to InfoBox,
 * which runs the close action stored by ShowConfirmLocalised.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfoBoxConfirm : MonoBehaviour {
	public Text m_Text;
	private Animator m_Animator;
	
	public void Show()
	{
		// The Animator is fetched lazily, so Show and Hide work whichever is called first.
		if(m_Animator == null)
			m_Animator = GetComponent <Animator>();
		
		Singleton<SoundEffectManager>.Instance.PlayClip(@"paper_menu_appear");

		m_Animator.enabled = true;
		m_Animator.Play("Show");		
	}
	
	public void Hide()
	{
		if(m_Animator == null)
			m_Animator = GetComponent<Animator>();
		
		Singleton<SoundEffectManager>.Instance.PlayClip(@"craft_menu_tick");

		m_Animator.Play("Hide");		
	}
	
	public void OnHideComplete()
	{
		gameObject.SetActive (false);
		InfoBox.Instance.OnConfirmClosed();
	}
}
