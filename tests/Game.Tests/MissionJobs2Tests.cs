/*
 * Runs mission features end to end in a hand-built Arena_Crash_Site scene. Mission registers the
 * scenes and builds the camera, managers, HUD, hero and a level whose first section has phase
 * unlock 1. Its build callback lets a test add or change objects, and then it loads the scene and
 * runs three frames. The other helpers build the pause wrist, its buttons and the tutorial pages.
 * Each test gets a reset host, a fresh save folder and a collector for logged errors, and most
 * tests expect that collector to be empty at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MissionJobs2Tests
{
	/// <summary>
	/// Holds the text of every logged message whose type is neither Log nor Warning, such as
	/// errors, asserts and exceptions. It is filled by the callback set in the constructor.
	/// </summary>
	readonly List<string> m_errors = new List<string>();

	public MissionJobs2Tests()
	{
		EngineHost.Reset();
		EngineHost.PersistentDataPath = Directory.CreateTempSubdirectory("missions2").FullName;
		Application.RegisterLogCallback((text, stack, type) => { if (type != LogType.Log && type != LogType.Warning) m_errors.Add(text); });
	}

	[Fact]
	public void PauseButtonPausesShowsTheWristAndResumes()
	{
		Mission(null);
		GauntletOverlay overlay = Overlay();
		EngineHost.RunFrames(2);

		overlay.ShowHide();
		// Forty frames give the wrist time to open. After them the game is paused, the main HUD is
		// hidden and FoundPauseMenu is saved as false, where the default read back is true.
		EngineHost.RunFrames(40);
		Assert.True(TimingManager.IsPaused);
		Assert.False(HUDSettings.Instance.m_MainHUD.activeSelf);
		Assert.True(overlay.CanForceResume());
		Assert.False(SaveData.GetBool("FoundPauseMenu", true));
		Assert.Contains(analytics_events.pause_menu_used, TreehouseJobs2Tests.Sent());

		// The same call closes the wrist. One frame later the game runs again and the main HUD is
		// back.
		overlay.ShowHide();
		EngineHost.RunFrame();
		Assert.False(TimingManager.IsPaused);
		Assert.True(HUDSettings.Instance.m_MainHUD.activeSelf);
		Assert.Empty(m_errors);
	}

	[Fact]
	public void HelpSpinsTheWristToTheTutorialPagesAndBack()
	{
		Mission(null);
		TutorialMessage tutorial = Tutorial();
		GauntletOverlay overlay = PausedOnTheWrist(tutorial);

		overlay.ShowHelp();
		EngineHost.RunFrames(20);
		// PausedOnTheWrist fills ResourceNames with three copies of Tutorial's first set, which
		// has two items, so help shows two pages. The first page has no Previous and the last has
		// no Next.
		TutorialNextPageButton[] pages = tutorial.m_GauntletMask.GetComponentsInChildren<TutorialNextPageButton>();
		Assert.Equal(2, pages.Length);
		Assert.False(pages[0].m_Previous.activeSelf);
		Assert.False(pages[1].m_Next.activeSelf);
		Assert.True(overlay.m_HUDbuttons.GetComponent<GauntletButtons>().m_BackButton.activeSelf);

		// Closing help takes the pages off the mask and brings the wrist buttons back, with the
		// game still paused and able to resume.
		overlay.HideHelp();
		EngineHost.RunFrames(20);
		Assert.Empty(tutorial.m_GauntletMask.GetComponentsInChildren<TutorialNextPageButton>());
		Assert.True(overlay.m_HUDbuttons.activeSelf);
		Assert.True(overlay.CanForceResume());
		Assert.Empty(m_errors);
	}

	[Fact]
	public void RestartButtonReloadsTheCurrentPhaseThroughTheLoader()
	{
		Mission(null);
		GauntletOverlay overlay = Overlay();
		// A bare object with RestartPhase. SendMessage below delivers OnMouseDown to it in place
		// of a click.
		GameObject restart = New<RestartPhase>("RestartButton").gameObject;
		EngineHost.RunFrames(2);
		overlay.ShowHide();
		EngineHost.RunFrames(5);

		restart.SendMessage("OnMouseDown");
		// Sixty frames let the reload go through. The loader scene is then loaded, with the arena
		// as the next scene and start phase 1, which is the m_PhaseUnlock that Mission gives the
		// arena.
		EngineHost.RunFrames(60);

		Assert.Equal("InterstitialLoader", Application.loadedLevelName);
		Assert.Equal(LevelLoad.KnownScenes.ArenaCrashSite, GameGlobals.Get().m_nextScene);
		Assert.Equal(1, GameGlobals.Get().m_StartPhase);
	}

	[Fact]
	public void WristSummaryCountsGemsThenShowsButtonsAndResumes()
	{
		GauntletMenu menu = null;
		Mission(g =>
		{
			OrbManager orbs = New<OrbManager>("Orbs");
			orbs.prefab = New<Orb>("Orb", orbs.transform);
			orbs.m_orbPoolSize = 5;
			// Mission's Hero adds no melee combat, so the hero gets one here with a fresh attack
			// table.
			g.hero.gameObject.AddComponent<MeleeCombat.HeroMeleeCombat>().m_combatData = new MeleeCombat.MeleeCombatData();
			ArenaCombat arena = New<ArenaCombat>("Field", g.level.transform);
			New<NavigationNode>("Node", arena.transform).transform.position = new Vector3(10f, 0f, 0f);
			g.level.initialSection = arena;
			menu = New<GauntletMenu>("GauntletMenu");
			menu.GauntletBone = new GameObject("Bone");
			menu.WristCamera = New<GauntletMenuCamera>("WristCamera");
			// Linear curves from 0 to 1 make the wrist's show and spin into plain time ramps.
			menu.ShowCurve = menu.m_SpinCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			menu.m_GameHUDs = new GameObject("GameHUDs");
			menu.m_InfoButton = new GameObject("Info");
			menu.m_InfoButtonDisabled = new GameObject("InfoDisabled");
			GauntletSummary summary = New<GauntletSummary>("Summary");
			summary.gameObject.AddComponent<RectTransform>();
			summary.m_CollectedGemsText = New<Text>("Gems", summary.transform);
			summary.m_TotalPoints = New<ScoreNumbers>("Total", summary.transform);
			summary.m_TotalPoints.m_leftImage = New<Image>("Digit", summary.m_TotalPoints.transform).gameObject;
			summary.m_TotalPoints.m_leftImage.AddComponent<RectTransform>();
			menu.SummaryHUD = summary.gameObject;
			GauntletButtons buttons = Buttons(menu.transform);
			buttons.gameObject.SetActive(false);
			menu.ButtonsHUD = buttons.gameObject;
		});
		// Gems dropped as a downed grunt drops them: two beside the hero, which he picks up at once,
		// and three far off, which land by his node, out of his reach.
		OrbManager.Instance.ReleaseTheOrbs(TheGame.Instance.hero.transform.position, 2);
		OrbManager.Instance.ReleaseTheOrbs(new Vector3(20f, 0f, 0f), 3);
		EngineHost.RunFrames(90);

		menu.ShowHide();
		EngineHost.RunFrames(90);
		Assert.True(TimingManager.IsPaused);
		Assert.False(menu.m_GameHUDs.activeSelf);
		// The count reads 2 of 5 because only the two gems released at the hero are collected.
		Assert.Equal("You collected 2 of 5 gems", menu.SummaryHUD.GetComponent<GauntletSummary>().m_CollectedGemsText.text);

		menu.CloseSummary();
		EngineHost.RunFrames(30);
		Assert.True(menu.ButtonsHUD.activeSelf);
		// The resume button stays hidden among the summary's buttons; the ShowHide call below is
		// what resumes.
		Assert.False(menu.ButtonsHUD.GetComponent<GauntletButtons>().m_ResumeButton.activeSelf);

		menu.ShowHide();
		EngineHost.RunFrames(2);
		Assert.False(TimingManager.IsPaused);
		Assert.True(menu.m_GameHUDs.activeSelf);
		Assert.Empty(m_errors);
	}

	[Fact]
	public void GemsPastAnUnlockShowTheNoticeOnceAndUnlockTheNextPhase()
	{
		// Saved play points start at 150, so the 5 added below bring them to 155, past an unlock.
		SaveData.SetInt("ProgressItemPlaypoints_m_numPlaypoints_PlayPoints", 150);
		TheGame game = Mission(null);
		UnlockMessage message = HUDSettings.Instance.m_TreehouseUnlockMessage;

		// AddPlayPoints shows the unlock notice at once and pauses. It records 155 as the last
		// notified total and sets the arena's phase 2 flag to 1.
		game.hero.AddPlayPoints(5);
		Assert.True(message.gameObject.activeSelf);
		Assert.True(TimingManager.IsPaused);
		Assert.Equal(155, SaveData.GetInt("LastUnlockNotifiedPlaypoints"));
		Assert.Equal(1, SaveData.GetInt("ArenaCrashSite_Phase2"));

		// Answers with resume: the notice loops for a reply, resumes and hides. choose_resume is
		// then expected among the sent events.
		message.LoopForResponse();
		message.OnResumeGame();
		message.Hide();
		// Another 5 points, 160 in all, show nothing new and leave the last notified total at 155.
		game.hero.AddPlayPoints(5);
		Assert.False(message.gameObject.activeSelf);
		Assert.False(TimingManager.IsPaused);
		Assert.Equal(155, SaveData.GetInt("LastUnlockNotifiedPlaypoints"));
		Assert.Contains(analytics_events.choose_resume, TreehouseJobs2Tests.Sent());
		Assert.Empty(m_errors);
	}

	[Fact]
	public void FatalHitSendsTheDeathEventAndRunsTheDeathSection()
	{
		SectionBase death = null;
		// The death section is made inside the build callback, so it exists once the scene loads
		// and death holds it for the check below.
		TheGame game = Mission(g => g.level.deathSection = death = New<SectionBase>("Death", g.level.transform));
		GameObject missile = New<Damage>("Missile").gameObject;
		// 150 impact damage, with HandleImpact's second argument true, kills the hero at once.
		// Thirty frames later the death section is current and death_arena2 has been sent.
		missile.GetComponent<Damage>().m_impactDamage = 150f;

		game.hero.HandleImpact(missile, true);
		Assert.True(game.hero.GetHealth().isDead);
		EngineHost.RunFrames(30);

		Assert.Same(death, game.level.currentSection);
		Assert.Contains(analytics_events.death_arena2, TreehouseJobs2Tests.Sent());
		Assert.Empty(m_errors);
	}

	[Fact]
	public void FirstTutorialPagesStepThroughAndClose()
	{
		TutorialMessage tutorial = null;
		// Tutorial's one set has two items, so CheckStartTutorial shows two page buttons.
		Mission(g => tutorial = Tutorial());

		tutorial.CheckStartTutorial();
		Assert.True(TimingManager.IsPaused);
		// The music is ducked to 0.4 while the tutorial is open, the same factor the sound test
		// sees on the music source.
		Assert.Equal(0.4f, Singleton<MusicManager>.Instance.musicVolume);
		Assert.Equal(2, tutorial.GetComponentsInChildren<TutorialNextPageButton>().Length);

		// The first page's button turns to the second page. After twenty frames, tutorial.NextPage
		// past the last page closes the tutorial, unpauses the game and brings the music back to
		// 1.
		tutorial.GetComponentInChildren<TutorialNextPageButton>().NextPage();
		EngineHost.RunFrames(20);
		tutorial.NextPage();
		EngineHost.RunFrame();

		Assert.False(tutorial.IsActive);
		Assert.False(TimingManager.IsPaused);
		Assert.Equal(1f, Singleton<MusicManager>.Instance.musicVolume);
		Assert.Empty(tutorial.GetComponentsInChildren<TutorialNextPageButton>());
		Assert.Empty(m_errors);
	}

	[Fact]
	public void SuitItemTutorialShowsOnceAfterTheFirstRun()
	{
		TutorialMessage tutorial = null;
		Mission(g => tutorial = Tutorial());
		// One unlock tutorial: the TutorialTapShoot page set, tied to the Upgrade_Helmet item.
		tutorial.m_UnlockedItems = new[] { new TutorialMessage.UnlockTutorial { SuitItem = "Upgrade_Helmet", ResourceName = "TutorialTapShoot" } };
		tutorial.CheckStartTutorial();
		tutorial.HideHelp();
		// help opened and closed from the pause menu before the item is done
		GauntletOverlay overlay = PausedOnTheWrist(tutorial);
		overlay.ShowHelp();
		EngineHost.RunFrames(20);
		overlay.HideHelp();
		EngineHost.RunFrames(20);
		overlay.ShowHide();
		EngineHost.RunFrames(2);
		Assert.False(TimingManager.IsPaused);

		// While Upgrade_Helmet is not Completed, the item tutorial does not start. Once it is
		// Completed, the tutorial starts, pauses the game and saves TutorialTutorialTapShoot as 1;
		// that key is Tutorial followed by the resource name.
		tutorial.CheckStartTutorial();
		Assert.False(tutorial.IsActive);
		GameData.Get().GetProgressItem<ProgressItem>("Upgrade_Helmet").progressState = ProgressItem.ProgressState.Completed;
		tutorial.CheckStartTutorial();
		Assert.True(tutorial.IsActive);
		Assert.True(TimingManager.IsPaused);
		Assert.Equal(1, SaveData.GetInt("TutorialTutorialTapShoot"));

		TutorialNextPageButton page = tutorial.GetComponentInChildren<TutorialNextPageButton>(); // shown, not under the hidden wrist mask
		Assert.NotNull(page);
		// Ending the tutorial and checking again shows nothing, so the item tutorial runs only
		// once.
		page.EndTutorial();
		EngineHost.RunFrame();
		tutorial.CheckStartTutorial();
		Assert.False(tutorial.IsActive);
		Assert.False(TimingManager.IsPaused);
		Assert.Empty(m_errors);
	}

	[Fact]
	public void WaveStartIntroducesANewEnemyOnceWithTimeStopped()
	{
		Mission(null);
		CharacterIntroductions intros = CharacterIntroductions.Instance;
		// One intro: the Grunt in phase 1, wave 0, with its own sound effect.
		intros.m_IntroData = new[] { new CharacterIntroductions.IntroData { IntroResourceName = "IntroGrunt", BadGuyName = "Grunt", Phase = 1, Wave = 0, SoundEffect = "intro_grunt" } };
		AttackWave wave = New<AttackWave>("Wave");
		wave.m_initialDelay = 1f;

		// A wave with a one-second initial delay. After a hundred frames the intro is visible and
		// time is stopped, with timeScale at 0.
		HUDSettings.WaveStart(wave);
		EngineHost.RunFrames(100);
		Assert.True(intros.IsVisible);
		Assert.Equal(0f, Time.timeScale);
		CharacterIntro intro = intros.m_IntroParent.GetComponentInChildren<CharacterIntro>();

		// Completing the intro restores timeScale to 1 and removes the intro. CheckEnemyType(1, 0,
		// 1f) then returns false, so the same enemy is not introduced twice.
		intro.OnComplete();
		EngineHost.RunFrame();
		Assert.True(intros.IsIdle);
		Assert.Equal(1f, Time.timeScale);
		Assert.Null(intros.m_IntroParent.GetComponentInChildren<CharacterIntro>());
		Assert.False(intros.CheckEnemyType(1, 0, 1f));
		Assert.Empty(m_errors);
	}

	[Fact]
	public void WindowAndSceneryBreakIntoPiecesThatAreClearedLater()
	{
		// The scene adds the window-smash manager and a decal manager with one material.
		Mission(g => { New<WindowSmashManager>("WindowSmash"); New<DecalManager>("Decals").m_materials = new[] { new DecalManager.DecalMaterial() }; });
		SmashableWindow window = New<SmashableWindow>("Window");
		New<MeshFilter>("Pane", window.transform);
		FracturableScenery wall = New<FracturableScenery>("Wall");
		FracturedSceneryChunk chunk = New<FracturedSceneryChunk>("Chunk", wall.transform);
		chunk.gameObject.SetActive(false);
		wall.m_chunks = new[] { chunk };
		MeshCollider wallCollider = wall.gameObject.AddComponent<MeshCollider>();
		// A 2 by 2 quad centred on the wall's origin in the z = 0 plane, made of two triangles.
		wallCollider.sharedMesh = new Mesh { vertices = new[] { new Vector3(-1f, -1f, 0f), new Vector3(1f, -1f, 0f), new Vector3(1f, 1f, 0f), new Vector3(-1f, 1f, 0f) }, triangles = new[] { 0, 1, 2, 0, 2, 3 } };

		// A shot's hole in the wall, as the hit is handed over when the shot's ray meets the collider.
		DecalManager.Get().AddSingleDecal(DecalManager.DecalTypeId.kDecalTypeDamageSingle, new DecalManager.CollisionInfo(wallCollider, Vector3.back, new Vector3(0.3f, -0.3f, 0f), 0), 0f, 0.25f, -1);
		EngineHost.RunFrame();
		Mesh decals = DecalManager.Get().GetComponent<MeshFilter>().sharedMesh;
		// More than two distinct indices means the decal mesh holds at least one real triangle for
		// the hole at (0.3, -0.3, 0).
		Assert.True(decals.triangles.Distinct().Count() > 2);
		WindowSmashManager.Get().CreateWindowSmash(window);
		// The first fracture call replaces the wall and returns true; a second call returns false.
		Assert.True(wall.ReplaceStaticMeshWithFractured());
		Assert.False(wall.ReplaceStaticMeshWithFractured());

		Assert.True(window.isSmashed);
		Assert.False(wall.gameObject.activeSelf);
		Assert.True(chunk.gameObject.activeInHierarchy);
		// The shards are named windowSmash_0 and sit under the runtime root object.
		GameObject shards = GameObject.Find("windowSmash_0");
		Assert.Same(RuntimeObjects.GetRootObject().transform, shards.transform.parent);
		// After 460 frames the shards and the chunk are destroyed, and every decal triangle has
		// collapsed to one index. The check uses == null because a destroyed engine object
		// compares equal to null while the reference is still set.
		EngineHost.RunFrames(460);
		Assert.True(shards == null);
		Assert.True(chunk == null);
		Assert.Single(decals.triangles.Distinct());
	}

	[Fact]
	public void ShotHoleOnAWallAwayFromTheOriginLiesInsideTheDecalMeshBounds()
	{
		Mission(g => New<DecalManager>("Decals").m_materials = new[] { new DecalManager.DecalMaterial() });
		MeshCollider wallCollider = New<MeshCollider>("Wall");
		// The wall sits at (4, 1, 10), so its quad spans x 3 to 5 and y 0 to 2 at z = 10, and the
		// hit at (4.3, 0.7, 10) lies on it.
		wallCollider.transform.position = new Vector3(4f, 1f, 10f);
		wallCollider.sharedMesh = new Mesh { vertices = new[] { new Vector3(-1f, -1f, 0f), new Vector3(1f, -1f, 0f), new Vector3(1f, 1f, 0f), new Vector3(-1f, 1f, 0f) }, triangles = new[] { 0, 1, 2, 0, 2, 3 } };

		DecalManager.Get().AddSingleDecal(DecalManager.DecalTypeId.kDecalTypeDamageSingle, new DecalManager.CollisionInfo(wallCollider, Vector3.back, new Vector3(4.3f, 0.7f, 10f), 0), 0f, 0.25f, -1);
		EngineHost.RunFrame();
		Mesh decals = DecalManager.Get().GetComponent<MeshFilter>().sharedMesh;
		// Only the vertices that the triangles use are checked. Each must lie within the mesh
		// bounds, widened by 0.001 on every side.
		Vector3[] used = decals.triangles.Distinct().Select(i => decals.vertices[i]).ToArray();
		Assert.True(used.Length > 2);
		Vector3 min = decals.bounds.min - Vector3.one * 0.001f, max = decals.bounds.max + Vector3.one * 0.001f;
		Assert.All(used, v => Assert.True(v.x >= min.x && v.y >= min.y && v.z >= min.z && v.x <= max.x && v.y <= max.y && v.z <= max.z, v + " outside " + decals.bounds));
		Assert.Empty(m_errors);
	}

	[Fact]
	public void TappingTheEdgeArrowOfAnEnemyOffTheScreenTargetsIt()
	{
		EnemyIndicators indicators = null;
		Mission(g =>
		{
			New<LiveEnemies>("LiveEnemies");
			indicators = New<EnemyIndicators>("Indicators");
			Sprite arrow = Sprite.Create(new Texture2D(8, 8), new Rect(0f, 0f, 8f, 8f), Vector2.zero);
			indicators.m_spriteDirectionTexture = indicators.m_spriteDirectionTextureGreen = indicators.m_spriteTargetIndicator = arrow;
		});
		Transform camera = Camera.main.transform;
		GameObject enemy = new GameObject("Grunt");
		// Ten units ahead of the main camera and twenty to its right, which puts the enemy off the
		// screen on the right.
		enemy.transform.position = camera.position + camera.forward * 10f + camera.right * 20f;
		LiveEnemies.Add(enemy, LiveEnemies.EnemyType.BadGuy); // as its wave lists a spawned bad guy
		EngineHost.RunFrame();
		Assert.Null(TheGame.Instance.hero.currentAutoTarget);

		// A tap 10 pixels in from the right edge at mid-height, where the enemy's edge arrow is
		// expected.
		HostInput.Tap(new Vector2(Screen.width - 10f, Screen.height / 2f));
		Assert.Same(enemy, TheGame.Instance.hero.currentAutoTarget);
		Assert.Empty(m_errors);
	}

	[Fact]
	public void CompletingAnItemSavesItAndTheItemsItUnlocks()
	{
		GameData data = GameData.Get();
		Assert.False(GameData.HasSuitUpgrade(GameData.SuitUpgrade.Upgrade_Helmet));

		data.GetProgressItem<ProgressItem>("HelmetBase").progressState = ProgressItem.ProgressState.Completed;
		// Save keys are ProgressItem_m_progressState_ followed by the item name. Completing
		// HelmetBase saves Upgrade_Helmet as Unlocked.
		Assert.Equal("Completed", SaveData.GetString("ProgressItem_m_progressState_HelmetBase", ""));
		Assert.Equal("Unlocked", SaveData.GetString("ProgressItem_m_progressState_Upgrade_Helmet", ""));

		data.GetProgressItem<ProgressItem>("Upgrade_Helmet").progressState = ProgressItem.ProgressState.Completed;
		// HasSuitUpgrade reports the helmet only after Upgrade_Helmet is Completed.
		Assert.True(GameData.HasSuitUpgrade(GameData.SuitUpgrade.Upgrade_Helmet));
		Assert.Equal("Completed", SaveData.GetString("ProgressItem_m_progressState_Upgrade_Helmet", ""));
	}

	[Fact]
	public void OneStateChangeRipplesThroughAChainInDependencyOrder()
	{
		GameObject root = new GameObject("Progress");
		// The items are built inactive and in reverse order (Last, Middle, First), with GameData
		// added last. When the root is switched on, the chain must follow the dependencies rather
		// than the order of creation.
		root.SetActive(false);
		ProgressItemMulti last = New<ProgressItemMulti>("Last", root.transform);
		ProgressItemFeatureUnlock middle = New<ProgressItemFeatureUnlock>("Middle", root.transform);
		ProgressItemCraftMaterial first = New<ProgressItemCraftMaterial>("First", root.transform);
		first.m_playpoints = New<ProgressItemPlaypoints>("PlayPoints", root.transform);
		// First unlocks at 50 play points, counted by its own ProgressItemPlaypoints.
		first.m_playPointsRequired = 50;
		middle.m_requiredCompletion = first;
		last.m_requirements = new[] { new ProgressItemMulti.Requirement { m_item = middle, m_requiredState = ProgressItem.ProgressState.Unlocked } };
		last.m_stateOnTrue = ProgressItem.ProgressState.Completed;
		GameData data = root.AddComponent<GameData>();
		root.SetActive(true);
		Assert.Equal(ProgressItem.ProgressState.Locked, first.progressState);

		data.AddPlaypoints(50);
		Assert.Equal(ProgressItem.ProgressState.Unlocked, first.progressState);
		// Completing First unlocks Middle through m_requiredCompletion. That meets Last's one
		// requirement and moves Last to its m_stateOnTrue, Completed, which is saved.
		first.progressState = ProgressItem.ProgressState.Completed;

		Assert.Equal(ProgressItem.ProgressState.Unlocked, middle.progressState);
		Assert.Equal(ProgressItem.ProgressState.Completed, last.progressState);
		Assert.Equal("Completed", SaveData.GetString("ProgressItem_m_progressState_Last", ""));
	}

	[Fact]
	public void CraftedPartColoursShowOnTheSuitAndAMissingPartIsHidden()
	{
		GameObject hero = new GameObject("Hero");
		ColourablePiece helmet = New<ColourablePiece>("HelmetMesh", hero.transform);
		helmet.PartName = "Helmet";
		MeshRenderer renderer = helmet.gameObject.AddComponent<MeshRenderer>();
		// A Diffuse material on the helmet piece, which ApplySuitCustomisation is expected to
		// tint.
		renderer.sharedMaterial = new Material(Shader.Find("Diffuse"));
		SuitCustomizer suit = hero.AddComponent<SuitCustomizer>();

		// The weights are 100, 5 and 1. DstColor1 comes out red, and DstColor2's red channel is
		// expected at 0.8 to four decimal places, although colour2 is blue.
		suit.ApplySuitCustomisation(new SuitCustomizer.CustomPart { partName = "Helmet", isPresent = true, colour1 = Color.red, colour2 = Color.blue, colour3 = Color.green, colour1Weight = 100, colour2Weight = 5, colour3Weight = 1 });
		Assert.Equal(Color.red, renderer.material.GetColor("DstColor1"));
		Assert.Equal(0.8f, renderer.material.GetColor("DstColor2").r, 4);
		Assert.Equal(Color.red, GameGlobals.Get().m_customSuit.suitParts.Single(p => p.partName == "Helmet").colour1);

		// A part marked not present hides its piece, and HaveIGotAHelmet then returns false.
		suit.ApplySuitCustomisation(new SuitCustomizer.CustomPart { partName = "Helmet", isPresent = false });
		Assert.False(helmet.gameObject.activeSelf);
		Assert.False(SuitCustomizer.HaveIGotAHelmet());
	}

	[Fact]
	public void CreditsShowTheLanguagesText()
	{
		GameObject credits = new GameObject("Credits");
		// The object stays inactive until the text and the title count are set, so
		// CreditsLocalisation works on them when the object is switched on.
		credits.SetActive(false);
		credits.AddComponent<CreditsLocalisation>().m_CreditsText = New<Text>("Text", credits.transform);
		credits.GetComponent<CreditsLocalisation>().m_NumberOfTitles = 26;
		credits.GetComponent<CreditsLocalisation>().m_CreditsText.text = "<b>Legal1</b><b>CreditTitle1</b><b>CreditTitle12</b><b>CreditTitle24</b><b>CreditTitle25</b>";
		credits.SetActive(true);
		Assert.Equal("<b>All trademarks are the property of their respective owners.</b><b>Producer</b><b>Writing</b><b>Studio Director</b><b>Original Concept</b>", credits.GetComponent<CreditsLocalisation>().m_CreditsText.text);
	}

	[Fact]
	public void SoundsPlayByIdAndMusicDucksUnderMenus()
	{
		AudioClip press = new AudioClip { length = 2f };
		GameObject sfxObject = new GameObject("SFX");
		SoundEffectBank bank = sfxObject.AddComponent<SoundEffectBank>();
		bank.m_audioClips = new[] { new SoundEffectBank.Clip { clipId = "gauntlet_start", clip = press, m_volume = 0.5f } };
		SoundEffectManager sfx = sfxObject.AddComponent<SoundEffectManager>();
		MusicManager music = New<MusicManager>("Music");
		AudioClip arena = new AudioClip { length = 60f }, fight = new AudioClip { length = 60f };
		music.m_audioClips = new[] { new MusicManager.Clip { id = MusicManager.MusicID.InGameArena, clip = arena }, new MusicManager.Clip { id = MusicManager.MusicID.InGameFightBox, clip = fight } };
		EngineHost.RunFrame();

		Assert.Same(press, sfx.PlayClip("gauntlet_start").source.clip);
		SoundEffectManager.Emitter voice = sfx.PlayClip("gauntlet_start");
		// The emitter takes the clip's volume of 0.5. Setting sfxVolume to 0.5 then brings a
		// playing emitter to 0.25, the product of the two.
		Assert.Equal(0.5f, voice.source.volume);
		Assert.Null(sfx.PlayClip("no_such_clip"));
		sfx.sfxVolume = 0.5f;
		Assert.Equal(0.25f, voice.source.volume);
		// StopClip fades the emitter over half a second; six frames in, its volume is between 0.1
		// and 0.2.
		sfx.StopClip(voice, 0.5f);
		EngineHost.RunFrames(6);
		Assert.InRange(voice.source.volume, 0.1f, 0.2f);

		// Music already playing is ducked under the menu and restored after it.
		AudioSource source = music.GetComponent<AudioSource>();
		music.PlayClip(MusicManager.MusicID.InGameArena);
		TutorialMessage.DuckMusic();
		EngineHost.RunFrame();
		Assert.Same(arena, source.clip);
		// Ducked music plays at 0.4 of the playing level of 0.65, and RestoreMusic brings it back
		// to 0.65.
		Assert.Equal(0.65f * 0.4f, source.volume, 4);
		TutorialMessage.RestoreMusic();
		EngineHost.RunFrame();
		Assert.Equal(0.65f, source.volume, 4);

		// A new track waits for the playing one to fade out over half a second.
		music.PlayClip(MusicManager.MusicID.InGameFightBox);
		// Six frames after the new request the old track is still on, partly faded. Twelve frames
		// later the new clip is playing.
		EngineHost.RunFrames(6);
		Assert.Same(arena, source.clip);
		Assert.InRange(source.volume, 0.2f, 0.5f);
		EngineHost.RunFrames(12);
		Assert.Same(fight, source.clip);

		// With the music volume at 0, ducking leaves it at 0.
		music.musicVolume = 0f;
		TutorialMessage.DuckMusic();
		Assert.Equal(0f, music.musicVolume);
	}

	// ---- set-up

	TheGame Mission(Action<TheGame> build)
	{
		TheGame game = null;
		foreach (string name in new[] { "Treehouse", "ArenaAndCutscenes", "InterstitialLoader" }) EngineHost.RegisterScene(name, null);
		EngineHost.RegisterScene("Arena_Crash_Site", () =>
		{
			game = New<TheGame>("TheGame");
			New<LevelLoad>("LevelLoad");
			CameraManager cameras = New<CameraManager>("CameraManager");
			cameras.theCamera = New<Camera>("Main Camera", cameras.transform);
			// The MainCamera tag is what Camera.main finds; the edge-arrow test reads the camera
			// that way.
			cameras.theCamera.tag = "MainCamera";
			cameras.theCamera.gameObject.AddComponent<MyTonemap>();
			New<SoundEffectManager>("SoundEffectManager");
			New<MusicManager>("MusicManager");
			New<BulletTimeEffects>("BulletTime");
			New<ProjectileManager>("ProjectileManager");
			New<CharacterIntroductions>("Intros").m_IntroParent = new GameObject("IntroParent");
			Hud();
			game.hero = Hero(game.transform);
			game.level = New<LevelBase>("Level", game.transform);
			SectionBase arena = New<SectionBase>("Arena", game.level.transform);
			// Phase unlock 1, which the restart test expects back as the start phase.
			arena.m_PhaseUnlock = 1;
			game.level.initialSection = arena;
			build?.Invoke(game);
		});
		Application.LoadLevel("Arena_Crash_Site");
		EngineHost.RunFrames(3);
		return game;
	}

	/// <summary>
	/// Builds HUDSettings with a main HUD and a pause object, two gem images each with a Count
	/// text, and six LevelStartEnd texts. It also adds the wave-start HUD and an inactive unlock
	/// notice with an Animator.
	/// </summary>
	static void Hud()
	{
		HUDSettings hud = New<HUDSettings>("HUD");
		hud.m_MainHUD = Child(hud, "MainHUD");
		hud.m_TreehouseUnlockedButton = Child(hud, "TreehouseUnlocked");
		hud.m_Pause = Child(hud, "Pause");
		hud.m_LeftGemAvailableImage = New<Image>("LeftGems", hud.transform);
		New<Text>("Count", hud.m_LeftGemAvailableImage.transform);
		hud.m_RightGemAvailableImage = New<Image>("RightGems", hud.transform);
		New<Text>("Count", hud.m_RightGemAvailableImage.transform);
		hud.m_LevelStartEnd = New<LevelStartEnd>("LevelStartEnd", hud.transform);
		hud.m_LevelStartEnd.m_Text = Enumerable.Range(0, 6).Select(i => New<Text>("Text" + i, hud.m_LevelStartEnd.transform)).ToArray();
		hud.m_WaveStart = New<WaveStartHUD>("WaveStart", hud.transform);
		hud.m_TreehouseUnlockMessage = New<UnlockMessage>("UnlockMessage", hud.transform);
		hud.m_TreehouseUnlockMessage.gameObject.AddComponent<Animator>();
		hud.m_TreehouseUnlockMessage.gameObject.SetActive(false);
	}

	// the wrist opened by the pause button, with the tutorial's help pages behind its mask
	static GauntletOverlay PausedOnTheWrist(TutorialMessage tutorial)
	{
		GauntletOverlay overlay = Overlay();
		overlay.m_Tutorials = tutorial;
		// Reads ResourceNames[0], so the tutorial must already have at least one set, as Tutorial
		// gives it. Three copies of that set follow.
		tutorial.ResourceNames = new[] { tutorial.ResourceNames[0], tutorial.ResourceNames[0], tutorial.ResourceNames[0] };
		tutorial.m_GauntletMask = New<RectTransform>("Mask").gameObject;
		// The same steps as the pause test: two frames, ShowHide, then forty frames for the wrist
		// to open.
		EngineHost.RunFrames(2);
		overlay.ShowHide();
		EngineHost.RunFrames(40);
		return overlay;
	}

	static GauntletOverlay Overlay()
	{
		GauntletOverlay overlay = New<GauntletOverlay>("GauntletOverlay");
		overlay.m_camera = New<Camera>("GauntletCamera");
		overlay.m_camera.gameObject.SetActive(false);
		overlay.m_PauseButton = new GameObject("PauseButton");
		overlay.m_Reticule = Child(overlay, "Reticule");
		overlay.m_mesh = Child(overlay, "Mesh");
		overlay.m_MoveCurve = overlay.m_SpinCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		overlay.m_HUDbuttons = Buttons(overlay.transform).gameObject;
		overlay.m_HUDbuttons.SetActive(false);
		return overlay;
	}

	/// <summary>
	/// Wrist buttons with plus, total, resume and back children and an Image for the treehouse
	/// button. Overlay and the summary menu both use them.
	/// </summary>
	static GauntletButtons Buttons(Transform parent)
	{
		GauntletButtons buttons = New<GauntletButtons>("Buttons", parent);
		buttons.gameObject.AddComponent<RectTransform>();
		buttons.m_Plus = Child(buttons, "Plus");
		buttons.m_UnlockedTotal = Child(buttons, "Total");
		buttons.m_ResumeButton = Child(buttons, "Resume");
		buttons.m_BackButton = Child(buttons, "Back");
		buttons.m_TreehouseButton = New<Image>("Treehouse", buttons.transform);
		return buttons;
	}

	static TutorialMessage Tutorial()
	{
		TutorialMessage tutorial = New<TutorialMessage>("Tutorials");
		// One set with two items, which is the page count the tutorial tests expect.
		tutorial.ResourceNames = new[] { new TutorialMessage.TutorialSet { Items = new[] { "TutorialTapShoot", "TutorialSwipeCollect" } } };
		tutorial.m_NextPageCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		tutorial.m_HUD = new GameObject("HUD");
		return tutorial;
	}

	/// <summary>
	/// Gives the hero a shield, projectile combat, a weapon selector and one auto-targeting arm for
	/// each side, both sharing the selector. All three aiming transforms of each arm are the hero's
	/// own transform.
	/// </summary>
	static HeroControlScript Hero(Transform parent)
	{
		HeroControlScript hero = New<HeroControlScript>("Hero", parent);
		hero.gameObject.AddComponent<HeroShield>();
		hero.gameObject.AddComponent<ProjectileCombat.HeroProjectileCombat>();
		HeroWeaponSelector weapons = hero.gameObject.AddComponent<HeroWeaponSelector>();
		foreach (HeroAutoTargeting.WeaponSide side in new[] { HeroAutoTargeting.WeaponSide.Left, HeroAutoTargeting.WeaponSide.Right })
		{
			HeroAutoTargeting arm = hero.gameObject.AddComponent<HeroAutoTargeting>();
			arm.m_weaponSide = side;
			arm.m_weaponSelector = weapons;
			arm.m_shoulderTransform = arm.m_aimingOverlayRelativeTransform = arm.m_weaponMuzzleTransform = arm.transform;
		}
		// GetComponent<Animator>() is dereferenced, so an Animator must already be on the hero
		// object; this method adds none itself.
		hero.Hero = hero.GetComponent<Animator>().gameObject;
		return hero;
	}

	static GameObject Child(Component parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	static T New<T>(string name, Transform parent = null) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		return go.AddComponent<T>();
	}
}
