/*
 * Shows the player's playpoint total in a HUD element. The element is found in the scene on first
 * use and cached until it is destroyed. Show reactivates every child, plays the Show animation
 * with the FlashGems flag and refreshes the number.
 */
using UnityEngine;
using UnityEngine.UI;

public class OrbHUD : MonoBehaviour
{
    public Text m_TextItem;

    private static OrbHUD m_instance;

    public void UpdatePlayPoints()
    {
        // The Text is looked up again on each call, which replaces whatever was assigned to
        // m_TextItem.
        m_TextItem = this.gameObject.GetComponentInChildren<Text>(true);
        GameData.Get().GetPlaypointsItem();
        if (m_TextItem != null)
        {
            m_TextItem.text = GameData.Get().GetPlaypointsItem().m_numPlaypoints.ToString();
        }
    }

    public static OrbHUD Instance
    {
        get
        {
            if (m_instance == null)
                m_instance = FindObjectOfType<OrbHUD>();
            return m_instance;
        }
    }

    public static void Show(bool bFlash = false)
    {
        // This list includes the HUD's own transform, so the root object is activated too.
        Transform[] children = Instance.gameObject.GetComponentsInChildren<Transform>(true);
        foreach (var child in children)
        {
            child.gameObject.SetActive(true);
        }
        Animator anim = Instance.GetComponent<Animator>();
        anim.Play("Show");
        anim.SetBool("FlashGems", bFlash);
        anim.enabled = true;
        
        // Force update the playpoints
        Instance.UpdatePlayPoints();
    }
    public void StopFlashing()
    {
        Animator anim = Instance.GetComponent<Animator>();
        anim.SetBool("FlashGems", false);
    }

    void OnDestroy()
    {
        m_instance = null;
    }
}
