using UnityEngine;

/// <summary>
/// On Android, holds the next scene load until the main expansion file (OBB) is found, asking the
/// player to download it. The dialogs answer through DialogHandler.
/// </summary>
public class GooglePlayStore : MonoBehaviour
{
	public GameObject m_downloadDialog;		// DialogHandler.FetchOBB / DownloadOBB
	public GameObject m_errorDialog;		// DialogHandler.OnOK retries

	private bool m_waitingForDownload = false;

	void Start()
	{
		if(!GooglePlayDownloader.RunningOnAndroid())
			return;
		DelayedLoadNextScene loader = FindObjectOfType<DelayedLoadNextScene>();
		if(loader != null)
			loader.BlockSceneLoading("GooglePlayStore");
		Retry();
	}

	/// <summary>
	/// Checks again: no storage shows the error dialog, no OBB the download dialog, else the load
	/// goes on.
	/// </summary>
	public void Retry()
	{
		string expPath = GooglePlayDownloader.GetExpansionFilePath();
		if(expPath == null)
		{
			m_errorDialog.SetActive(true);
		}
		else if(GooglePlayDownloader.GetMainOBBPath(expPath) == null)
		{
			m_downloadDialog.SetActive(true);
		}
		else
		{
			DelayedLoadNextScene loader = FindObjectOfType<DelayedLoadNextScene>();
			if(loader != null)
				loader.UnblockSceneLoading("GooglePlayStore");
		}
	}

	/// <summary>
	/// Starts the download screen. Either download is checked again when the game is back in front.
	/// </summary>
	public void FetchOBB()
	{
		if(GooglePlayDownloader.FetchOBB())
		{
			m_waitingForDownload = true;
		}
		else
		{
			m_errorDialog.SetActive(true);
		}
	}

	/// <summary>
	/// Sends the player to the store page, which installs the expansion file with the game.
	/// </summary>
	public void DownloadOBB()
	{
		m_waitingForDownload = true;
		Application.OpenURL("market://details?id=" + Revision.BundleIdentifer);
	}

	void OnApplicationPause(bool paused)
	{
		if(!paused && m_waitingForDownload)
		{
			m_waitingForDownload = false;
			Retry();
		}
	}
}
