/*
 * Global object reached through Singleton<TheGame>, holding the hero, the current level and three
 * flags. Sections set and read these flags; the tutorial section turns them on at its start and
 * off in EndSection.
 */
using UnityEngine;

/// //////////////////////
/// TheGame : Manages global gamestate and singletons.
/// //////////////////////
public class TheGame : Singleton<TheGame>
{
    public HeroControlScript hero;
	public LevelBase level;

    // useful global settings to help with child levels
    private bool m_inTutorial;
    public bool inTutorial
    {
        get { return m_inTutorial; }
        set { m_inTutorial = value; }
    }

    private bool m_gemsDontExpire;
    public bool gemsDontExpire
    {
        get { return m_gemsDontExpire; }
        set { m_gemsDontExpire = value; }
    }

    private bool m_tapToShootDisabled;
    public bool tapToShootDisabled
    {
        get { return m_tapToShootDisabled; }
        set { m_tapToShootDisabled = value; }
    }

    public ProjectileManager projectileManager
    {
        // Returns ProjectileManager.ActiveInstance on each read instead of storing it.
        get { return ProjectileManager.ActiveInstance; }
    }

    void Awake()
    {
        // Only the tutorial flag is reset here; the other two flags keep their field defaults.
        m_inTutorial = false;
        AudioListener.pause = false;
    }
}
