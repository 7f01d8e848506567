public static class Soundmanager
{
	public static void PlayTreehouseIntro()
	{
		if (Singleton<MusicManager>.Exists())
		{
			Singleton<MusicManager>.Instance.PlayClip(MusicManager.MusicID.Treehouse);
		}
	}
}
