/*
 * Drives a small in-game HUD with a menu button, which is kept hidden while ProgressUI reports
 * that no game has been played. A lazily found singleton lets static Show refresh the HUD and play
 * the button's "Show" animation unless m_ForceDisabled is set. RefreshUI caches the first
 * incomplete suit component from ProgressUI. OnPieceCollected shows the collected-piece popup,
 * when a game has been played, and then refreshes.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class MiniHUD : MonoBehaviour 
{
	[System.Serializable]
	public struct ProgressItemImage
	{
		public string ProgressItemName;
		public Image Image;
		public Image OutlineImage;
	}
	
	public GameObject m_ItemPanel;
	public GameObject m_Help;
	public GameObject m_MenuButton;
	public Image[] m_Items;
	public GameObject[] m_ItemBackgrounds;

	public ProgressItemImage[] m_ImageMap;
	
	private Animator m_ItemAnim;
	private Animator m_ButtonAnim;
	private ProgressItemSuitComponent m_SuitComponent;
	
	public ProgressItemSuitComponent SuitComponent { get { return m_SuitComponent; } }

	/// <summary>
	/// Hidden from the inspector. While it is true, Show does nothing.
	/// </summary>
	[HideInInspector]
	public bool m_ForceDisabled;
	
	private static MiniHUD m_instance = null;
	public static MiniHUD Instance
	{
		get { 
			if(m_instance == null)
				m_instance = GameObject.FindObjectOfType<MiniHUD>();
			return m_instance; 
		}
	}
	
	
	void Start()
	{
		// The animators below are only fetched when a game has already been played.
		if(!ProgressUI.Instance.HasPlayedGame)
		{
			gameObject.SetActive(false);
			return;
		}
		
		m_ItemAnim = m_ItemPanel.GetComponent<Animator>();
		m_ButtonAnim = m_MenuButton.GetComponent<Animator>();
	}
			
	
	
	
	
	public static void Show()
	{
		if(Instance && !Instance.m_ForceDisabled)
		{
			if(!ProgressUI.Instance.HasPlayedGame)
			{
				Instance.gameObject.SetActive(false);
				return;
			}
			
			Instance.m_MenuButton.SetActive(true);
			Instance.RefreshUI();
			Instance.m_ButtonAnim.Play("Show");
		}
	}
	
	public void ShowItems()
	{
	}
	
	
	public void Hide()
	{
		m_ItemAnim.enabled = false;
		m_ItemPanel.SetActive(false);
		m_MenuButton.SetActive(false);
	}
	
	
	public void RefreshUI()
	{
		m_SuitComponent = ProgressUI.GetFirstIncompleteItem();
	}
	
	public void OnPieceCollected(GameObject go, ProgressItemCraftMaterial Craftmaterial)
	{
		if(ProgressUI.Instance && ProgressUI.Instance.HasPlayedGame)
			ProgressUI.Instance.PopUpCollected(go, Craftmaterial);
		RefreshUI();
	}

	void OnDestroy()
	{
		m_instance = null;
	}
}
