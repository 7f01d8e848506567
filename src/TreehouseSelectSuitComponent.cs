/*
 * Waits for the player to pick a suit component in the progress menu, polling the menu each frame.
 * An unlocked choice ends the section and records the selection. An exit request with no choice
 * ends it with nothing selected. If the base class is fading to a pushed section, the exit is
 * deferred until this section returns to the foreground.
 */
using UnityEngine;

public class TreehouseSelectSuitComponent : SectionBase {

  private ProgressItemSuitComponent m_selected;
  /// <summary>
  /// Records an exit requested during a push fade, so MovingToForeground can finish it.
  /// </summary>
  bool m_exitOnReturnFromPush = false;

  public ProgressItemSuitComponent SelectedComponent
  {
    get { return m_selected; }
    set { m_selected = value; }
  }


  public override void BeginSection()
  {
    InfoBox.Instance.DismissInfoBox();
    ProgressUI.Instance.ShowMenu();
    m_exitOnReturnFromPush = false;
    base.BeginSection();
  }

  public override void EndSection()
  {
    ProgressUI.Instance.HideMenu();
    m_exitOnReturnFromPush = false;
    base.EndSection();
		
  }


  public override void UIButtonClicked(string id)
  {
    Starship.Log("Tapped on UI button : " + id);
   
  }

  protected override void OnUpdate()
  {
    ProgressItemSuitComponent progress = ProgressUI.Instance.SelectedComponent;

    if (progress == null)
    {
      // With no selection, the section stays open unless the menu asks to exit crafting.
      if (ProgressUI.ShouldExitCrafting)
      {
        if (!m_fadingToPushSection)
        {
          m_isActive = false;
        }
        else
        {
          m_exitOnReturnFromPush = true;
        }
      }

      return;
    }

    // Locked components are ignored, and the section keeps waiting.
    if (progress.progressState == ProgressItem.ProgressState.Locked)
    {
      Starship.Log("Can't use locked suit component");
      return;
    }

    m_selected = progress;

    if (!m_fadingToPushSection)
    {
      m_isActive = false;
    }
    else
    {
      m_exitOnReturnFromPush = true;
    }
  }

  /// <summary>
  /// Completes an exit that was deferred while a pushed section was active.
  /// </summary>
  protected override void MovingToForeground(SectionBase previousSection)
  {
    if (m_exitOnReturnFromPush)
    {
      m_exitOnReturnFromPush = false;
      m_isActive = false;
    }
  }
}
