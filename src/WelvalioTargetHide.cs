/*
 * Deactivates the assigned HUD object when HideHUD is called.
 */
using UnityEngine;

public class WelvalioTargetHide : MonoBehaviour {
    public GameObject m_HudObject;

    public void HideHUD()
    {
        m_HudObject.SetActive(false);
    }


}
