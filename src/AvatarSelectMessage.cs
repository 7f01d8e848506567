/*
 * Hides this message and hands control to the avatar select section's HUD.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class AvatarSelectMessage : MonoBehaviour
{
    public AvatarSelect m_AvatarSelectSection;
    public void ShowMenu()
    {
        this.gameObject.SetActive(false);
        m_AvatarSelectSection.ShowSelectHUD();
    }
}
