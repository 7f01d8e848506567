using UnityEngine;
using MeleeCombat;

public class ArenaCombatTutorial : ArenaCombat
{
    public enum TutorialGameType
    {
        Pause,
        ShootAll,
        PickupGems,
        Catch,
        Melee,
        Mortar,
        Completed,
    };
    
    public bool m_disableParentSection;
    public TutorialGameType m_tutorialType = TutorialGameType.ShootAll;
    private bool m_bTutorialRun = false;
    private bool m_ShownEndfight;
    
    public override void BeginSection()
    {
        // Disable the shields here to ensure no damage can be received during tutorial
        HeroControlScript theHero = Singleton<TheGame>.Instance.hero;
        // Invulnerability is applied before the base begin and undone in EndSection, so these two
        // must stay paired.
        if (theHero.shield)
        {
            theHero.shield.ForceInvulnerable();
        }

        switch (m_tutorialType)
        {
            case TutorialGameType.ShootAll:
                BeginShootAll();
                break;
            case TutorialGameType.PickupGems:
                BeginPickupGems();
                break;
            case TutorialGameType.Catch:
                BeginCatch();
                break;
            case TutorialGameType.Melee:
                BeginMelee();
                break;
            case TutorialGameType.Mortar:
                BeginMortar();
                break;
            case TutorialGameType.Completed:
                BeginCompleted();
                break;
            default:
                break;
        }

        // The parent is hidden for the tutorial's duration and shown again in EndSection under the
        // same flag.
        if (m_disableParentSection)
        {
            SectionBase parent = Singleton<TheGame>.Instance.level.GetParentSection();
            if (parent != null)
            {
                parent.gameObject.SetActive(false);
            }
        }

        base.BeginSection();
    }

    private void BeginShootAll()
    {
        Singleton<TheGame>.Instance.inTutorial = true;      // make sure deaths aren't tracked
        Singleton<TheGame>.Instance.gemsDontExpire = true;  // make sure the orbs don't expire
        Singleton<TheGame>.Instance.tapToShootDisabled = true;  // don't allow the player to fire just yet

        // Delays are in seconds from section start. The intro must appear before the 15-second
        // tap-shoot prompt, which re-enables firing.
        Invoke("ShowGremlinIntro", 13.0f);
        Invoke("ShowShootAllTutorial", 15.0f);
    }

    private void ShowGremlinIntro()
    {
        if (CharacterIntroductions.Instance)
        {
            CharacterIntroductions.Instance.ShowSpecificIntro(0);
        }
    }

    private void ShowShootAllTutorial()
    {
        // OK the fella is done - begin the tutorial
        Singleton<TheGame>.Instance.tapToShootDisabled = false;
        TutorialMessage.Instance.LoadTutorial(TutorialMessage.TutorialType.TapShoot);
    }

    private void UpdateShootAll()
    {
        // Add any shoot all updates here
    }

    /// <summary>
    /// Force the game to move to the next game type if necessary
    /// </summary>
    public bool IsShootAllActive()
    {
        // Keeps returning true while it switches to Pause and schedules BeginPickupGems after 2
        // seconds. Pause stops this check from running again, so the invoke is scheduled only
        // once.
        if (AreWavesComplete())
        {
            // current game type is to shoot down all the attacks
            m_tutorialType = TutorialGameType.Pause;

            // poised and awaiting the orbs to drop
            Invoke("BeginPickupGems", 2.0f);
        }

        return true;
    }

    private void BeginPickupGems()
    {
        Singleton<TheGame>.Instance.inTutorial = true;      // make sure deaths aren't tracked
        Singleton<TheGame>.Instance.gemsDontExpire = true;  // make sure the orbs don't expire
        Singleton<TheGame>.Instance.tapToShootDisabled = false;  // allow the player to fire

        m_tutorialType = TutorialGameType.PickupGems;
        TutorialMessage.Instance.LoadTutorial(TutorialMessage.TutorialType.SwipeCollect);
    }

    private void UpdatePickupGems()
    {
        // Add any pickup gem specific update for the tutorial here
    }

    private bool IsPickupGemsActive()
    {
        // The pickup phase ends once no orbs remain.
        return Singleton<OrbManager>.Instance.HaveActiveOrbs();
    }

    private void BeginCatch()
    {
        Singleton<TheGame>.Instance.inTutorial = true;      // make sure deaths aren't tracked
        Singleton<TheGame>.Instance.gemsDontExpire = false;  // don't let the orbs expire from now, as we are highlighting the timer
        Singleton<TheGame>.Instance.tapToShootDisabled = true;  // don't allow the player to fire just yet
                
        Invoke("ShowCatchTutorial", 9.0f);
    }

    private void ShowCatchTutorial()
    {
        TutorialMessage.Instance.LoadTutorial(TutorialMessage.TutorialType.TapCatch);
    }

    private void UpdateCatch()
    {
        // Add any catch specific update logic here
    }
    
    public bool IsCatchActive()
    {
        // make sure we complete the wave
        if (AreWavesComplete())
        {
            // or until all orbs are collected
            return Singleton<OrbManager>.Instance.HaveActiveOrbs();
        }

        return true;
    }

