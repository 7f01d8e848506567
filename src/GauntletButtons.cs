/*
 * Holds the gauntlet menu's button objects and, in Start, caches the ScoreNumbers and Image
 * components found on them; GauntletMenu reads the resume and treehouse buttons from it when it
 * reveals the buttons panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class GauntletButtons : MonoBehaviour
{
    public GameObject m_Plus;
    public GameObject m_UnlockedTotal;
    public GameObject m_ResumeButton;
    public GameObject m_BackButton;
    public Image m_TreehouseButton;

	[HideInInspector]
    public ScoreNumbers m_Numbers;

	private Image m_PlusImage;
	private Image m_TotalImage;	

	public float m_fTimer;

	public void InitNumbers()
	{
		m_Numbers = m_UnlockedTotal.GetComponent<ScoreNumbers>();
		m_PlusImage = m_Plus.GetComponent<Image>();
		m_TotalImage = m_UnlockedTotal.GetComponent<Image>();
	}

	private void Start()
	{
		InitNumbers();
	}
}
