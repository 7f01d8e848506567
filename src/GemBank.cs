/*
 * Runs a timed counter. Bank, called on Start, resets it, and Update then adds game delta time and
 * bumps m_NumReleased each time more than m_BankRate seconds pass, going idle once the count
 * exceeds m_BankTotal. ReleaseGem clones the gem image and places it at the hero's position,
 * converted to 0–1 screen fractions.
 */
using UnityEngine;
using UnityEngine.UI;

public class GemBank : MonoBehaviour {
	
		
	public Image m_GemImage;
	
	private float m_Timer;
	
	/// <summary>
	/// With the defaults of 1/1.5 (about 0.67 s) and 20, the count passes 20 on its 21st step,
	/// roughly 14 seconds after Bank.
	/// </summary>
	public float m_BankRate = 1.0f/1.5f;
	public int m_BankTotal = 20;
	private int m_NumReleased;
	
	private State m_State;
	
	private enum State
	{
		Idle,
		Bank,
	}
	
	public void Start()
	{
		Bank ();
	}

	public void Bank()
	{
		m_Timer = 0;
		m_State = State.Bank;
		m_NumReleased = 0;
	}
	
	private void GemBanked()
	{
	}
	
	private void ReleaseGem()
	{
		GameObject newObject = GameObject.Instantiate(m_GemImage.gameObject) as GameObject;
		Image newImage = newObject.GetComponent<Image>();
		Vector3 targetHUD = Singleton<TheGame>.Instance.hero.transform.position;
		// Dividing screen pixels by the camera size gives fractions, so x = 540 on a
		// 1080-pixel-wide camera becomes 0.5.
		targetHUD = Camera.main.WorldToScreenPoint(targetHUD);
		targetHUD.x/= Camera.main.pixelWidth;
		targetHUD.y/= Camera.main.pixelHeight;
		BankImage newBankImage = newObject.GetComponent<BankImage> ();
		@newBankImage.m_OnBank = GemBanked;
		@newImage.rectTransform.position = targetHUD;
		newObject.SetActive(true);
	}

	private void Update ()
	{
		m_Timer += TimingManager.gameDeltaTime;
		
		switch(m_State)
		{
			case State.Idle:
			{
			}
			break;
			
			case State.Bank:
			{
				if(m_Timer > m_BankRate)
				{
					m_Timer = 0;
					m_NumReleased++;
					if(m_NumReleased > m_BankTotal)
					{
						m_State = State.Idle;
					}
				}
			}
			break;
		}
	}
}
