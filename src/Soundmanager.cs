/// <summary>
/// Starts the treehouse music through the MusicManager singleton.
/// </summary>
public static class Soundmanager
{
	public static void PlayTreehouseIntro()
	{
		Singleton<MusicManager>.Instance.PlayClip(MusicManager.MusicID.Treehouse);
	}
}
