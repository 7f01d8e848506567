/*
 * A world trigger, drawn red, that ends the current rail section when fired. It moves to the next
 * section or loads the next Unity scene, then stops the rail camera from following the hero.
 */
using UnityEngine;

public class RailEndTrigger : WorldTrigger
{    
    protected override void Awake()
    {
        m_color = Color.red;
        base.Awake();
    }

    //-----------------------------------------------------------------------------------

    protected override void Trigger()
    {
        base.Trigger();
     
        SectionBase section     = Singleton<TheGame>.Instance.level.currentSection;
        // A scene load is chosen only when there is no valid next section and a next scene is set;
        // in every other case it advances the section.
        if (section.NextValidSection())
        {
            section.FadeAndGoToNextSection();
        }
        else if (section.nextUnityScene != LevelLoad.KnownScenes.None)
        {
            section.FadeAndLoadUnityScene();
        }
        else
        {
            section.FadeAndGoToNextSection();
        }
        
        // Stop the camera following the hero.
        if(RailCam.GetActiveInstance() != null)
        {
            RailCam.GetActiveInstance().updateLocation = false;
        }
    }
}
