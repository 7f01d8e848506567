/*
 * Entry point of the treehouse that chooses which section follows. The return path applies when
 * the player has played and didn't just watch the final cutscene: it teleports the hero,
 * deactivates listed objects and rebuilds the selected avatar. Otherwise it plays default music,
 * clears the final-cutscene flag and, when no game has been played, logs first or later boot. It
 * then refreshes TreeHouseWalkOutside and deactivates itself in the same call.
 */
using UnityEngine;


public class TreeHouseStart : SectionBase
{
	public SectionBase sectionOnReturnFromGame;
	public SectionBase sectionOnFirstRun;
	public GameObject[] m_deactivateOnReturnFromGame;
	public Transform m_teleportOnReturnFromGame;

	void Awake()
	{
		// Calls GameData.Get in Awake, ahead of any BeginSection.
		GameData.Get();
	}
	
    public override void BeginSection()
    {	
		base.BeginSection();
		
		GameGlobals globals = GameGlobals.Get();

		SleepSettings.TreehouseTimeout();

		if (globals.m_hasPlayedGame && !globals.m_didJustWatchFinalCutscene)
		{
			nextSection = sectionOnReturnFromGame;
			Singleton<TheGame>.Instance.hero.TeleportToTransform(m_teleportOnReturnFromGame);
			foreach (GameObject g in m_deactivateOnReturnFromGame)
				g.SetActive(false);

			// #setpiece
			if (Singleton<AvatarDefinition>.Exists())
			{
				Singleton<AvatarDefinition>.Instance.BuildSelectedAvatar(Singleton<TheGame>.Instance.hero.gameObject, true);
			}
		}
		else
		{
			// #setpiece
			Singleton<MusicManager>.Instance.PlayDefault();	// treehouse should start with "calm" music.
			
			nextSection = sectionOnFirstRun;
			// Cleared here, so the next BeginSection with a played game takes the return path.
			globals.m_didJustWatchFinalCutscene = false;

			if (!globals.m_hasPlayedGame)
			{
				// check to see if we really have played the game, save persistent since theres no critical data to lose.
				bool first = SaveData.GetBool("FirstGameBoot", true);
				if (first)
				{
					SaveData.SetBool("FirstGameBoot", false);
					analyticsSend.SendEvent(analytics_events.session_first);
				}
				else
				{
					analyticsSend.SendEvent(analytics_events.session_notfirst);
				}
			}
		}

		TreeHouseWalkOutside treeOut = TreeHouseWalkOutside.Instance;
		Starship.Assert(treeOut != null, "Can't find TreehouseWalkOutside");
		treeOut.RefreshAfterUpgrade(false);

		// The section finishes immediately, handing over to whichever nextSection was chosen
		// above.
		m_isActive = false;
    }
	
	public override void EndSection()
	{
		base.EndSection();
	}
	
	void Update()
	{
	}
}