    private void BeginMelee()
    {
        Singleton<TheGame>.Instance.inTutorial = true;      // make sure deaths aren't tracked
        Singleton<TheGame>.Instance.gemsDontExpire = false;  // don't let the orbs expire from now, as we are highlighting the timer
        Singleton<TheGame>.Instance.tapToShootDisabled = true;  // don't allow the player to fire just yet

        Invoke("ShowMeleeTutorial", 10.0f);
    }

    private void ShowMeleeTutorial()
    {
        TutorialMessage.Instance.LoadTutorial(TutorialMessage.TutorialType.StartFightbox);
    }

    private void UpdateMelee()
    {
        // Add any melee combat specific updates in here
    }

    private void ShowEndFightTutorial()
    {
        TutorialMessage.Instance.LoadTutorial(TutorialMessage.TutorialType.EndFightBox);
        m_bTutorialRun = true;
    }

    public bool IsMeleeActive()
    {
        // make sure we complete the wave first
        if (AreWavesComplete())
        {
            // The flag ensures the end-fight prompt is scheduled only once, even though this check
            // runs every frame.
            if (!m_ShownEndfight)
            {
                m_ShownEndfight = true;
                Invoke("ShowEndFightTutorial", 0.1f);
            }
            // need to ensure we have played the fightbox end tutorial
            // or until all orbs are collected
            if (!Singleton<OrbManager>.Instance.HaveActiveOrbs() && m_bTutorialRun && !TutorialMessage.Instance.IsActive)
            {
                return false;
            }
        }
        return true;
    }

    private void BeginCompleted()
    {
        TutorialMessage.Instance.LoadTutorial(TutorialMessage.TutorialType.WellDone);
    }

    private void UpdateCompleted()
    {
        // Add any completed specific updates in here
    }
    public bool IsCompletedActive()
    {
        // Nothing to do here - TutorialMessage performs the activation of the completion attack
        return true;
    }

    private void BeginMortar()
    {
        Singleton<TheGame>.Instance.inTutorial = true;      // make sure deaths aren't tracked
        Singleton<TheGame>.Instance.gemsDontExpire = false;  // don't let the orbs expire from now, as we are highlighting the timer
        Singleton<TheGame>.Instance.tapToShootDisabled = true;  // don't allow the player to fire just yet
    }

    private void UpdateMortar()
    {
        // Add any mortar specific update logic here
    }
    
    public bool IsMortarActive()
    {
        // make sure we complete the wave
        if (AreWavesComplete())
        {
            // or until all orbs are collected
            return Singleton<OrbManager>.Instance.HaveActiveOrbs();
        }

        return true;
    }

    protected override void OnUpdate()
    {
        switch (m_tutorialType)
        {
            case TutorialGameType.Pause:
                break;
            case TutorialGameType.ShootAll:
                UpdateShootAll();
                break;
            case TutorialGameType.PickupGems:
                UpdatePickupGems();
                break;
            case TutorialGameType.Catch:
                UpdateCatch();
                break;
            case TutorialGameType.Melee:
                UpdateMelee();
                break;
            case TutorialGameType.Mortar:
                UpdateMortar();
                break;
            case TutorialGameType.Completed:
                UpdateCompleted();
                break;
            default:
                break;
        }

        base.OnUpdate();
    }

    /// <summary>
    /// Restores every global flag set by the Begin* methods, whichever tutorial type ran.
    /// </summary>
    public override void EndSection()
    {
        // Revert Singleton<TheGame> back to allow player deaths and gem timeout to occur
        HeroControlScript theHero = Singleton<TheGame>.Instance.hero;
        if (theHero.shield)
        {
            theHero.shield.EndInvulnerable();
        }

        Singleton<TheGame>.Instance.inTutorial = false;
        Singleton<TheGame>.Instance.gemsDontExpire = false;
        Singleton<TheGame>.Instance.tapToShootDisabled = false;

        if (m_disableParentSection)
        {
            SectionBase parent = Singleton<TheGame>.Instance.level.GetParentSection();
            if (parent != null)
            {
                parent.gameObject.SetActive(true);
            }
        }

        base.EndSection();
    }

    // /////////////////
    // isActive is used to control weither this section is still valid.
    // We could implement custom checks - e.g.: AreaCombat that has wave after wave of enemies being attacking
    // - stop the section when there are no more enemies on screen
    public override bool IsSectionActive()
    {
        // Pause and Completed leave this true, so those types never end the section from here.
        bool active = true;
        if (m_isActive)
        {

            switch (m_tutorialType)
            {
                case TutorialGameType.Pause:
                    break;
                case TutorialGameType.ShootAll:
                    active = IsShootAllActive();
                    break;
                case TutorialGameType.PickupGems:
                    active = IsPickupGemsActive();
                    break;
                case TutorialGameType.Catch:
                    active = IsCatchActive();
                    break;
                case TutorialGameType.Melee:
                    active = IsMeleeActive();
                    break;
                case TutorialGameType.Mortar:
                    active = IsMortarActive();
                    break;
                case TutorialGameType.Completed:
                    IsCompletedActive();
                    break;
                default:
                    break;
            }
        }
        // Overwrites m_isActive every call. The base check then still applies any region exit and
        // exit delay.
        m_isActive = active;
        return base.IsSectionActive();
    }
}
