/*
 * Closes the crafting sequence for a suit piece: it moves the hero, reads the crafted item from
 * the crafting section and chooses the follow-up. When the totem unlocker has totems, it reports
 * the achievement and either shows the totems after 1.5 seconds, leaving the dialog to the
 * foreground move, or enables them and starts the dialog at once. Otherwise it picks a crafted,
 * boot or perfect-helmet message, or finishes directly. Every message chain ends in Finish, which
 * clears m_isActive.
 */
using UnityEngine;

public class CraftedItemCutsceneEndSection : SectionBase
{
    public Transform m_playerTransform;
	public TreehouseCutBadge m_craftingSection;
    public SuitCustomizer m_targetSuitCustomizer;
	public TotemUnlocking m_totemUnlocker;
	private bool m_showCutawaySequence = false;				// true if the cutaway animation needs to play through
	private bool m_bUnlockedTotem = false;
	private ProgressItemSuitComponent m_suitComponent;

	public override void BeginSection() 
    {
        base.BeginSection();
        
        if(m_playerTransform != null)
        {
            Singleton<TheGame>.Instance.hero.TeleportToTransform(m_playerTransform);
        }

		// The crafting section must have crafted a suit component; any other craftable fails the
		// assert.
		Starship.Assert(m_craftingSection.m_workingCraftableObject is ProgressItemSuitComponent, "Crafted item cutscene shouldn't be called except for suit pieces");
		m_suitComponent = m_craftingSection.m_workingCraftableObject as ProgressItemSuitComponent;

		Starship.Assert(m_totemUnlocker != null, "Totem unlocker is required");
		m_bUnlockedTotem = m_totemUnlocker.HasTotemsToUnlock();

		if(!m_bUnlockedTotem)
		{
			int itemCount = ProgressUI.Instance.NumberOfCompletedItems();

            // True when the last item was the right-only level-1 boot and both level-1 boots
            // aren't yet owned.
            bool bLastSingleBootUpgradeCompleted = false;
            if (TreehouseCutBadge.LastSuitItem == GameData.SuitUpgrade.Upgrade_FlightBoots_Lvl1_RightOnly
                && !GameData.HasSuitUpgrade(GameData.SuitUpgrade.Upgrade_FlightBoots_Lvl1_Both))
            {
                bLastSingleBootUpgradeCompleted = true;
            }

			if (TreehouseCutBadge.FirstCrafted || bLastSingleBootUpgradeCompleted)
			{
				if(m_suitComponent.m_Achievement != Achievements.Achieved.NONE)
				{
				    Achievements.ReportAchievement(m_suitComponent.m_Achievement, 100.0);
				}

				// With exactly one completed item, the crafted message leads to the perfect-helmet
				// message before finishing.
				if(itemCount == 1)
				{
					InfoBox.Instance.ShowConfirmLocalised(m_suitComponent.CraftedMessage, ShowPerfectMessage);
					return;
				}
				else if (TreehouseCutBadge.LastSuitItem == GameData.SuitUpgrade.Upgrade_FlightBoots_Lvl2_LeftOnly ||
					TreehouseCutBadge.LastSuitItem == GameData.SuitUpgrade.Upgrade_FlightBoots_Lvl2_RightOnly )
				{
					// A single level-2 boot gets the both-boots message once the pair is owned,
					// else the one-boot message.
					if (GameData.HasSuitUpgrade(GameData.SuitUpgrade.Upgrade_FlightBoots_Lvl2_Both))
					{
						InfoBox.Instance.ShowConfirmLocalised("BootsUpgrade", Finish);
					}
					else
					{
						InfoBox.Instance.ShowConfirmLocalised("OneBootUpgrade", Finish);
					}
				}
				else
				{
					InfoBox.Instance.ShowConfirmLocalised(m_suitComponent.CraftedMessage, Finish);
				}
				return;
			}

			// Neither a first craft nor the single-boot case, so no message is shown.
			Finish ();
			return;
		}

		if(m_suitComponent.m_Achievement != Achievements.Achieved.NONE)
		{
		    Achievements.ReportAchievement(m_suitComponent.m_Achievement, 100.0);
		}

		if(m_showCutawaySequence)
		{
			Invoke ("ShowTotemsDelayed", 1.5f);
		}
		else
		{
			m_totemUnlocker.EnableUnlockedTotems(false);
			DoTotemDialog();
		}
	}

	void ShowTotemsDelayed()
	{
		m_totemUnlocker.EnableUnlockedTotems(true);
	}

	public void ShowSecretMessage()
    {
        InfoBox.Instance.ShowConfirmLocalised("SecretEntrance", Finish);
	}

	public void ShowRailMessage()
	{
        InfoBox.Instance.ShowConfirmLocalised("AfteropeningRail", Finish);
	}

	public void ShowPerfectMessage()
    {
        InfoBox.Instance.ShowConfirmLocalised("PerfectHelmet", Finish);
	}

	/// <summary>
	/// The first time totems unlock, a save flag is set and the crafted message leads to the
	/// secret-entrance message. Later, if the last crafted item is the level-1 left-only boot, it
	/// leads to the rail message instead; otherwise it goes straight to Finish.
	/// </summary>
	void DoTotemDialog()
	{
		int shownMessage = SaveData.GetInt("shownPriviriaMessage", 0);

		if(m_bUnlockedTotem && shownMessage == 0)
		{
			SaveData.SetInt("shownPriviriaMessage", 1);
            InfoBox.Instance.ShowConfirmLocalised(m_suitComponent.CraftedMessage, ShowSecretMessage);
			return;
		}
		else
		{			
			ProgressItemSuitComponent lastitem =  ProgressUI.GetLastCrafted();
			
			if(lastitem)
			{
					switch(lastitem.name)
					{
					case "Upgrade_FlightBoots_Lvl1_LeftOnly":
						InfoBox.Instance.ShowConfirmLocalised(m_suitComponent.CraftedMessage, ShowRailMessage);
						return;
					}
			}
		}

        InfoBox.Instance.ShowConfirmLocalised( m_suitComponent.CraftedMessage, Finish);
	}    
    
	protected override void MovingToForeground(SectionBase previousSection) 
	{
		// With the cutaway sequence, the dialog waits until this section returns to the
		// foreground.
		if(m_showCutawaySequence)
		{
			DoTotemDialog();
		}
		
		base.MovingToForeground(previousSection);
    }
    
    public override void EndSection()
    {
        base.EndSection();
    }

    public void Finish()
    {
        m_isActive = false;
    }

    public override void UIButtonClicked(string id) 
    {
        if (id == "Finished")
        {
            Finish();
        }
    }
}
