/*
 * Hides the panel while game time is paused and shows it again only after it has hidden it, so
 * other code can hide the panel without it reappearing.
 */
using UnityEngine;

public class WelvalioTargetHUD : MonoBehaviour {
    public GameObject m_Panel;
    public GameObject m_Corners;
    public GameObject m_InnerCircle;
    public GameObject m_Circle;

    private bool bHid = false;

	void Update () {
        if (TimingManager.timeScale == 0.0f)
        {
            bHid = true;
            m_Panel.SetActive(false);
        }
        else if (bHid)
        {
            bHid = false;
            m_Panel.SetActive(true);
        }
	}
}
