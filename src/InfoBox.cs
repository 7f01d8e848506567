/*
 * Shows localised message boxes and nags the player with hints. A lazily found singleton serves
 * static triggers for progress reminders and completion messages. Update counts game time, and
 * once m_NagDelay seconds pass while inside either treehouse section, it picks a hint: tap the
 * box, collected materials waiting, or something new to collect. Each Show method stores an
 * OnClose action, which Hide or OnConfirmClosed later invokes, and resets the nag timer.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class InfoBox : MonoBehaviour {

	public Text m_Text;
	public GameObject m_InfoBox;
	public GameObject m_InfoBoxThreeLine;
	public InfoBoxConfirm m_InfoBoxConfirm;

	State	m_state;
	Animator m_anim;
	
	/// <summary>
	/// Cached by the first Instance access through FindObjectOfType and cleared in OnDestroy, so a
	/// replacement object is found again.
	/// </summary>
	static InfoBox m_instance;
	public static InfoBox Instance
	{
		get {
			if (m_instance == null)
			{
				m_instance = GameObject.FindObjectOfType<InfoBox>();
			}
			return m_instance;	
		}
	}
	
	public float m_NagDelay = 60;
	private float m_NagTimer;

	Action m_OnClose;

	enum State {
		Idle,
		Show,
		Hide
	}

	void Start ()
	{
		if(m_InfoBox)
		{
			m_anim = m_InfoBox.GetComponent<Animator>();
		}
	}

	void Update ()
	{
		m_NagTimer += TimingManager.gameDeltaTime;
		if(m_NagTimer > m_NagDelay )
		{
			// Outside these two sections the timer keeps growing, so a hint can fire as soon as
			// the player enters one.
			if(Singleton<TheGame>.Instance.level.currentSection as TreeHouseWalkOutside != null
			   || Singleton<TheGame>.Instance.level.currentSection as TreeHouseWalkInside != null)
			{
				m_NagTimer = 0;



				// This hint returns early, so it takes priority over the material hints below.
				if(Singleton<CraftMaterialSpawnManager>.Instance.NothingToDo()
				   &&
				   TreeHouseWalkInside.FoundCraftTable == false
				   &&
				   TreeHouseWalkInside.FoundTreehouse == true)
				{
					ShowLocalised("TapOnTheBox");
					return;
				}
				
				// Is there anything to collect that already has been?
				
				if ( ProgressUI.GetCollectedUncraftedTotal() > 0)
				{
					ShowLocalised("CollectedCraftMaterials");
				}
				else if(Singleton<CraftMaterialSpawnManager>.Instance.ItemAvailableToCollect())
				{
					ShowLocalised("SomethingNew");
				}
			}
		}
	}
	
	public void ResetNagTimer()
	{
		m_NagTimer = 0;
	}
	
	public static void TriggerReminder()
	{
		if(Singleton<CraftMaterialSpawnManager>.Instance.NothingToDo() == false )
			Instance.ShowLocalised(ProgressMessages.GetNextProgressReminderMessage());
	}

	public static void TriggerLockedReminder()
	{
		if(Singleton<CraftMaterialSpawnManager>.Instance.NothingToDo() == false )
			Instance.ShowLocalised(ProgressMessages.GetNextProgressReminderMessage(true));
	}
	
	
	public static void TriggerCompletion(ProgressItem item)
	{
		string strMessage = item.m_completionMessage;
		
		Instance.ShowLocalised(strMessage);
	}
	
	// This action gets called when the info box has been hidden
	public void ShowLocalised(string message, Action OnClose = null)
	{
		if(m_InfoBox && message != null && message.Length > 0)
		{
			Singleton<SoundEffectManager>.Instance.PlayClip(@"paper_menu_appear");

			m_Text.text = I2.Loc.ScriptLocalization.Get(message);
			m_anim.enabled = true;

			m_anim.Play("Show");
			
			m_OnClose = OnClose;
			m_InfoBox.SetActive(true);
			m_NagTimer = 0;
		}
	}

	public void ShowThreeLineLocalised(string message, Action OnClose = null)
	{
		if(m_InfoBoxThreeLine && message != null && message.Length > 0)
		{
			Singleton<SoundEffectManager>.Instance.PlayClip(@"paper_menu_appear");

			Text theText = m_InfoBoxThreeLine.GetComponentInChildren<Text> (true);
			theText.text = I2.Loc.ScriptLocalization.Get(message);
			m_anim.enabled = true;

			m_anim.Play("Show");
			
			m_OnClose = OnClose;
			m_InfoBoxThreeLine.SetActive(true);
			m_NagTimer = 0;
		}
	}
	
	public void Hide()
	{
		if(m_InfoBox)
		{
			m_InfoBox.SetActive(false);
		}
		if (m_InfoBoxThreeLine)
		{
			m_InfoBoxThreeLine.SetActive(false);
		}
		if(m_OnClose != null)
		{
			m_OnClose();
		}
	}

	public void DismissInfoBox()
	{
		if(m_InfoBox)
		{
			m_InfoBox.SetActive(false);
		}
	}
	
	public void ShowConfirmLocalised(string strMessage, Action OnClose)
	{
		if(m_InfoBoxConfirm && strMessage != string.Empty)
		{
			// Hide the regular info box
			DismissInfoBox();
			
			m_OnClose = OnClose;
			m_InfoBoxConfirm.m_Text.text = I2.Loc.ScriptLocalization.Get(strMessage);
			m_InfoBoxConfirm.gameObject.SetActive(true);
			Animator anim = m_InfoBoxConfirm.GetComponent<Animator>();
			Singleton<SoundEffectManager>.Instance.PlayClip(@"paper_menu_appear");

			anim.enabled = true;
			anim.Play("Show");
			
			m_NagTimer = 0;
		}
		else
		{
			// On failure the OnClose action runs at once, so code waiting on it still continues.
			Starship.LogError("Error displaying messagebox?");
			// Immediately call 
			if(OnClose != null)
			{
				OnClose();
			}
		}
	}
	/// <summary>
	/// Called by InfoBoxConfirm once its hide animation has finished.
	/// </summary>
	public void OnConfirmClosed()
	{
		if(m_OnClose != null)
		{
			m_OnClose();
		}
	}

	void OnDestroy()
	{
		m_instance = null;
	}
}
