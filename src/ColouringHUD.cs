/*
 * Runs the colouring book page picker. On enable it fills one page slot per craftable ornament:
 * unlocked ones show their page, locked ones show the points they need, and a first or repeat
 * visit is recorded. Picking a page or cancelling hides the HUD and reports true or false through
 * m_CompleteCallback, and disabling releases the page materials.
 */
using System;
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;

public class ColouringHUD : MonoBehaviour
{
	public Image[] m_Locks;
	public Text[] m_Text;
	public Image[] m_GemBoxes;
	public RawImage[] m_Pages;
	
	public Action<bool> m_CompleteCallback = null;
	
	int m_SelectedPage = 0;
	public int SelectedPage{ get{ return m_SelectedPage; } }

    public void OnEnable()
	{
        ProgressItemCraftableOrnament[] items = GameData.Get().GetAllProgressItems<ProgressItemCraftableOrnament>();

        int index = 0;

        Singleton<SoundEffectManager>.Instance.PlayClip("paper_menu_appear");

		// Slots are filled in item order, so m_Pages, m_Locks, m_GemBoxes and m_Text need at least
		// as many entries as there are ornaments.
		foreach(var p in items)
		{
            RawImage ui = m_Pages[index];

            Material m = p.GetSurfaceMaterial();
            ui.material = m;
            ui.texture = m.mainTexture;

            if (p.progressState != ProgressItem.ProgressState.Locked) 
			{
				m_Locks[index].gameObject.SetActive(false);
				m_GemBoxes[index].gameObject.SetActive(false);
				m_Text[index].gameObject.SetActive(false);
				ui.gameObject.SetActive(true);
			} 
			else 
			{
				m_Text[index].text = p.m_playPointsRequired.ToString();
			}
			
			index++;
		}

        // track if first time 
        bool bFirstTime = SaveData.GetBool("ColouringBookFound", true);
        if (bFirstTime)
        {
            analyticsSend.SendEvent(analytics_events.colouring_found);
            SaveData.SetBool("ColouringBookFound", false);
        }
        else
        {
            analyticsSend.SendEvent(analytics_events.colouring_revisit);
        }
    }

    public void OnDisable()
    {
        foreach (var p in m_Pages)
        {
            Texture t = p.texture;
            Material m = p.material;

            p.texture = null;
            p.material = null;

            if (m != null)
            {
                DestroyImmediate(m);
            }

            // Only textures with this name are destroyed; any other texture is just unassigned.
            if (t != null && t.name == "DeleteMeWhenFinished")
            {
                DestroyImmediate(t);
            }
        }
        GC.Collect();
    }

    public void OpenPage(int nPage)
	{
		this.gameObject.SetActive(false);
		m_SelectedPage = nPage;
		Singleton<SoundEffectManager>.Instance.PlayClip("craft_select");
        // Page indices start at zero, so nPage 0 sends the page1 event and nPage 2 sends the event
        // two entries after it.
        analyticsSend.SendEvent( analytics_events.clrgame_session_open_clrbook_page1 + nPage );

        // SetActive(false) above runs OnDisable at once, so the page materials are already
        // released when the callback runs.
        if (m_CompleteCallback != null)
		{
			m_CompleteCallback(true);
		}
	}
	
	public void CancelColouring()
	{
		Singleton<SoundEffectManager>.Instance.PlayClip("craft_menu_cross");
		this.gameObject.SetActive(false);
		
		if (m_CompleteCallback != null)
		{
			m_CompleteCallback(false);
		}
	}
}
