/*
 * A magenta world trigger that, when fired, sets the hero's evade flag to m_enableEvade, turning
 * evasion on or off from then on.
 */
using UnityEngine;

public class RailEvadeEnableTrigger : WorldTrigger
{   
    public bool m_enableEvade = true;

    protected override void Awake()
    {
        m_color = Color.magenta;
        base.Awake();
    }

    //-----------------------------------------------------------------------------------

    protected override void Update()
    {
        base.Update();
    }

    //-----------------------------------------------------------------------------------

    protected override void Trigger()
    {
        base.Trigger();
        HeroControlScript hero = Singleton<TheGame>.Instance.hero;
        hero.evadeEnabled = m_enableEvade;
    }
}
