/*
 * Shows the total number of recycled items. Show pauses timing and activates the panel held by
 * RecycleHUD. OnEnable fills in the localised text, reports the highest achievement tier reached
 * and the score, and applies the level play points. OnComplete resumes timing and restores the
 * mini HUD.
 */
using UnityEngine;
using UnityEngine.UI;

public class RecycleTotal : MonoBehaviour 
{

	public Text m_totaltext;

	public static void Show()
	{
		if(RecycleHUD.Instance && RecycleHUD.Instance.m_RecycleTotal)
		{
			TimingManager.Pause();
			RecycleHUD.Instance.m_RecycleTotal.gameObject.SetActive(true);
		}


	}
	private void OnEnable()
	{
		TreehouseLevel level = Singleton<TheGame>.Instance.level as TreehouseLevel;
		// Without a treehouse level, no text, achievement or score is updated.
		if(level)
		{
			string total = I2.Loc.ScriptLocalization.Get("Recycletotal");
			total = string.Format(total,level.m_totalGarbageItems);
			m_totaltext.text =  total ;

			// Only the highest tier reached is reported: 300 items reports EcoWarrior and not
			// Environmentalist.
			if(level.m_totalGarbageItems >= 500)
				Achievements.ReportAchievement(Achievements.Achieved.PlanetSaver,100.0d);

			else if(level.m_totalGarbageItems >= 250)
				Achievements.ReportAchievement(Achievements.Achieved.EcoWarrior,100.0d);

			else if(level.m_totalGarbageItems >= 50)
				Achievements.ReportAchievement(Achievements.Achieved.Environmentalist,100.0d);

			
			Singleton<TheGame>.Instance.hero.ApplyLevelPlaypoints();
			Achievements.ReportScore(Achievements.ScoreBoard.BottlesRecycled, level.m_totalGarbageItems);


		}
		

	}
	public void OnComplete()
	{
		TimingManager.UnPause();
		if(MiniHUD.Instance)
			{
				MiniHUD.Instance.m_ForceDisabled = false;
			}
		MiniHUD.Show();
		gameObject.SetActive(false);
	}
}
