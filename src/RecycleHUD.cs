/*
 * Drives the recycling HUD. Show turns on the HUD and its number texts, and on the first showing
 * walks the player through help pages while game timing is paused. ShowResults hands the final gem
 * counts to the child RecycleResults and hides the HUD. A static instance, found lazily, lets
 * other scripts such as RecycleTotal reach it, and OnDestroy clears it so the next lookup searches
 * again.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RecycleHUD : MonoBehaviour
{
	private static RecycleHUD m_instance = null;
	public GameObject[] m_Help;
	public GameObject m_HUD;
	public GameObject[] m_Segments;
	public Text[] m_NumberText;
	public RecycleTotal m_RecycleTotal;

	public RecycleResults recycleResults
	{
		get { return m_recycleResults; } 
	}
	void Awake()
	{
		// Includes inactive children so a hidden results panel is still found; if there is none,
		// indexing the empty array throws.
		m_recycleResults = gameObject.GetComponentsInChildren<RecycleResults>(true)[0];
	}

	public static RecycleHUD Instance
	{
		get
		{
			if(m_instance == null)
			{
				m_instance = (RecycleHUD)FindObjectOfType(typeof(RecycleHUD));
			}
			return m_instance;
		}
	}
	public void ShowHelp()
	{
		// Stops a second call from restarting at page 0 while a page is still open.
		if(m_bHelpOpen == true)
		{
			return;
		}
		m_bHelpOpen = true;
		TimingManager.Pause();
		m_HelpPage = 0;
		Singleton<SoundEffectManager>.Instance.PlayClip("paper_menu_appear",1.0f,false,null,false);
		m_Help[m_HelpPage].SetActive(true);
	}
	public void CloseHelp()
	{
		Singleton<SoundEffectManager>.Instance.PlayClip("craft_menu_tick",1.0f,false,null,false);
		m_Help[m_HelpPage].SetActive(false);
		// Each close moves on one page; after the last entry of m_Help the help closes and timing
		// resumes, so a one-page help closes on the first call.
		m_HelpPage++;

		if(m_HelpPage < m_Help.Length)
		{
			m_Help[m_HelpPage].SetActive(true);
		}
		else
		{
			m_bHelpOpen = false;
			TimingManager.UnPause();
		}
	}
	public void Show()
	{

		// The flag is set to 1 just below, so help pages appear only on the first Show for this
		// save data.
		int hideHelp = SaveData.GetInt("ShownRecycleHelp",0);
		if(hideHelp == 0)
		{
			ShowHelp();
		}
		foreach(Text t in m_NumberText)
		{
			t.gameObject.SetActive(true);
		}
		
		SaveData.SetInt("ShownRecycleHelp",1);
		m_HUD.SetActive(true);
	}
	public void ShowResults(int numGems, int numBonusGems, bool bOutOfTime)
 	{
		if(m_recycleResults)
		{
			m_recycleResults.ShowResults(numGems,numBonusGems,bOutOfTime);
		}
		Hide();
	}
	public void Hide()
	{
		m_HUD.SetActive(false);
	}
	private void OnDestroy()
	{
		m_instance = null;	
	}

	[System.NonSerialized]
	private RecycleResults m_recycleResults;
	private int m_HelpPage;
	private bool m_bHelpOpen;
}
