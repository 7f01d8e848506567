/*
 * Tests of treehouse hub jobs (menus, save slots, totems, cutscenes, hints, help pages and the
 * thought bubble). Each test builds only the GameObjects and components its job reads, in a reset
 * host. Builder helpers compose one another: Level adds the sound, camera manager, TheGame and
 * Hero, and puts the given sections under the level. Scenes registers the build list and loads
 * Treehouse, running a test's builder as that scene's content. Tap and Drag feed touches one frame
 * at a time. Sent empties the analytics queue into the save dump and decodes it, so tests can
 * check which events were queued. Dispose clears SaveData's static slot state that slot switching
 * changes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public class TreehouseJobs2Tests : IDisposable
{
	public TreehouseJobs2Tests()
	{
		EngineHost.Reset();
		EngineHost.PersistentDataPath = Directory.CreateTempSubdirectory("treehouse2").FullName;
	}

	public void Dispose()
	{
		// Slot switching leaves these statics set, and they would otherwise carry the slot prefix
		// into later tests.
		SaveData.m_SaveSlot = string.Empty;
		SaveData.m_SwitchingSlots = false;
	}

	static void Tap(Vector2 at)
	{
		// A touch is down for two frames and then lifted for two frames; two calls in a row are
		// close enough to count as the double tap the cutaway tests use.
		EngineHost.SetTouches(new Touch { fingerId = 0, position = at, phase = TouchPhase.Began });
		EngineHost.RunFrames(2);
		EngineHost.SetTouches();
		EngineHost.RunFrames(2);
	}

	static T Make<T>(string name, Transform parent = null) where T : Component
	{
		GameObject go = new GameObject(name);
		// UI Graphic components need a RectTransform, so it is added before T, replacing the plain
		// Transform.
		if (typeof(Graphic).IsAssignableFrom(typeof(T))) go.AddComponent<RectTransform>();
		if (parent != null) go.transform.parent = parent;
		return go.AddComponent<T>();
	}

	// a menu as the scene holds it before it is opened: its OnEnable runs on opening
	static T Closed<T>(string name) where T : Component
	{
		// The object is inactive before the component is added, so its Awake and OnEnable wait
		// until the test calls SetActive(true).
		GameObject go = new GameObject(name);
		go.SetActive(false);
		return go.AddComponent<T>();
	}

	static void Audio()
	{
		Make<SoundEffectManager>("SFX");
		Make<MusicManager>("Music");
	}

	static System.Collections.Generic.List<string> Logs()
	{
		var logs = new System.Collections.Generic.List<string>();
		// Every log message is collected; the callback replaces any handler registered earlier, so
		// the latest call to Logs is the only collector.
		Application.RegisterLogCallback((text, stack, type) => logs.Add(text));
		return logs;
	}

	static Alert AlertBox()
	{
		Alert alert = Make<Alert>("Alert");
		alert.m_AlertBox = Make<AlertBox>("Box", alert.transform);
		alert.m_AlertBox.m_MainText = Make<Text>("Text", alert.m_AlertBox.transform);
		alert.m_AlertBox.m_OK = Make<Button>("OK", alert.m_AlertBox.transform);
		alert.m_AlertBox.m_Cancel = Make<Button>("Cancel", alert.m_AlertBox.transform);
		Make<Text>("Label", alert.m_AlertBox.m_OK.transform);
		Make<Text>("Label", alert.m_AlertBox.m_Cancel.transform);
		alert.m_AlertBox.gameObject.SetActive(false);
		return alert;
	}

	// the events queued for the stats server, as the game's own flush writes them
	internal static analytics_events[] Sent()
	{
		LetTheSendInFlightFinish();
		// The dump starts with an Int32 count and then holds that many Int32 event values. With a
		// count of 2, values are read at offsets 4 and 8; a count of 0 gives an empty array.
		analyticsSend.FlushStats();
		byte[] b = SaveData.LoadByteArrayExplicitKey("AnalyticsDump");
		return Enumerable.Range(1, BitConverter.ToInt32(b, 0)).Select(i => (analytics_events)BitConverter.ToInt32(b, i * 4)).ToArray();
	}

	// the flush leaves out the event whose send is still in flight, so that send is let finish first
	internal static void LetTheSendInFlightFinish()
	{
		analyticsSend sender = UnityEngine.Object.FindObjectOfType<analyticsSend>();
		// The send state is a private field, so it is read by reflection and compared by name; the
		// wait also ends if the sender object is gone, or after 1000 frames.
		FieldInfo status = typeof(analyticsSend).GetField("comsStatus", BindingFlags.NonPublic | BindingFlags.Instance);
		ServicesTests.RunFramesUntil(() => sender == null || status.GetValue(sender).ToString() != "Sending", 1000);
	}

	[Fact]
	public void RadioMenuTogglesMusicAndSoundIntoPlayerPrefsAndCloses()
	{
		Audio();
		SFXMenu menu = Closed<SFXMenu>("SFXMenu");
		menu.m_MusicText = Make<Text>("MusicText", menu.transform);
		menu.m_SFXText = Make<Text>("SFXText", menu.transform);

		// Opening runs OnEnable, which pauses the game and fills in the texts from the current
		// volumes.
		menu.gameObject.SetActive(true);
		Assert.True(TimingManager.IsPaused);
		Assert.Equal("Music: On", menu.m_MusicText.text);
		// Music is toggled once (to Off, volume 0); SFX is toggled twice, so it ends back at
		// volume 1.
		menu.ToggleMusic();
		menu.ToggleSFX();
		menu.ToggleSFX();
		menu.Close();

		Assert.Equal(0f, PlayerPrefs.GetFloat("MusicVolume", -1f));
		Assert.Equal(1f, PlayerPrefs.GetFloat("SFXVolume", -1f));
		Assert.Equal("Music: Off", menu.m_MusicText.text);
		Assert.False(menu.gameObject.activeSelf);
		Assert.False(TimingManager.IsPaused);
		// Opening the menu queues radio_found, and only that.
		Assert.Equal(new[] { analytics_events.radio_found }, Sent());
	}

	// the build list the loader needs; the Treehouse scene holds what the job under test reads
	static void Scenes(Action treehouse)
	{
		// Treehouse is registered first, so it is index 0 and LoadLevel(0) builds it, calling the
		// test's builder after the LevelLoad object exists.
		EngineHost.RegisterScene("Treehouse", () => { Make<LevelLoad>("LevelLoad"); treehouse(); });
		EngineHost.RegisterScene("ArenaAndCutscenes", () => { });
		// The interstitial scene holds the loader that carries slot switches and mission loads on
		// to their target scene.
		EngineHost.RegisterScene("InterstitialLoader", () => { Make<LevelLoad>("LevelLoad"); Make<InterstitialSceneLoader>("Loader"); });
		EngineHost.RegisterScene("Arena_Crash_Site", () => { });
		Application.LoadLevel(0);
		// One frame lets the newly built Treehouse objects start before the test goes on.
		EngineHost.RunFrame();
	}

	static HeroControlScript Hero()
	{
		HeroControlScript hero = Make<HeroControlScript>("Hero");
		GameObject go = hero.gameObject;
		go.AddComponent<Rigidbody>();
		go.AddComponent<HeroShield>();
		go.AddComponent<ProjectileCombat.HeroProjectileCombat>();
		HeroWeaponSelector weapons = go.AddComponent<HeroWeaponSelector>();
		weapons.m_startingWeapon = Make<Weapon>("Weapon", go.transform);
		// One auto-targeting component per weapon side, both reading the same weapon selector.
		foreach (HeroAutoTargeting.WeaponSide side in new[] { HeroAutoTargeting.WeaponSide.Left, HeroAutoTargeting.WeaponSide.Right })
		{
			HeroAutoTargeting arm = go.AddComponent<HeroAutoTargeting>();
			arm.m_weaponSide = side;
			arm.m_weaponSelector = weapons;
		}
		// The animated model is a child with its own Animator, animation state, health and
		// physics, which the hero scripts reach through hero.Hero.
		hero.Hero = Make<Animator>("Model", go.transform).gameObject;
		hero.Hero.AddComponent<AnimState>();
		hero.Hero.AddComponent<CharacterHealth>();
		hero.Hero.AddComponent<CharacterPhysics>();
		return hero;
	}

	// the hub's level with the hero, camera manager and sound, and the given sections under the level
	static LevelBase Level(params SectionBase[] sections)
	{
		Audio();
		Make<CameraManager>("Cameras").theCamera = Make<Camera>("MainCamera");
		TheGame game = Make<TheGame>("TheGame");
		game.hero = Hero();
		game.level = Make<LevelBase>("Level");
		// Sections become children of the level, and the first one passed is the starting section;
		// calling with no sections throws on sections[0].
		foreach (SectionBase s in sections) s.transform.parent = game.level.transform;
		game.level.initialSection = sections[0];
		return game.level;
	}

	static ThoughtBubbleTouchControls Bubble()
	{
		ThoughtBubbleTouchControls bubble = Make<ThoughtBubbleTouchControls>("ThoughtBubble");
		bubble.thoughtHeadTransform = new GameObject("Head").transform;
		MeshRenderer renderer = Make<MeshRenderer>("Portal", bubble.transform);
		// A material built with no shader still gives the portal renderer a material to use.
		renderer.sharedMaterial = new Material((Shader)null);
		TestMovePortal portal = renderer.gameObject.AddComponent<TestMovePortal>();
		// The portal aligns to FantasyCamera; the drag test checks that camera's active state to
		// tell whether the fantasy view is open.
		portal.cameraToAlignTo = Make<Camera>("FantasyCamera");
		return bubble;
	}

	static LevelTotemInfo Totem(string name, LevelLoad.KnownScenes mission)
	{
		LevelTotemInfo totem = Make<LevelTotemInfo>(name);
		totem.m_totemName = name;
		totem.m_missionScene = mission;
		// One transform serves as the player spot, the playcloud spot and the cutscene anchor.
		totem.m_playerLocation = totem.m_playcloudTransform = totem.m_cutsceneAnchor = totem.transform;
		return totem;
	}

	static PhaseHUDhandler PhaseHUD()
	{
		PhaseHUDhandler hud = Make<PhaseHUDhandler>("PhaseHUD");
		// Three phase HUDs, each with three phase buttons and two locks; Locks[0] belongs to the
		// second phase and Locks[1] to the third.
		hud.m_PhaseHUDs = new ChooseLevelPhase[3];
		for (int i = 0; i < 3; i++)
		{
			ChooseLevelPhase phase = hud.m_PhaseHUDs[i] = Make<ChooseLevelPhase>("Phases" + i, hud.transform);
			phase.Buttons = new[] { Make<Image>("Phase0", phase.transform), Make<Image>("Phase1", phase.transform), Make<Image>("Phase2", phase.transform) };
			phase.Locks = new[] { Make<Image>("Lock1", phase.transform), Make<Image>("Lock2", phase.transform) };
		}
		return hud;
	}

	static StartGameCutsceneSection PortalCutscene(TreeHouseLevelPreview preview)
	{
		StartGameCutsceneSection cutscene = Make<StartGameCutsceneSection>("PortalCutscene");
		cutscene.gameObject.AddComponent<Animator>();
		// The preview and the cutscene share one thought bubble.
		preview.thoughtBubble = cutscene.m_thoughtBubble = Bubble();
		preview.m_PhaseHUD = PhaseHUD();
		// Each phase HUD reports its choice back to this preview.
		foreach (ChooseLevelPhase phases in preview.m_PhaseHUD.m_PhaseHUDs) phases.Section = preview;
		preview.m_targetTotem = Totem("totem1", LevelLoad.KnownScenes.ArenaCrashSite);
		// Choosing a phase at this totem plays this cutscene before the arena mission loads.
		preview.m_targetTotem.m_cutsceneSection = cutscene;
		return cutscene;
	}

	static SaveGameHUD SaveHUD()
	{
		SaveGameHUD hud = Make<SaveGameHUD>("SaveGameHUD");
		hud.m_Menu = new GameObject("Menu");
		hud.m_Menu.transform.parent = hud.transform;
		hud.m_Menu.SetActive(false);
		// Slot i's RawImage and Text are added in turn, so GetComponentsInChildren returns them in
		// slot order: names[2] and images[2] belong to slot 2.
		for (int i = 0; i < 6; i++)
		{
			Make<RawImage>("Slot" + i, hud.m_Menu.transform);
			Make<Text>("Name" + i, hud.m_Menu.transform);
		}
		return hud;
	}

	// the teddy's slot button: the treehouse reloads through the interstitial on that slot
	static void SwitchSlot(int slot)
	{
		// The switch loads the interstitial within two frames; Treehouse must come back within 40
		// more frames, with the switching flag cleared and the game unpaused.
		Singleton<SaveGameHUD>.Instance.SwitchSaveSlot(slot);
		EngineHost.RunFrames(2);
		Assert.Equal("InterstitialLoader", Application.loadedLevelName);
		for (int i = 0; i < 40 && Application.loadedLevelName != "Treehouse"; i++) EngineHost.RunFrame();
		Assert.Equal("Treehouse", Application.loadedLevelName);
		Assert.False(SaveData.m_SwitchingSlots);
		Assert.False(TimingManager.IsPaused);
	}

	[Fact]
	public void TeddyShowsSlotsAndEachSlotKeepsItsOwnProgress()
	{
		Scenes(() => { SaveHUD(); Make<SaveDataInit>("SaveDataInit"); });
		SaveData.SetInt("hasPlayedGame", 1);
		GameData data = GameData.Get();
		// An 8×4 PNG saved under slot 2's key; the HUD reads its width (8) back as slot 2's image.
		SaveData.SaveByteArrayExplicitKey(new Texture2D(8, 4).EncodeToPNG(), "SLOT2_SDCustDB2_Ornament_SuitBadgeTesttl");

		SaveGameHUD hud = Singleton<SaveGameHUD>.Instance;
		hud.Show();
		Text[] names = hud.GetComponentsInChildren<Text>(true);
		Assert.True(hud.m_Menu.activeSelf);
		Assert.Equal("New Game", names[0].text);
		Assert.False(names[2].gameObject.activeSelf);
		Assert.Equal(8, hud.GetComponentsInChildren<RawImage>(true)[2].texture.width);

		SwitchSlot(2);
		// The reload destroyed the old GameData, and Unity's equality reports a destroyed object
		// as null.
		Assert.True(data == null);
		Assert.Equal(2, PlayerPrefs.GetInt("SaveDataSlot", 0));
		// Slot 2 prefixes every save key with SLOT2_ (the prefix of the image key above); slot 0
		// uses no prefix, so the flag saved earlier applies to slot 0 only.
		Assert.Equal("SLOT2_", SaveData.m_SaveSlot);
		Assert.Equal(0, SaveData.GetInt("hasPlayedGame", 0));
		Assert.False(GameGlobals.Get().m_hasPlayedGame);
		// Completed in slot 2 only; the switches below show slot 0 still Unlocked and slot 2 still
		// Completed.
		GameData.Get().GetProgressItem<ProgressItem>("HelmetBase").progressState = ProgressItem.ProgressState.Completed;

		SwitchSlot(0);
		Assert.Equal("", SaveData.m_SaveSlot);
		Assert.Equal(1, SaveData.GetInt("hasPlayedGame", 0));
		Assert.Equal(ProgressItem.ProgressState.Unlocked, GameData.Get().GetProgressItem<ProgressItem>("HelmetBase").progressState);

		SwitchSlot(2);
		Assert.Equal(0, SaveData.GetInt("hasPlayedGame", 0));
		Assert.Equal(ProgressItem.ProgressState.Completed, GameData.Get().GetProgressItem<ProgressItem>("HelmetBase").progressState);
	}

	[Fact]
	public void AchievementsMenuOffTheLocalNetworkShowsTheInternetAlertAndOkGivesTapsBackToTheHub()
	{
		// A cutaway is running before the menu opens, so OK must leave taps working for the skip
		// back to the garden.
		TreehouseShowTargetObject.ShowObject(Cutaway());
		EngineHost.RunFrames(40);
		Alert alert = AlertBox();
		// The reachability left by the reset is not the local network, so opening the menu gives
		// the internet alert instead of the sign-in one.
		AchievementsHUD hud = Closed<AchievementsHUD>("AchievementsHUD");

		hud.gameObject.SetActive(true);

		// The menu closes itself as soon as it is opened, leaving only the alert.
		Assert.False(hud.gameObject.activeSelf);
		Assert.True(alert.m_AlertBox.gameObject.activeSelf);
		Assert.Equal("You need an internet connection for this.", alert.m_AlertBox.m_MainText.text);
		Assert.False(alert.m_AlertBox.m_Cancel.gameObject.activeSelf);
		Assert.True(TimingManager.IsPaused);

		// OK, then a double tap skips the cutaway back to the garden
		alert.Hide(true);
		// Two taps one pixel apart count as the double tap that skips the cutaway.
		Tap(new Vector2(100, 100));
		Tap(new Vector2(101, 100));
		EngineHost.RunFrames(40);
		Assert.Equal("Outside", Singleton<TheGame>.Instance.level.currentSection.name);
	}

	[Fact]
	public void AchievementsMenuOnTheLocalNetworkAsksToSignInAndTriesAgainOnOk()
	{
		Alert alert = AlertBox();
		AchievementsHUD hud = Closed<AchievementsHUD>("AchievementsHUD");
		// Set before opening, since the menu chooses its alert when it is enabled.
		EngineHost.InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

		hud.gameObject.SetActive(true);

		Assert.False(hud.gameObject.activeSelf);
		Assert.Equal("Sign in to see your achievements?", alert.m_AlertBox.m_MainText.text);
		Assert.True(alert.m_AlertBox.m_Cancel.gameObject.activeSelf);
		// OK unpauses, runs the achievements init again and saves the declined flag as true.
		alert.Hide(true);
		Assert.False(TimingManager.IsPaused);
		Assert.True(Achievements.m_InitRun);
		Assert.True(SaveData.GetBool("DeclinedGooglePlayServices", false));
	}

	[Fact]
	public void LegalPageOpensEachPolicyAddressAndUnpausesOnClose()
	{
		Audio();
		// The spawn manager and a hero are built before the menu opens; after it opens, an item is
		// reported as available to collect.
		SpawnManager();
		HeroControlScript hero = Make<TheGame>("TheGame").hero = Make<HeroControlScript>("Hero");
		hero.Hero = hero.gameObject;
		ProgressUI menu = Closed<ProgressUI>("ProgressUI");
		menu.m_PickUpItem = Make<Image>("PickUp", menu.transform);
		LegalText legal = Closed<LegalText>("Legal");
		menu.m_LegalPage = legal.gameObject;
		menu.gameObject.SetActive(true);
		// The collector is registered after the menu opened, so only the legal page's own logs are
		// checked.
		var logs = Logs();
		menu.ShowLegal();
		Assert.True(legal.gameObject.activeSelf);
		Assert.True(TimingManager.IsPaused);
		Assert.True(Singleton<CraftMaterialSpawnManager>.Instance.ItemAvailableToCollect());

		legal.OpenTerms();
		legal.OpenPrivacy();
		legal.OpenCooky();
		legal.OnClose();

		// Only OpenURL lines are compared, and in call order: terms, privacy, then cookies.
		Assert.Equal(new[] { "OpenURL: http://www.app-site.example/terms-conditions/", "OpenURL: http://www.app-site.example/privacy-policy/", "OpenURL: http://www.app-site.example/cookies-policy/" }, logs.Where(l => l.StartsWith("OpenURL")));
		Assert.False(legal.gameObject.activeSelf);
		Assert.False(TimingManager.IsPaused);
	}

	[Fact]
	public void ChoosingAnUnlockedPhaseAtATotemLoadsTheMissionThroughTheInterstitial()
	{
		// Phase 1 is unlocked; StartLap is set to 3 so the test can see that entering the preview
		// resets it to 0.
		SaveData.SetInt("ArenaCrashSite_Phase1", 1);
		SaveData.SetInt("ArenaCrashSite_StartLap", 3);
		Scenes(() =>
		{
			TreeHouseLevelPreview preview = Make<TreeHouseLevelPreview>("LevelPreview");
			Level(preview, PortalCutscene(preview));
		});
		// Three frames make the preview the current section and show its first phase HUD.
		EngineHost.RunFrames(3);
		TreeHouseLevelPreview preview = UnityEngine.Object.FindObjectOfType<TreeHouseLevelPreview>();
		ChooseLevelPhase phases = preview.m_PhaseHUD.m_PhaseHUDs[0];
		StartGameCutsceneSection cutscene = (StartGameCutsceneSection)preview.m_targetTotem.m_cutsceneSection;
		Assert.Same(preview, Singleton<TheGame>.Instance.level.currentSection);
		Assert.True(phases.gameObject.activeSelf);
		Assert.False(phases.Locks[0].gameObject.activeSelf);
		Assert.Equal(0, SaveData.GetInt("ArenaCrashSite_StartLap", -1));
		Assert.True(SaveData.GetBool("FoundTotem_ArenaCrashSite", false));

		// Choosing the unlocked phase plays the totem's cutscene, marks the game as played and
		// stores the totem's name.
		phases.SetLevelPhase(1);
		EngineHost.RunFrames(40);
		Assert.Same(cutscene, Singleton<TheGame>.Instance.level.currentSection);
		Assert.Equal(1, SaveData.GetInt("hasPlayedGame", 0));
		Assert.Equal("totem1", GameGlobals.Get().m_totemName);

		cutscene.OnAnimationEvent("end_section"); // the portal clip's last event
		// The mission goes through the interstitial, so this waits up to 40 frames for the arena
		// scene.
		for (int i = 0; i < 40 && Application.loadedLevelName != "Arena_Crash_Site"; i++) EngineHost.RunFrame();

		Assert.Equal("Arena_Crash_Site", Application.loadedLevelName);
		Assert.Equal(1, GameGlobals.Get().m_StartPhase);
		Assert.True(GameGlobals.Get().m_hasPlayedGame);
		// Sent first lets an in-flight send finish, then flushes, so the totem event is found
		// either way.
		Assert.Contains(analytics_events.arena_totem_found, Sent());
	}

	[Fact]
	public void ALockedPhaseStartsNothingAndExitLeavesThePreviewForTheNextSection()
	{
		Scenes(() =>
		{
			TreeHouseLevelPreview preview = Make<TreeHouseLevelPreview>("LevelPreview");
			SectionBase outside = Make<SectionBase>("Outside");
			preview.nextSection = outside;
			Level(preview, outside, PortalCutscene(preview));
			Make<InfoBox>("InfoBox");
		});
		EngineHost.RunFrames(3);
		TreeHouseLevelPreview preview = UnityEngine.Object.FindObjectOfType<TreeHouseLevelPreview>();
		ChooseLevelPhase phases = preview.m_PhaseHUD.m_PhaseHUDs[0];
		Rigidbody body = Singleton<TheGame>.Instance.hero.GetComponent<Rigidbody>();
		// The hero is frozen while the preview is the current section.
		Assert.Equal(RigidbodyConstraints.FreezeAll, body.constraints);

		// Phase 2 was never unlocked, so the choice leaves the preview current and the game
		// unplayed.
		phases.SetLevelPhase(2);
		EngineHost.RunFrames(40);
		Assert.Same(preview, Singleton<TheGame>.Instance.level.currentSection);
		Assert.Equal(0, SaveData.GetInt("hasPlayedGame", 0));

		// Exiting moves on to nextSection, hides the phase HUD and frees the hero again.
		phases.ExitToTreehouse();
		EngineHost.RunFrames(2);
		Assert.Equal("Outside", Singleton<TheGame>.Instance.level.currentSection.name);
		Assert.False(phases.gameObject.activeSelf);
		Assert.Equal(RigidbodyConstraints.None, body.constraints);
	}

	static LevelTotemInfo LockedTotem(Transform root, string name, LevelLoad.KnownScenes mission)
	{
		LevelTotemInfo totem = Totem(name, mission);
		totem.transform.parent = root;
		// The unlock name is built from the enum name, so ArenaCrashSite gives
		// Unlock_ArenaCrashSite.
		totem.gameObject.AddComponent<UnlockableObject>().m_progressItemName = "Unlock_" + mission;
		totem.m_totemTargetObj = totem.gameObject.AddComponent<CameraCutTargetObj>();
		// The statue starts hidden; unlocking the totem shows it.
		Make<CutawayMakeVisible>("Statue", totem.transform).gameObject.SetActive(false);
		totem.m_LockedSparkles = new GameObject("Sparkles");
		totem.m_LockedSparkles.SetActive(false);
		return totem;
	}

	[Fact]
	public void CraftingTheRayUnlocksTheArenaTotemOnceAndLaterSparklesTheStillLockedOnes()
	{
		GameData data = GameData.Get();
		Transform root = new GameObject("Totems").transform;
		LevelTotemInfo arena = LockedTotem(root, "totem1", LevelLoad.KnownScenes.ArenaCrashSite);
		LevelTotemInfo rail = LockedTotem(root, "totem2", LevelLoad.KnownScenes.MainRail1);
		TotemUnlocking unlocker = root.gameObject.AddComponent<TotemUnlocking>();
		// Nothing is unlockable yet, so the first call reports no change.
		Assert.False(unlocker.EnableUnlockedTotems(false));

		// Completing this upgrade makes the arena totem unlockable, but not the rail totem.
		data.GetProgressItem<ProgressItem>("Upgrade_PrimaryFire_Lvl1").progressState = ProgressItem.ProgressState.Completed;
		Assert.True(unlocker.HasTotemsToUnlock());
		Assert.True(unlocker.EnableUnlockedTotems(false));
		Assert.True(arena.m_totemIsEnabled);
		Assert.True(arena.transform.Find("Statue").gameObject.activeSelf);
		Assert.False(rail.m_totemIsEnabled);
		Assert.False(rail.m_LockedSparkles.activeSelf);

		// A second call finds nothing new to unlock and now lights the sparkles on the totem still
		// locked.
		Assert.False(unlocker.EnableUnlockedTotems(false));
		Assert.True(rail.m_LockedSparkles.activeSelf);
		// The unlock event is queued once, even though EnableUnlockedTotems ran three times.
		Assert.Equal(new[] { analytics_events.arena_totem_unlocked }, Sent());
	}

	static InfoBox Hints()
	{
		InfoBox info = Make<InfoBox>("InfoBox");
		info.m_InfoBox = Make<Animator>("Box", info.transform).gameObject;
		info.m_Text = Make<Text>("Text", info.m_InfoBox.transform);
		info.m_InfoBoxThreeLine = Make<Text>("ThreeLine", info.transform).gameObject;
		// Both boxes start hidden; the tests check which one a message turns on.
		info.m_InfoBox.SetActive(false);
		info.m_InfoBoxThreeLine.SetActive(false);
		return info;
	}

	static void SpawnManager()
	{
		// The spawner is built inactive, so its SpawnPoints/Default child exists before its
		// OnEnable runs on activation.
		GameObject spawner = Closed<CraftMaterialSpawnManager>("Spawner").gameObject;
		new GameObject("Default").transform.parent = new GameObject("SpawnPoints").transform;
		GameObject.Find("SpawnPoints").transform.parent = spawner.transform;
		spawner.SetActive(true);
	}

	[Fact]
	public void IdleInTheGardenNagsAboutCollectedMaterialsAndTheReminderNamesTheNextItem()
	{
		Audio();
		SpawnManager();
		InfoBox info = Hints();
		// With a 1 s delay the nag is not shown after 20 frames but is shown after 35.
		info.m_NagDelay = 1f;
		TheGame game = Make<TheGame>("TheGame");
		game.level = Make<LevelBase>("Level");
		// The level stays inactive, so only the garden section set directly below counts as
		// current, and nothing else starts.
		game.level.gameObject.SetActive(false);
		GameObject outside = new GameObject("Outside");
		outside.SetActive(false);
		game.level.currentSection = outside.AddComponent<TreeHouseWalkOutside>();
		GameData data = GameData.Get();
		// A completed HelmetBase gives the nag something to report.
		data.GetProgressItem<ProgressItem>("HelmetBase").progressState = ProgressItem.ProgressState.Completed;

		EngineHost.RunFrames(20);
		Assert.False(info.m_InfoBox.activeSelf);
		EngineHost.RunFrames(15);
		Assert.True(info.m_InfoBox.activeSelf);
		Assert.Equal("You have materials to craft with. Go to the craft table!", info.m_Text.text);

		// The reminder replaces the nag text with one about the next item.
		InfoBox.TriggerReminder();
		Assert.Equal("Ready to craft!", info.m_Text.text);
	}

	static MessageBox Message(string name, Transform parent)
	{
		MessageBox box = Make<MessageBox>(name, parent);
		box.gameObject.AddComponent<Animator>();
		// This popup type shows the close button that the help test checks.
		box.m_PopupType = MessageBox.PopupType.CloseButton;
		box.m_CloseButton = Make<Button>("Close", box.transform);
		box.gameObject.SetActive(false);
		return box;
	}

	[Fact]
	public void TreehouseHelpPausesUntilItsLastMessageClosesAndCraftHelpPagesThroughOnce()
	{
		Audio();
		GameObject go = new GameObject("Outside");
		go.SetActive(false);
		TreeHouseWalkOutside outside = go.AddComponent<TreeHouseWalkOutside>();
		outside.m_Help = Make<TreehouseHelp>("Help");
		outside.m_Help.m_Messages = Make<MessageSequence>("Messages", outside.m_Help.transform);
		MessageBox[] boxes = outside.m_Help.m_Messages.m_MessageList = new[] { Message("Move", outside.m_Help.transform), Message("Craft", outside.m_Help.transform) };

		// Showing the help saves that it was shown and opens the first message with its close
		// button.
		outside.ShowHelp();
		Assert.Equal(1, SaveData.GetInt("ShownTreehouseHelp", 0));
		Assert.True(boxes[0].gameObject.activeSelf && boxes[0].m_CloseButton.gameObject.activeSelf);
		// After the first box closes the second one opens, and the game stays paused until the
		// last one closes.
		boxes[0].Hide(); // the close clip's end event: the stand-in Animator plays no clips
		Assert.True(boxes[1].gameObject.activeSelf);
		Assert.True(TimingManager.IsPaused);
		boxes[1].Hide();
		Assert.False(TimingManager.IsPaused);

		CraftTableHelp craft = Make<CraftTableHelp>("CraftHelp");
		craft.m_CraftHUD = new GameObject("CraftHUD");
		craft.m_HelpPages = new[] { new GameObject("Page0"), new GameObject("Page1") };
		foreach (GameObject page in craft.m_HelpPages) page.SetActive(false);
		// CraftTableHelp opens on its first frame: the game pauses, the craft HUD is hidden and
		// page 0 shows.
		EngineHost.RunFrame();
		Assert.True(TimingManager.IsPaused);
		Assert.False(craft.m_CraftHUD.activeSelf);
		Assert.True(craft.m_HelpPages[0].activeSelf);
		craft.NextPage();
		Assert.True(craft.m_HelpPages[1].activeSelf);
		// Going past the last page closes the help, shows the craft HUD again, unpauses and saves
		// that the help was shown.
		craft.NextPage();
		Assert.False(craft.gameObject.activeSelf);
		Assert.True(craft.m_CraftHUD.activeSelf);
		Assert.False(TimingManager.IsPaused);
		Assert.Equal(1, SaveData.GetInt("ShownCraftHelp", 0));
	}

	// the garden's level with its cutaway section and a totem, with a hidden statue, to show
	static CameraCutTargetObj Cutaway()
	{
		// target is set inside the scene builder, which runs only when Scenes loads Treehouse, so
		// it is valid only after Scenes returns.
		CameraCutTargetObj target = null;
		Scenes(() =>
		{
			TreehouseShowTargetObject show = Make<TreehouseShowTargetObject>("ShowTarget");
			show.sectionCamera = Make<ObjectHighlightCam>("HighlightCam");
			Level(Make<SectionBase>("Outside"), show);
			target = Make<CameraCutTargetObj>("Totem");
			// The totem stands 10 units ahead, with its statue hidden until the cutaway shows it.
			target.transform.position = new Vector3(0, 0, 10);
			Make<CutawayMakeVisible>("Statue", target.transform).gameObject.SetActive(false);
		});
		EngineHost.RunFrames(2);
		return target;
	}

	[Fact]
	public void CutawayShowsTheTargetAndADoubleTapSkipsBackToTheGarden()
	{
		CameraCutTargetObj target = Cutaway();
		LevelBase level = Singleton<TheGame>.Instance.level;
		GameObject statue = target.transform.Find("Statue").gameObject;

		TreehouseShowTargetObject.ShowObject(target);
		// 40 frames let the cut into the ShowTarget section finish; the statue is still hidden
		// then.
		EngineHost.RunFrames(40);
		Assert.Equal("ShowTarget", level.currentSection.name);
		Assert.True(TreehouseShowTargetObject.IsShowingCutaway);
		Assert.False(statue.activeSelf);

		Tap(new Vector2(100, 100));
		Tap(new Vector2(101, 100));
		// The statue is shown by the skip itself, before the return to the garden has run.
		Assert.True(statue.activeSelf);
		EngineHost.RunFrames(40);
		Assert.Equal("Outside", level.currentSection.name);
		Assert.False(TreehouseShowTargetObject.IsShowingCutaway);
	}

	// the walk-outside section with what its BeginSection reads
	static TreeHouseWalkOutside Garden()
	{
		TreeHouseWalkOutside outside = Make<TreeHouseWalkOutside>("Outside");
		outside.thoughtBubble = Bubble();
		outside.teleportStartTransform = new GameObject("HeroStart").transform;
		outside.m_totemUnlocker = Make<TotemUnlocking>("Totems");
		outside.sectionCamera = Make<NullCam>("GardenCam");
		outside.m_colouringBookObject = new GameObject("ColouringBook");
		// The orb HUD is found by name, so its Text child is added under the object found as
		// OrbHUD.
		Make<Animator>("OrbHUD").gameObject.AddComponent<OrbHUD>();
		Make<Text>("Orbs", GameObject.Find("OrbHUD").transform);
		return outside;
	}

	[Fact]
	public void ReturnCutscenePlaysAtTheUsedTotemAndTheGardenTellsOfTheBossWin()
	{
		ReturnToTreehouseCutscene cutscene = null;
		// Returning from totem3 after the boss rail, with that rail's first phase unlocked.
		GameGlobals.Get().m_totemName = "totem3";
		GameGlobals.Get().m_hasPlayedGame = true;
		SaveData.SetInt("hasPlayedGame", 1);
		SaveData.SetInt("BossRail1_Phase1", 1);
		HUDSettings.m_PrevScene = LevelLoad.KnownScenes.BossRail1;
		// With the helmet crafted the garden spawns the unlocked materials' boxes before the boss result.
		GameData.Get().GetProgressItem<ProgressItem>("Upgrade_Helmet").progressState = ProgressItem.ProgressState.Completed;
		Scenes(() =>
		{
			cutscene = Make<ReturnToTreehouseCutscene>("ReturnCutscene");
			cutscene.m_anim = Make<Animator>("ReturnRig");
			cutscene.m_thoughtBubble = Bubble();
			cutscene.m_totemInfo = new[] { Totem("totem1", LevelLoad.KnownScenes.ArenaCrashSite), Totem("totem3", LevelLoad.KnownScenes.BossRail1) };
			// The return rig is moved to the position of the totem named in the globals, here (5,
			// 0, 2).
			cutscene.m_totemInfo[1].transform.position = new Vector3(5, 0, 2);
			cutscene.nextSection = Garden();
			Level(cutscene, cutscene.nextSection);
			SpawnManager();
			Hints();
		});
		EngineHost.RunFrames(3);
		Assert.Same(cutscene, Singleton<TheGame>.Instance.level.currentSection);
		Assert.Equal(new Vector3(5, 0, 2), cutscene.m_anim.transform.position);
		// The rig's Animator stays disabled for the first frames and is on by frame 7.
		Assert.False(cutscene.m_anim.enabled);
		EngineHost.RunFrames(4);
		Assert.True(cutscene.m_anim.enabled);

		// The end_section event is sent to the rig as its clip would send it, ending the cutscene
		// into the garden.
		cutscene.m_anim.SendMessage("OnAnimationEvent", "end_section");
		EngineHost.RunFrames(2);
		Assert.Equal("Outside", Singleton<TheGame>.Instance.level.currentSection.name);
		Assert.True(SaveData.GetBool("HasKilledWelvalio", false));
		Assert.Equal("You defeated Welvalio!", InfoBox.Instance.m_InfoBoxThreeLine.GetComponent<Text>().text);
		// The garden consumes the previous scene and clears it to None.
		Assert.Equal(LevelLoad.KnownScenes.None, HUDSettings.m_PrevScene);
	}

	[Fact]
	public void KickBackKnocksTheHeroOutOfThePortalAndReturnsToTheGardenWhereHeLanded()
	{
		TreeHouseKickBack kick = null;
		GameData.Get().GetProgressItem<ProgressItem>("Upgrade_Helmet").progressState = ProgressItem.ProgressState.Completed;
		Scenes(() =>
		{
			TreeHouseWalkOutside outside = Garden();
			kick = Make<TreeHouseKickBack>("KickBack");
			outside.kickBackSection = kick;
			kick.nextSection = outside;
			kick.thoughtBubble = outside.thoughtBubble;
			kick.wipeControl = Make<SuitTransformWipe>("Wipe");
			kick.kickBackCamera = Make<NullCam>("KickCam");
			// Both framing transforms are the kick section's own transform.
			kick.thoughtBubbleFramingTransform = kick.thoughtBubbleFramingTransformShrunk = kick.transform;
			kick.kickoutOfGameStartTransform = new GameObject("KickStart").transform;
			// The hero is placed at (-3, 0, 0) when the kick starts and is still there after the
			// garden takes over.
			kick.kickoutOfGameStartTransform.position = new Vector3(-3, 0, 0);
			// A linear 0-to-1 speed curve.
			kick.kickBackSpeedCurve = AnimationCurve.Linear(0, 0, 1, 1);
			Level(outside, kick);
			// The hero's own Animator is added after Level has built the hero.
			Singleton<TheGame>.Instance.hero.gameObject.AddComponent<Animator>();
			SpawnManager();
			Hints();
		});
		EngineHost.RunFrames(3);
		LevelBase level = Singleton<TheGame>.Instance.level;
		Transform hero = Singleton<TheGame>.Instance.hero.transform;
		// The flag is set on the garden's instance; the next frames switch to the kick section and
		// its camera.
		TreeHouseWalkOutside.Instance.triggerKickBack = true;
		EngineHost.RunFrames(2);
		Assert.Same(kick, level.currentSection);
		Assert.Same(kick.kickBackCamera, Singleton<CameraManager>.Instance.GetCurrentCamera());
		Assert.Equal(new Vector3(-3, 0, 0), hero.position);

		// 300 frames are enough for the kick to finish and hand back to the garden.
		EngineHost.RunFrames(300);
		Assert.Equal("Outside", level.currentSection.name);
		Assert.Equal(new Vector3(-3, 0, 0), hero.position);
		Assert.NotSame(kick.kickBackCamera, Singleton<CameraManager>.Instance.GetCurrentCamera());
	}

	[Fact]
	public void LegacyMissionMenuIgnoresLockedMissionsAndLoadsAnUnlockedOne()
	{
		Scenes(() =>
		{
			MissionSelect menu = Make<MissionSelect>("MissionSelect");
			GameObject buttons = new GameObject("MissionButtons");
			menu.m_gameObjectsToActivate = new[] { buttons };
			foreach (string id in new[] { "GoToArena", "GoToRail" })
			{
				UIButtonForwarder button = Make<UIButtonForwarder>(id, buttons.transform);
				button.ButtonID = id;
				// The arena button is tied to Unlock_ArenaCrashSite and the rail button to
				// Unlock_MainRail1; after PrimaryFire_Lvl1 only the arena one is open.
				button.gameObject.AddComponent<UnlockableObject>().m_progressItemName = id == "GoToArena" ? "Unlock_ArenaCrashSite" : "Unlock_MainRail1";
			}
			Level(menu);
		});
		// Set after the scene is built and before its frames run.
		GameData.Get().GetProgressItem<ProgressItem>("Upgrade_PrimaryFire_Lvl1").progressState = ProgressItem.ProgressState.Completed;
		EngineHost.RunFrames(2);

		// The locked rail button does nothing; the unlocked arena button marks the game as played
		// and loads the mission.
		GameObject.Find("GoToRail").GetComponent<UIButtonForwarder>().ButtonClick();
		Assert.False(GameGlobals.Get().m_hasPlayedGame);
		GameObject.Find("GoToArena").GetComponent<UIButtonForwarder>().ButtonClick();
		Assert.True(GameGlobals.Get().m_hasPlayedGame);
		for (int i = 0; i < 80 && Application.loadedLevelName != "Arena_Crash_Site"; i++) EngineHost.RunFrame();
		Assert.Equal("Arena_Crash_Site", Application.loadedLevelName);
	}

	static void Drag(Vector2 from, Vector2 to, Action whileHeld)
	{
		EngineHost.SetTouches(new Touch { fingerId = 0, position = from, phase = TouchPhase.Began });
		EngineHost.RunFrame();
		// Six Moved steps walk the finger along the line. For (40, 690) to (640, 360), step 3 is
		// at (340, 525) and step 6 ends on the target.
		for (int i = 1; i <= 6; i++)
		{
			EngineHost.SetTouches(new Touch { fingerId = 0, position = Vector2.Lerp(from, to, i / 6f), phase = TouchPhase.Moved });
			EngineHost.RunFrame();
		}
		// The check runs while the finger is still down, before it is lifted and 15 frames let the
		// bubble settle.
		whileHeld();
		EngineHost.SetTouches();
		EngineHost.RunFrames(15);
	}

	[Fact]
	public void DraggingTheBubbleFromTheCornerOpensTheFantasyViewUntilReleased()
	{
		Audio();
		Make<SaveDataInit>("SaveDataInit");
		Make<CameraManager>("Cameras").theCamera = Make<Camera>("MainCamera");
		ThoughtBubbleTouchControls bubble = Bubble();
		GameObject fantasy = bubble.GetComponentInChildren<TestMovePortal>().cameraToAlignTo.gameObject;
		// One frame lets the bubble dock, with the fantasy camera off.
		EngineHost.RunFrame();
		Assert.True(bubble.IsDocked());
		Assert.False(fantasy.activeSelf);

		// A drag that starts mid-screen leaves the bubble docked; only a drag from the bottom-left
		// corner pulls it out and opens the fantasy view until release.
		Drag(new Vector2(640, 360), new Vector2(800, 300), () => Assert.True(bubble.IsDocked()));
		Drag(new Vector2(40, 690), new Vector2(640, 360), () =>
		{
			Assert.False(bubble.IsDocked());
			Assert.True(fantasy.activeSelf);
		});
		Assert.True(bubble.IsDocked());
		Assert.False(fantasy.activeSelf);
	}
}
