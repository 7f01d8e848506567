/*
 * Hands movement to the hero's touch navigation: BeginSection switches the hero's state before the
 * base setup, and every gesture the section receives is forwarded to the hero.
 */
using UnityEngine;

/// ////////////////////////////
/// SectionTouchNavigate
/// Section implementation to allow player to start navigating the environment via touch
/// ////////////////////////////
public class SectionTouchNavigate : SectionBase
{
    /// /////////////////
    /// Overides
    public override void HandleGesture(Gesture gesture)
    {
        HeroControlScript theHero = Singleton<TheGame>.Instance.hero;
        theHero.HandleGesture(gesture);
    }

    public override void BeginSection()
    {
        HeroControlScript theHero = Singleton<TheGame>.Instance.hero;
        theHero.SetState(HeroControlScript.HeroState.HeroUseTouchNavigation);

        base.BeginSection();


    }

    public override void EndSection()
    {
        base.EndSection();
    }
}
