/*
 * Forwards an intro's completion callback to the Welvalio intro handler so it hides.
 */
using UnityEngine;

public class CharacterIntroWelvalio : MonoBehaviour {

    public WelvalioIntro m_IntroHandler;

    public void OnComplete()
    {
        m_IntroHandler.HideIntro();
    }

    
}
