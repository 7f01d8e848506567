/*
 * Fades in a summary panel showing the player's playpoint total. Start loads the total from
 * GameData and makes its number transparent. Show starts a linear fade of every listed image and
 * text and of the total. When the fade reaches full alpha, Update marks the panel Visible and
 * notifies GauntletMenu.
 */
using UnityEngine;
using UnityEngine.UI;


public class GauntletSummary : MonoBehaviour
{
	public ScoreNumbers m_TotalPoints;
	public UnityEngine.UI.Image[] m_Images;
	public UnityEngine.UI.Text[] m_Text;
	public UnityEngine.UI.Text m_NextUpgradeText ;
	public UnityEngine.UI.Text m_CollectedGemsText ;

	public float m_FadeTime = 0.5f;
	
	private enum State
	{
		Hidden,
		Show,
		Visible,
		Hide
	}
	
	/// <summary>
	/// Starts as Hidden, the enum's first value, so nothing fades until Show is called.
	/// </summary>
	private State m_State;
	private float m_Timer = 0.0f;
	
	public int m_PlayPoints = 0;
	public int m_EnemiesKilled = 0;
	
	public void OnSummaryShown()
	{
		GauntletMenu.Instance.OnSummaryShown();
	}
		
	
	public void InitSummary()
	{
		UpdateSummary();
		
		m_TotalPoints.SetAlpha(0.0f);
	}
	
	public void UpdateSummary()
	{
		int playpoints  = GameData.Get().GetPlaypointsItem().m_numPlaypoints;
		m_TotalPoints.SetValue(playpoints.ToString());
	}
	
	public void Show()
	{
		m_Timer = 0;
		m_State = State.Show;
	}
	
	public void Hide()
	{
		m_Timer = 0;
		m_State = State.Hide;
	}
	
	private void SetAlpha(float fAlpha)
	{
		foreach (Image image in m_Images) 
		{
			var color = image.color;
			color.a = fAlpha;
			image.color = color;
		}		
		foreach (Text txt in m_Text) 
		{
			var color = txt.color;
			color.a = fAlpha;
			txt.color = color;
		}		
		m_TotalPoints.SetAlpha(fAlpha);
	}
	
	void Update()
	{
		m_Timer += TimingManager.realDeltaTime;

		switch (m_State)
		{
			case State.Show:
			// A linear fade with no curve: with m_FadeTime 0.5, alpha is 0.5 after 0.25 s.
			float fFadeInAlpha = m_Timer/m_FadeTime;
			if (fFadeInAlpha < 1.0f)
			{
				SetAlpha(fFadeInAlpha);
			}
			else
			{
				SetAlpha(1.0f);
				m_State = State.Visible;
				// Runs once per Show, because the state leaves Show here.
				OnSummaryShown();
			}
			break;
			
			case State.Hide:
			break;
		}

	}
	
	public void UpdateAlpha()
	{
		m_TotalPoints.SetAlpha();
	}
	
	public void Start()
	{
		InitSummary();
	}
	
}
