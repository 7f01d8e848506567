using UnityEngine;

/// ////////////////////////////
/// ArenaCombat : Implementation of SectionArenaProjectileCombat
/// ////////////////////////////
public class ArenaCombat : SectionArenaProjectileCombat
{
    /// ///////////////////
    /// Designer controlled fields
    public bool m_exitOnAllDead;
    public TutorialMessage m_Tutorial;
    public override void BeginSection()
    {
        base.BeginSection();
        if (m_Tutorial != null)
        {
            m_Tutorial.gameObject.SetActive(true);
            m_Tutorial.CheckStartTutorial();
        }
    }
    
    /// ///////////////////
    /// Handle UI gestures
    public override void HandleGesture(Gesture gesture)
    {
        base.HandleGesture(gesture);
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
    }

    /// /////////////////
    /// isActive is used to control weither this section is still valid.
    /// We could implement custom checks - e.g.: AreaCombat that has wave after wave of enemies being attacking
    /// - stop the section when there are no more enemies on screen
    public override bool IsSectionActive()
    {
        // Only bad guys flagged as needing to die are checked. All other enemies may still be
        // alive when the section ends.
        if (m_exitOnAllDead && AreWavesComplete())
        {
            // If waves are complete, and the adds are no longer needed for completion, then we can exit this section
            foreach (BadGuyInterface badguy in badGuys)
            {
                if (badguy.NeedsToDieForSectionCompletion())
                {
                    if (!badguy.GetHealth().isDead)
                    {
                        // break if we have found a non dead badguy
                        return true;
                    }
                }
            }

            // Clearing the flag passes control to the base check, which still honours m_exitDelay.
            m_isActive = false;
        }

        return base.IsSectionActive();
    }

    public void PlayerHasBeenKilled()
    {
        foreach (BadGuyInterface badGuy in badGuys)
        {
            badGuy.ClearAttackTarget();
        }
    }
}
