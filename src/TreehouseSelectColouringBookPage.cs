/*
 * Lets the player pick a colouring-book page and sends the matching ornament to the crafting
 * section. BeginSection pauses timing, hides the mini HUD, opens the page HUD and preselects the
 * first ornament. The HUD's callback unpauses timing, then either fades to crafting or returns to
 * the cancel section.
 */
using UnityEngine;

public class TreehouseSelectColouringBookPage : SectionBase
{
    public TreehouseCutBadge m_sectionOnSelect = null;
    public SectionBase m_sectionOnCancel = null;
    public ColouringHUD m_ColouringBookPageHUD;

    public int m_currentIndex = 0;

    void OnMenuComplete(bool bPageSelected)
    {
	    TimingManager.UnPause();
        if (bPageSelected)
        {
            ProgressItemCraftableOrnament[] ornaments = GameData.Get().GetAllProgressItems<ProgressItemCraftableOrnament>();
            // The page index wraps over the ornament list, so with 5 ornaments page 7 picks index
            // 2.
            m_sectionOnSelect.m_workingCraftableObject = ornaments[m_ColouringBookPageHUD.SelectedPage % ornaments.Length];
            nextSection = m_sectionOnSelect;
            FadeAndGoToNextSection();
        }
        else
        {
          if( MiniHUD.Instance != null)
          {
            MiniHUD.Show();
          }
            nextSection = m_sectionOnCancel;
            m_isActive = false;
        }
    }
  
    public override void BeginSection()
    {
      base.BeginSection();
	  TimingManager.Pause();
      
      if( MiniHUD.Instance != null)
      {
        MiniHUD.Instance.Hide();
      }


      m_ColouringBookPageHUD.m_CompleteCallback = OnMenuComplete;
        m_ColouringBookPageHUD.gameObject.SetActive(true);
      
        ProgressItemCraftableOrnament[] ornaments = GameData.Get().GetAllProgressItems<ProgressItemCraftableOrnament>();
        // The crafting section always holds a valid item, even before a page is picked.
        m_sectionOnSelect.m_workingCraftableObject = ornaments[0];
    }

    public override void EndSection()
    {
        base.EndSection();
    }
}
