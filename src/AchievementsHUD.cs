/*
 * Shows a panel of achievement and leaderboard buttons, but only once two checks pass. When the
 * panel is enabled without local-area-network reachability, or without an authenticated user, it
 * hides itself again and shows a localised alert. If both checks pass, it pauses timing instead.
 * Every show method calls CloseHUD first, which unpauses and hides the panel, and only then opens
 * the platform UI. So each pause from OnEnable is matched by one unpause.
 */
using UnityEngine;

public class AchievementsHUD : Singleton<AchievementsHUD>
{
	void LoginCallback( bool bOK )
	{
		// The flag is cleared before Initialise is called, whatever bOK holds, so a dismissed
		// login prompt still leads to another initialisation.
		Achievements.m_InitRun=false;
		Achievements.Initialise();
	}

	void OnEnable()
	{
		// Only ReachableViaLocalAreaNetwork passes here; ReachableViaCarrierDataNetwork is handled
		// the same as no connection.
		if(Application.internetReachability!=NetworkReachability.ReachableViaLocalAreaNetwork)
		{
			gameObject.SetActive( false );
			Alert.ShowLocalised("Internet",Alert.AlertType.Ok,null);
		}
		else
		{
			if(Achievements.IsAuthenticated)
			{
				// The pause only happens on this path. The hidden-panel paths never pause, so
				// CloseHUD is the only unpause for it.
				TimingManager.Pause();
			}
			else
			{
				gameObject.SetActive(false);
				Alert.ShowLocalised("Login",Alert.AlertType.OkCancel,LoginCallback);
			}
		}
	}

	/// <summary>
	/// Every leaderboard and achievement method calls this before opening the external UI, so the
	/// game is unpaused and the panel is gone underneath it.
	/// </summary>
	public void CloseHUD()
	{
		TimingManager.UnPause();
		gameObject.SetActive( false );
	}

	public void ShowAchievements()
	{
		CloseHUD();
		Achievements.ShowAchievementsUI();
	}

	public void ShowTotalLeaderboard()
	{
		CloseHUD();
		Achievements.ShowLeaderboard( Achievements.ScoreBoard.PlaygemsEarned );
	}

	public void ShowArenaLeaderboard()
	{
		CloseHUD();
		Achievements.ShowLeaderboard( Achievements.ScoreBoard.PlaygemsArena );
	}

	public void ShowRailLeaderboard()
	{
		CloseHUD();
		Achievements.ShowLeaderboard( Achievements.ScoreBoard.PlaygemsRail );
	}

	public void ShowRecycleLeaderboard()
	{
		CloseHUD();
		Achievements.ShowLeaderboard( Achievements.ScoreBoard.BottlesRecycled );
	}
}
