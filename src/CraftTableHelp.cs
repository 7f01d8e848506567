/*
 * Runs a paged help overlay for the craft table. It shows one entry of m_HelpPages at a time while
 * game timing is paused and the crafting HUD is hidden. Start shows the help once per save, using
 * the "ShownCraftHelp" flag. ReShow replays it on demand with tick buttons turned on. NextPage,
 * PreviousPage and CloseHelp move between pages, and closing unpauses timing and brings the HUD
 * back.
 */
using UnityEngine;
using I2.Loc;

public class CraftTableHelp : MonoBehaviour 
{
	public GameObject[] m_HelpPages;
	public GameObject m_CraftHUD;
	/// <summary>
	/// Set only by ReShow. Once it is set, every page that ActivatePage shows also shows its tick
	/// button, and Start no longer hides this object.
	/// </summary>
	private bool m_bShowTicks;
	private int m_nPage;
	
	private void ActivatePage()
	{
		m_HelpPages [ m_nPage ].SetActive(true);
		if(m_bShowTicks)
		{
			// A page without a CraftHelp, or one whose m_TickButton is unset, is shown without a
			// tick button.
			CraftHelp h = m_HelpPages[m_nPage].GetComponent<CraftHelp>();
			if(h && h.m_TickButton)
				h.m_TickButton.SetActive(true);
		}
	}
	
	private void StartHelp()
	{
		TimingManager.Pause();
		m_nPage = 0;
		m_CraftHUD.SetActive(false);
		ActivatePage();
	}
	
	
	private void Start()
	{
		if(SaveData.GetInt("ShownCraftHelp", 0) == 0)
		{
			SaveData.SetInt("ShownCraftHelp", 1);
			StartHelp ();
		}
		else if(m_bShowTicks == false)
		{
			// If ReShow activated this object before its first Start, m_bShowTicks is already true
			// here, so the help stays visible.
			gameObject.SetActive (false);
		}
	}
	
	public void ReShow()
	{
		Singleton<SoundEffectManager>.Instance.PlayClip(@"craft_menu_tick");
		m_nPage = 0;
		if(!gameObject.activeInHierarchy)
			gameObject.SetActive(true);
		m_bShowTicks = true;
		StartHelp ();
		// StartHelp has already shown page 0, so this restarts that page's CraftHelp from its
		// beginning.
		CraftHelp h = m_HelpPages[0].GetComponent<CraftHelp>();

		if(h) h.Restart();
	}
	
	public void PreviousPage()
	{
		if( m_nPage > 0)
		{
			Singleton<SoundEffectManager>.Instance.PlayClip(@"Paper_Menu_Down");

			m_HelpPages [ m_nPage ].SetActive(false);
			m_nPage--;
			ActivatePage();
		}
	}

	public void CloseHelp()
	{
		// NextPage increments past the last page before calling here. With 3 pages, m_nPage is 3
		// and there is no page to hide.
		if(m_nPage < m_HelpPages.Length)
			m_HelpPages[ m_nPage ].SetActive(false);
		TimingManager.UnPause();
		m_CraftHUD.SetActive(true);
		gameObject.SetActive (false);
		Singleton<SoundEffectManager>.Instance.PlayClip (@"craft_menu_tick");
	}

	public void NextPage()
	{
		m_HelpPages [ m_nPage ].SetActive(false);
		m_nPage++;
		if(m_nPage < m_HelpPages.Length)
		{
			Singleton<SoundEffectManager>.Instance.PlayClip(@"Paper_Menu_Up");
			ActivatePage();
		}
		else
		{
			CloseHelp();
		}
	}

}
