using UnityEngine;

/// <summary>
/// Achievements and leaderboards on the platform's social service. Ids are the enum names.
/// </summary>
public static class Achievements
{
	public enum Achieved
	{
		NONE,
		Artist,
		BigScore,
		CleanSkies,
		CleanStreets,
		EcoWarrior,
		Environmentalist,
		HugeScore,
		IncredibleScore,
		InteriorDesigner,
		PlanetSaver,
		Rocketman,
		SurvivalExpert,
		TheHarderTheyFall
	}

	public enum ScoreBoard
	{
		PlaygemsEarned,
		PlaygemsArena,
		PlaygemsRail,
		BottlesRecycled
	}

	public static bool m_InitRun = false;

	public static bool IsAuthenticated
	{
		get { return Social.localUser.authenticated; }
	}

	/// <summary>
	/// Signs in once per run. A failed sign-in is saved as declined, so the treehouse stops asking;
	/// the achievements menu can ask again.
	/// </summary>
	public static void Initialise()
	{
		if(m_InitRun)
			return;
		m_InitRun = true;
		Social.localUser.Authenticate(ok =>
		{
			Debug.Log("Achievements sign-in: " + ok);
			SaveData.SetBool("DeclinedGooglePlayServices", !ok);
		});
	}

	public static void ReportAchievement(Achieved achievement, double progress)
	{
		Social.ReportProgress(achievement.ToString(), progress, ok =>
		{
			if(!ok)
				Debug.Log("Achievement " + achievement + " not reported");
		});
	}

	public static void ReportScore(ScoreBoard board, int score)
	{
		Social.ReportScore(score, board.ToString(), ok =>
		{
			if(!ok)
				Debug.Log("Score " + score + " on " + board + " not reported");
		});
	}

	public static void ShowAchievementsUI()
	{
		Social.ShowAchievementsUI();
	}

	public static void ShowLeaderboard(ScoreBoard board)
	{
		Social.ShowLeaderboardUI();
	}
}
