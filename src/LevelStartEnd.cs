/*
 * Shows the banner at a level's start or end. Each Show method hides every image and text, enables
 * the pieces for one kind of banner, sets localised text and activates the panel. ShowLevelStart
 * also chooses the banner from the current scene and level number, and sends progress analytics.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class LevelStartEnd : MonoBehaviour
{
    /// <summary>
    /// These enum values index m_Images and m_Text directly, so the inspector arrays must list
    /// their items in exactly this order.
    /// </summary>
    enum ImageItems { MayhemImage, BossImage, EyeImage }
    enum TextItems { LevelText, FlybyText, WelvalioBossText, StartText, CompleteText, LevelNumber }

	public Text[] m_Text;
	public Image[] m_Images;

	/// <summary>
	/// Null slots are skipped, so the arrays may leave unused entries empty.
	/// </summary>
	private void Hide()
	{
		for(int n = 0; n < m_Images.Length; ++n) 
		{
			if(m_Images[n] != null) 
			{
				m_Images[n].gameObject.SetActive(false);
			}
		}
		
		for(int n = 0; n < m_Text.Length; ++n) 
		{
			if(m_Text[n] != null) 
			{
				m_Text[n].gameObject.SetActive(false);
			}
		}
	}

	public void HideAll()
	{
		Hide();
		this.gameObject.SetActive(false);
	}

	public void ShowLevelStart(int nLevel)
	{
        // Send out analytics only for the relavant levels
        analytics_events eProgressEvent = analytics_events.none;
        // Level 1 sends nothing, and scenes other than these two send nothing. For nLevel 3 in
        // ArenaCrashSite the event is start_zone_2_2 plus 1, which is start_zone_2_3. The assert
        // only guards the upper end of the range.
        if (nLevel>1)
        {
            switch (LevelLoad.CurrentLevel)
            {
                case LevelLoad.KnownScenes.ArenaCrashSite:
                    // start_zone_2_2, // 85
                    // start_zone_2_3, // 86
                    // start_zone_2_4, // 87
                    // start_zone_2_5, // 88
                    // start_zone_2_6, // 89
                    eProgressEvent = (analytics_events)((int)analytics_events.start_zone_2_2 + nLevel - 2);
                    Starship.Assert(eProgressEvent <= analytics_events.start_zone_2_6, "Phase out of range");
                    analyticsSend.SendEvent( eProgressEvent);
                    break;
                case LevelLoad.KnownScenes.MainRail1:
                    // start_zone_1_2, // 95
                    // start_zone_1_3, // 96
                    // start_zone_1_4, // 97
                    // start_zone_1_5, // 98
                    eProgressEvent = (analytics_events)((int)analytics_events.start_zone_1_2 + nLevel - 2);
                    Starship.Assert(eProgressEvent <= analytics_events.start_zone_1_5, "Phase out of range");
                    analyticsSend.SendEvent( eProgressEvent);
                    break;
            }
        }

        // The order of these checks matters. In BossRail1 only level 1 shows a banner, and every
        // other level leaves the panel untouched. Level 4 is a flyby only in MainRail1. In any
        // other case, level 6 shows Mayhem and reports the CleanStreets achievement.
        if(LevelLoad.CurrentLevel == LevelLoad.KnownScenes.BossRail1)
		{
			if(nLevel == 1)
			{
				ShowBossLevelStart();
			}
		} 
		else if(LevelLoad.CurrentLevel == LevelLoad.KnownScenes.MainRail1 && nLevel == 4)
		{
			ShowFlybyStart();
		} 
		else if(nLevel == 6)
		{
			ShowMayhemStart();
            Achievements.ReportAchievement(Achievements.Achieved.CleanStreets, 100.0);
        } 
		else 
		{
			Hide();
			m_Text[(int)TextItems.LevelText].gameObject.SetActive(true);
			
			m_Text[(int)TextItems.LevelText].text = ScriptLocalization.Get("Level");
			
			m_Text[(int)TextItems.StartText].gameObject.SetActive(true);
			
			m_Text[(int)TextItems.LevelNumber].gameObject.SetActive(true);
			
			// The number is shown with a leading zero, so level 3 reads "03".
			m_Text[(int)TextItems.LevelNumber].text = "0" + nLevel;
			
			this.gameObject.SetActive(true);
		}
	}

	public void ShowBossLevelStart()
	{
		Hide();
		m_Text[(int)TextItems.LevelText].gameObject.SetActive(true);
		m_Text[(int)TextItems.LevelText].text = ScriptLocalization.Get("WelvalioBoss");
		m_Text[(int)TextItems.StartText].gameObject.SetActive (true);
        m_Images[(int)ImageItems.BossImage].gameObject.SetActive (true);
		
		this.gameObject.SetActive(true);
	}

	public void ShowFlybyStart()
	{
		Hide();
		m_Text[(int)TextItems.LevelText].gameObject.SetActive(true);
		m_Text[(int)TextItems.LevelText].text = ScriptLocalization.Get("Flyby");
		m_Text[(int)TextItems.StartText].gameObject.SetActive(true);
        m_Images[(int)ImageItems.EyeImage].gameObject.SetActive(true);

        this.gameObject.SetActive(true);
	}

	public void ShowMayhemStart()
	{
		Hide();
		m_Text[(int)TextItems.LevelText].gameObject.SetActive(true);
		m_Text[(int)TextItems.StartText].gameObject.SetActive(true);
		m_Text[(int)TextItems.LevelText].text = ScriptLocalization.Get("Mayhem");
        m_Images[(int)ImageItems.MayhemImage].gameObject.SetActive(true);
		this.gameObject.SetActive(true);
	}

	/// <summary>
	/// LevelText is enabled here but not given new text, so it shows whatever text was last
	/// assigned to it.
	/// </summary>
	public void ShowLevelComplete(int nLevel)
	{
        Hide();
		m_Text[(int)TextItems.LevelText].gameObject.SetActive(true);
		m_Text[(int)TextItems.CompleteText].gameObject.SetActive(true);
		m_Text[(int)TextItems.LevelNumber].gameObject.SetActive(true);
		m_Text[(int)TextItems.LevelNumber].text = "0" + nLevel;
		this.gameObject.SetActive(true);
		
	}
}
