/*
 * Forwards an intro's completion callback to its handler so the handler hides the intro.
 */
using UnityEngine;

public class CharacterIntro : MonoBehaviour {

    public CharacterIntroductions m_IntroHandler;

    public void OnComplete()
    {
        m_IntroHandler.HideIntro();
    }

    
}
