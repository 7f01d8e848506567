/*
 * Holds public references to a menu's title, item images, buttons, text and fill image, which
 * Unity serializes for assignment in the Inspector; it defines no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;
using ArabicSupport;

public class CraftMenu : MonoBehaviour {

    public Text m_Title;
    public Image[] m_Items;
    public Button m_TickButton;
    public Button m_CloseButton;
    public Image m_TickButtonDisabled;
    public Image m_ImageChickletFill;
    public Text m_GemText;
    public Image m_GemBackground;
    public Text m_HelpText;
    public Button m_ScrollDownButton;
    public Button m_ScrollUpButton;

}
