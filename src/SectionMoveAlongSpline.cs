using UnityEngine;

/// ///////////////////////////////////
/// SectionMoveAlongSpline
/// Uses a splined railroad to autotmatically move the player along a predetermined route
/// ///////////////////////////////////
public class SectionMoveAlongSpline : SectionBase
{
    public Spline splineToFollow;
    public bool orientateToCamera = false;
    
    public override void BeginSection()
    {
        HeroControlScript theHero = Singleton<TheGame>.Instance.hero;

        if (splineToFollow != null)
        {
            // Speed is fixed at 1.0 and the spline is skipped when unset. In that case the hero
            // state alone decides when the section ends.
            theHero.BeginFollowSpline(splineToFollow, 1.0f, orientateToCamera);
        }
        base.BeginSection();
    }
    
    public override void EndSection()
    {
        base.EndSection();
    }

    /// /////////////
    /// Internal management of section completion state
    /// /////////////
    public override bool IsSectionActive()
    {
        // Check if we are still following
        HeroControlScript theHero = Singleton<TheGame>.Instance.hero;
        HeroControlScript.HeroState state = (HeroControlScript.HeroState)theHero.currentState;
        // Ends as soon as the hero leaves the spline-follow state. m_isActive, the region and the
        // exit delay are ignored.
        return (state == HeroControlScript.HeroState.HeroFollowSpline);
    }


    public override void HandleGesture(Gesture gesture)
    {
        HeroControlScript theHero = Singleton<TheGame>.Instance.hero;
        theHero.HandleGesture(gesture);
    }
    
    /// /////////////
    /// Core functions
    void Update()
    {
        if (!m_isActive)
            return;
    }
}
