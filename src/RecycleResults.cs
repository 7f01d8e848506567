/*
 * Shows an animated recycling score. ShowResults records the target gem and bonus counts, pauses
 * timing and activates the panel. Update then steps through pauses and counts both values up one
 * at a time, and each bonus counted gives the hero one play point. After the last pause,
 * HideResults closes the panel and then saves. If the treehouse level has recycled garbage it
 * opens RecycleTotal; otherwise it resumes timing and shows the mini HUD.
 */
using UnityEngine;
using UnityEngine.UI;

public class RecycleResults : MonoBehaviour
{
	enum eState
	{
		ePause1,
		eShowScore,
		ePause2,
		eShowBonus,
		ePause3
	}
	public Text m_numGemsText;
	public Text m_bonusGemsText;
	public Text m_totalGemsText;
	public GameObject m_timeoutText;

	private bool m_resultsActive;
	private float m_timeElapsed;
	private eState m_state;
	private int m_finalGems;
	private int m_finalBonus;
	private int m_numGems;
	private int m_numBonus;

	// Use this for initialization
	void Start () 
	{
	}
	// Update is called once per frame
	void Update () 
	{
		if(m_resultsActive)
		{
			// Elapsed time is reset on each state change or counted step, so it measures the time
			// since the last step.
			m_timeElapsed += TimingManager.realDeltaTime;
			switch(m_state)
			{
				
				case eState.ePause1:
					if(m_timeElapsed > 1.0f)
					{
						m_timeElapsed = 0;
						m_state = eState.eShowScore;
					}
				break;
				case eState.eShowScore:
					// Counts one gem every 0.1 s. For 5 gems that is 5 counting ticks plus one
					// more tick that sees the target and moves to the next pause.
					if(m_timeElapsed > 0.1f)
					{
						m_timeElapsed = 0;
						if(m_numGems >= m_finalGems)
						{
							m_state = eState.ePause2;
						}
						else
						{
							m_numGems++;
							Singleton<SoundEffectManager>.Instance.PlayClip("gem_score_multi",1.0f,false,null,true);
						}
					}
				break;
				case eState.ePause2:
					if(m_timeElapsed > 1.0f)
					{
						m_timeElapsed = 0;
						m_state = eState.eShowBonus;
					}
				break;
				case eState.eShowBonus:
					if(m_timeElapsed > 0.1f)
					{
						m_timeElapsed = 0;
						if(m_numBonus >= m_finalBonus)
						{
							m_state = eState.ePause3;
						}
						else
						{
							// Play points are added as each bonus is counted, so they are awarded
							// only when the animation reaches this state.
							Singleton<TheGame>.Instance.hero.AddPlayPoints(1);
							m_numBonus++;
							Singleton<SoundEffectManager>.Instance.PlayClip("gem_score_multi",1.0f,false,null,true);
						}
					}
				break;

				case eState.ePause3:
					if(m_timeElapsed > 2.0f)
					{
						HideResults();
					}
				break;
		
			}
			SetTotals();
		}
	}
	void SetTotals()
	{
		m_numGemsText.text = "= " + m_numGems.ToString();
		m_bonusGemsText.text = "= " + m_numBonus.ToString();
		m_totalGemsText.text = "= " + (m_numGems + m_numBonus).ToString();
	}
	public void ShowResults(int numGems, int numBonus, bool bTimeout)
	{
		m_finalGems = numGems;
		m_finalBonus = numBonus;
		m_numGems = 0;
		m_numBonus = 0;
		SetTotals();
		m_resultsActive = true;
		m_timeElapsed = 0;
		m_state = eState.ePause1;
		TimingManager.Pause();
		// Update runs only while this object is active, so in the timeout case the counting waits
		// until something else activates this object.
		if(bTimeout && m_timeoutText)
		{
			m_timeoutText.SetActive(true);
		}
		else
		{
			gameObject.SetActive(true);
		}
	}
	public void HideResults()
	{
		TreehouseLevel level = Singleton<TheGame>.Instance.level as TreehouseLevel;

		gameObject.SetActive(false);
		m_resultsActive = false;
		

		// The level comes from an as-cast with no null check, so this needs the current level to
		// be a TreehouseLevel.
		if(level.m_totalGarbageItems>0)
			{
				RecycleTotal.Show();
				
			}
		else
			{
				TimingManager.UnPause();
				if(MiniHUD.Instance)
				{
					MiniHUD.Instance.m_ForceDisabled = false;
				}
				MiniHUD.Show();
		
			}
		SaveData.Save();
		

	}

}
