using UnityEngine;

/// /////////////////////////////
/// SectionLevelSwitch
/// An instant transition section that instructs the game to load a new level when activated
/// /////////////////////////////
public class SectionLevelSwitch : SectionBase
{
    public LevelLoad.KnownScenes m_sceneToLoad = LevelLoad.KnownScenes.None;

    protected override void OnAwake()
    {
        base.OnAwake();
    }

    public override void BeginSection()
    {
        base.BeginSection();

        // The switch is issued straight after the base begin, with no fade or wait.
        Singleton<LevelLoad>.Instance.SwitchScene(m_sceneToLoad, true);
    }
}
