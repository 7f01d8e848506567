/*
 * Button handlers on a tutorial page prefab that forward to the scene's TutorialMessage, doing
 * nothing when none exists.
 */
using UnityEngine;

public class TutorialNextPageButton : MonoBehaviour {

	public GameObject m_Tick;
	public GameObject m_Next;
	public GameObject m_Previous;
	public GameObject m_MessageBox;
	public GameObject m_MessageBoxText;

	/// <summary>
	/// Called by TutorialMessage.LoadPage for gauntlet pages: shows the Next and Previous arrows
	/// and hides the tick and message box.
	/// </summary>
	public void GauntletVersion()
	{
		if(m_Tick)
		{
			m_Tick.SetActive(false);
		}
		if(m_Next)
		{
			m_Next.SetActive(true);
		}
		if(m_Previous)
		{
			m_Previous.SetActive(true);
		}
		if(m_MessageBox)
		{
			m_MessageBox.SetActive(false);
		}
		if(m_MessageBoxText)
		{
			m_MessageBoxText.SetActive(false);
		}
	}

	public void NextPage()
	{
		if(TutorialMessage.Instance)
		{
			TutorialMessage.Instance.NextPage();
		}
	}

	public void PreviousPage()
	{
		if(TutorialMessage.Instance)
		{
			TutorialMessage.Instance.PrevPage();
		}
	}

	public void EndTutorial()
	{
		if(TutorialMessage.Instance)
		{
			TutorialMessage.Instance.EndTutorial();
		}
	}
}
