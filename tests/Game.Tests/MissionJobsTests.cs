/*
 * Plays whole missions of the game frame by frame through EngineHost, one xUnit test per scenario:
 * arena waves, bullet-time following of shots, catching and throwing mortars, gems, the hero's
 * shield, tutorials, the fight box, rail flights, a boss phase and the finale. Each test calls
 * Mission with a scene name and a build callback. Mission registers a scene that creates the
 * shared managers, HUD, orb pool, hero and level, hands the TheGame to the callback to add
 * sections, then loads the scene and runs one frame. After that, the tests act only through host
 * frames, simulated touches and SendMessage calls for animation events and impacts, and they read
 * back results from SaveData, the analytics dump and live objects. The constructor gives every
 * test instance a reset host, its own new temporary data folder and a log hook that records every
 * message above plain Log, so each test can end by asserting that none was raised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class MissionJobsTests
{
	/// <summary>
	/// Text of every warning, error, assert or exception logged during the test; every test's last
	/// assertion is that this list is empty.
	/// </summary>
	readonly List<string> m_errors = new List<string>();

	public MissionJobsTests()
	{
		// Reset comes first so host state from an earlier test cannot reach this one; the
		// persistent data path then points at a freshly created, uniquely named folder under the
		// system temp directory.
		EngineHost.Reset();
		EngineHost.PersistentDataPath = Directory.CreateTempSubdirectory("missions").FullName;
		// Plain Log output is allowed; any other log type is recorded and fails the test at its
		// final check.
		Application.RegisterLogCallback((text, stack, type) => { if (type != LogType.Log) m_errors.Add(text); });
	}

	/// <summary>
	/// One grunt and a gun: the tap makes him the hero's auto target, the fired shot is delivered
	/// onto him, and the arena, set to exit when all are dead, is expected to close, save the next
	/// phase and set the end banner.
	/// </summary>
	[Fact]
	public void ArenaWaveClearedSavesNextPhaseAndShowsBanners()
	{
		ArenaCombat arena = null;
		Mission("Arena_Crash_Site", game =>
		{
			arena = Section<ArenaCombat>(game, "Arena");
			arena.m_PhaseUnlock = 1;
			arena.m_exitOnAllDead = true;
			Wave(arena, 1);
			Gun(game);
		});
		// Wave sets every spawn delay to zero, so these frames are for the section to start and
		// the single grunt to appear.
		EngineHost.RunFrames(30);

		// The spawned copy under the wave, not the prefab from Grunt, which sits under an inactive
		// holder and so is never active in the scene.
		BadGuy grunt = arena.m_firstWave.GetComponentInChildren<BadGuy>();
		Assert.True(grunt.gameObject.activeSelf);
		Assert.Contains(analytics_events.start_zone_2_2, Events());
		// The grunt's world position is projected through the main camera so the tap lands on him
		// on screen.
		Tap(Camera.main.WorldToScreenPoint(grunt.transform.position));
		Assert.Same(grunt.gameObject, TheGame.Instance.hero.currentAutoTarget);
		// FiredShot waits for the weapon to fire, and Shoot then delivers that shot's impact on
		// the grunt directly instead of letting it fly there.
		Shoot(grunt.gameObject, FiredShot());
		// Frames for the death, the all-dead exit and the end banner to play out.
		EngineHost.RunFrames(120);

		Assert.False(arena.gameObject.activeSelf);
		// With m_PhaseUnlock 1 a won arena stores 1 under ArenaCrashSite_Phase2;
		// ArenaEndedWithTheHeroDeadUnlocksNoPhase checks that the same key stays 0 when the hero
		// dies.
		Assert.Equal(1, SaveData.GetInt("ArenaCrashSite_Phase2"));
		// Index 5 is the last of the six Text slots that Mission builds under LevelStartEnd.
		Assert.Equal("02", HUDSettings.Instance.m_LevelStartEnd.m_Text[5].text);
		Assert.Empty(m_errors);
	}

	/// <summary>
	/// Three shots at two grunts; only the shot that will kill the last one still standing switches
	/// on the missile camera and slowed time, and the two shots before it do neither.
	/// </summary>
	[Fact]
	public void OnlyTheShotAtTheWavesLastLivingEnemyIsFollowedInBulletTime()
	{
		ArenaCombat arena = null;
		MissileCameraManager missileCam = null;
		Mission("Arena_Crash_Site", game =>
		{
			arena = Section<ArenaCombat>(game, "Arena");
			Wave(arena, 2);
			// 150 health against the 100 impact damage Gun gives the shot: the first hit on this
			// grunt leaves him at 50, so he needs a second shot, while the other grunt falls to
			// one.
			arena.m_firstWave.m_badGuyPrefabs[1].GetComponent<CharacterHealth>().m_initialHealth = 150f;
			missileCam = Gun(game);
		});
		EngineHost.RunFrames(30);
		BadGuy[] grunts = arena.m_firstWave.GetComponentsInChildren<BadGuy>();

		// A shot that leaves the second grunt standing, one that kills the first while the second
		// lives, and the one that kills the second: only that last is followed.
		foreach ((BadGuy target, bool followed) in new[] { (grunts[1], false), (grunts[0], false), (grunts[1], true) })
		{
			Tap(Camera.main.WorldToScreenPoint(target.transform.position));
			ProjectileBase shot = FiredShot();
			// Checked 5 frames after firing and before Shoot lands the hit, so whether to follow
			// is settled while the target is still alive.
			EngineHost.RunFrames(5);
			Assert.Equal(followed, missileCam.IsTracking());
			// Bullet time shows up as a time scale below 1; Gun's curve takes it from 1 toward
			// 0.1.
			Assert.Equal(followed, Time.timeScale < 1f);
			Shoot(target.gameObject, shot);
		}
		Assert.True(grunts[1].GetHealth().isDead);
		Assert.Empty(m_errors);
	}

	/// <summary>
	/// A followed shot must stay visible: while the missile camera tracks it, the shot has to lie
	/// ahead of the main camera.
	/// </summary>
	[Fact]
	public void TheShotFollowedInBulletTimeIsInFrontOfTheMissileCamera()
	{
		ArenaCombat arena = null;
		MissileCameraManager missileCam = null;
		Mission("Arena_Crash_Site", game =>
		{
			arena = Section<ArenaCombat>(game, "Arena");
			Wave(arena, 1);
			missileCam = Gun(game);
		});
		EngineHost.RunFrames(30);
		BadGuy grunt = arena.m_firstWave.GetComponentInChildren<BadGuy>();

		Tap(Camera.main.WorldToScreenPoint(grunt.transform.position));
		ProjectileBase shot = FiredShot();
		EngineHost.RunFrames(5);
		Assert.True(missileCam.IsTracking());
		Transform view = Camera.main.transform;
		// A positive dot product of the view's forward axis with the offset from camera to shot
		// means the shot is in front of the camera; zero or less would put it beside or behind.
		Assert.True(Vector3.Dot(view.forward, shot.transform.position - view.position) > 0f);
		Shoot(grunt.gameObject, shot);
		Assert.Empty(m_errors);
	}

	/// <summary>
	/// A grunt throws a mortar, the player taps its catch sprite, drags downward to aim, holds past
	/// the aim time limit, and releases; the thrown-back mortar is expected to kill the grunt and
	/// log its first use.
	/// </summary>
	[Fact]
	public void CaughtEnemyMortarIsAimedByADownwardDragAndThrownBack()
	{
		// The hero's mortar unlock, set in Hero, requires this progress item; it is completed
		// before the scene loads, so the unlock is already met when the hero first checks it.
		GameData.Get().GetProgressItem<ProgressItem>("Upgrade_SecondaryFire_Lvl1").progressState = ProgressItem.ProgressState.Completed;
		BadGuy grunt = null;
		Mission("Arena_Crash_Site", game =>
		{
			ArenaCombat arena = Section<ArenaCombat>(game, "Arena");
			New<NavigationNode>("Node", arena.transform);
			grunt = Grunt();
			grunt.transform.parent = arena.transform;
			// The grunt throws the same PlayerMortarLvl1 type that MortarPool's pool holds and the
			// hero's unlock names, so the catch and the throw back both act on one pooled mortar.
			ProjectileCombat.BadGuyProjectileCombat thrower = grunt.gameObject.AddComponent<ProjectileCombat.BadGuyProjectileCombat>();
			thrower.m_missileType = ProjectileType.PlayerMortarLvl1;
			thrower.m_rightProjectileHoldTransform = New<Transform>("Hand", grunt.transform);
			thrower.m_rightProjectileHoldTransform.position = new Vector3(0f, 1f, 1.2f);
			// The returned value is the pool's prefab, so the box collider goes on the prefab, and
			// every pooled copy is made from it.
			MortarPool<MortarProjectile>().gameObject.AddComponent<BoxCollider>();
			// An object carrying a UIUnityEventForwarder; the catch sprite is found further down
			// as the forwarder whose m_receiver is the live mortar.
			UI<UIUnityEventForwarder>("MortarDetonator");
			New<CharacterIntroductions>("Intros");
			New<MissileCameraManager>("MissileCamera", game.hero.transform).m_missileCam = New<MissileCam>("MissileCam");
		});
		ProjectileCombat.HeroProjectileCombat hero = TheGame.Instance.hero.GetHeroProjectileCombatController();
		// Allows the aim to snap to a target near the arc's landing point, which the grunt's
		// placement below relies on.
		hero.m_mortarAim.m_snapMortarToNearbyTargets = true;
		EngineHost.RunFrames(5);

		// ThrowMissile starts the throw; the ReleaseProjectile animation event sent next is what
		// lets the mortar leave his hand.
		grunt.ThrowMissile();
		grunt.gameObject.SendMessage("OnAnimationEvent", "ReleaseProjectile");
		EngineHost.RunFrame();
		// The first active PlayerMortarLvl1 is the one the grunt just released;
		// Assert.IsAssignableFrom both checks the type and returns it cast to MortarBase.
		MortarBase mortar = Assert.IsAssignableFrom<MortarBase>(ProjectileManager.ActiveInstance.GetActiveProjectilesOfType(ProjectileType.PlayerMortarLvl1)[0]);
		UIUnityEventForwarder catchSprite = Array.Find(UnityEngine.Object.FindObjectsOfType<UIUnityEventForwarder>(), f => f.m_receiver == mortar.gameObject);
		Assert.True(catchSprite.gameObject.activeSelf);
		// Clicking the sprite is the player's catch, and one frame later the hero's MortarAim
		// holds this very mortar.
		catchSprite.OnClick();
		EngineHost.RunFrame();
		Assert.Same(mortar, hero.m_mortarAim.heldMortar);

		// A downward drag aims; while the finger holds, the grunt stands by where the arc lands,
		// so the aim snaps to him.
		void Finger(float y, TouchPhase phase)
		{
			EngineHost.SetTouches(new Touch { fingerId = 0, position = new Vector2(500f, y), phase = phase });
			EngineHost.RunFrame();
		}
		// The finger goes down at y 600 and moves to 500 and then to 300, a downward drag of 300
		// pixels; repeating 300 reports the finger as moving without shifting it.
		Finger(600f, TouchPhase.Began);
		Finger(500f, TouchPhase.Moved);
		Finger(300f, TouchPhase.Moved);
		Finger(300f, TouchPhase.Moved);
		// Held past the 2 second aim limit, the slow motion blends back to normal time in half a
		// real second.
		Assert.True(Time.timeScale < 1f);
		for (int frame = 0; frame < 80; frame++)
			Finger(300f, TouchPhase.Moved);
		Assert.Equal(1f, Time.timeScale);
		// The landing point is read only after aiming has settled, and the grunt is put 0.3 m
		// along x from it, so the snap picks him for the final arc.
		grunt.transform.position = TheGame.Instance.hero.GetComponent<HeroProjectileMortarPath>().landingPoint + new Vector3(0.3f, 0f, 0f);
		Finger(300f, TouchPhase.Moved);
		Finger(300f, TouchPhase.Ended);
		EngineHost.SetTouches();
		EngineHost.RunFrame();
		// Lifting the finger ends the aim; the hero's own ReleaseProjectile event then throws the
		// mortar, leaving his hand empty.
		TheGame.Instance.hero.gameObject.SendMessage("OnAnimationEvent", "ReleaseProjectile");

		Assert.Null(hero.m_mortarAim.heldMortar);
		Assert.False(mortar.IsAttached());
		// It lands on him, as the engine hands the hit over.
		Shoot(grunt.gameObject, mortar);
		Assert.True(grunt.GetHealth().isDead);
		// The key is read with a default of true, so false means the game stored false for it.
		Assert.False(SaveData.GetBool("FirstMortarUse", true));
		Assert.Contains(analytics_events.mortar_used, Events());
		Assert.Empty(m_errors);
	}

	/// <summary>
	/// Orbs released 2 m from the hero, who is built at the origin, fly to him and turn into one
	/// play point each.
	/// </summary>
	[Fact]
	public void GemsNearTheHeroBecomePlayPoints()
	{
		Mission("Arena_Crash_Site", game => New<NavigationNode>("Node", Section<ArenaCombat>(game, "Arena").transform));
		EngineHost.RunFrames(5);
		int points = GameData.Get().GetPlaypointsItem().m_numPlaypoints;

		// GemsLeftLyingDecayWithoutPoints releases orbs at (5,0,0) instead and gets nothing, so
		// the 2 m here is within collecting range.
		OrbManager.Instance.ReleaseTheOrbs(new Vector3(2f, 0f, 0f), 3);
		EngineHost.RunFrames(300);

		Assert.False(OrbManager.Instance.HaveActiveOrbs());
		// 3 orbs give 3 play points and a HUD total of 3, one for each orb.
		Assert.Equal(points + 3, GameData.Get().GetPlaypointsItem().m_numPlaypoints);
		Assert.Equal(3, HUDSettings.Instance.GetCollectedOrbTotal());
		Assert.Empty(m_errors);
	}

	/// <summary>
	/// The hero takes hits from a bare Damage: while the shield is up, a player shot spawned on him
	/// is stopped, and after the shield's duration has run, shots and hits get through again.
	/// </summary>
	[Fact]
	public void AHitTheHeroSurvivesRaisesHisShieldThatStopsShotsNearHimUntilItRunsOut()
	{
		Mission("Arena_Crash_Site", game =>
		{
			New<NavigationNode>("Node", Section<ArenaCombat>(game, "Arena").transform);
			Gun(game);
		});
		EngineHost.RunFrames(2);
		HeroControlScript hero = TheGame.Instance.hero;
		Damage missile = New<Damage>("Missile");

		// Two impacts in the same frame, with no frame run between them.
		hero.HandleImpact(missile.gameObject, false);
		hero.HandleImpact(missile.gameObject, false);
		Assert.Equal(94f, hero.GetHealth().health);
		// A player shot spawned at the missile's position with the hero as its target; one frame
		// later it is inactive because the shield is up.
		ProjectileBase shot = ProjectileManager.ActiveInstance.CreateProjectile(ProjectileType.PlayerProjectile, missile.gameObject, missile.transform, hero.transform, null);
		EngineHost.RunFrame();
		Assert.False(shot.gameObject.activeSelf);

		// The shield's duration counted in frames; for example, 3 s at a 1/30 s step gives 90
		// frames, and the int cast drops any fraction.
		EngineHost.RunFrames((int)(hero.shield.m_shieldDuration / EngineHost.FrameStep));
		shot = ProjectileManager.ActiveInstance.CreateProjectile(ProjectileType.PlayerProjectile, missile.gameObject, missile.transform, hero.transform, null);
		EngineHost.RunFrame();
		Assert.True(shot.gameObject.activeSelf);
		// With the shield gone this hit costs 6, taking 94 to 88.
		hero.HandleImpact(missile.gameObject, false);
		Assert.Equal(88f, hero.GetHealth().health);
		Assert.Empty(m_errors);
	}

	/// <summary>
	/// Orbs released 5 m from the hero, out of his reach, expire on their own and add no play
	/// points.
	/// </summary>
	[Fact]
	public void GemsLeftLyingDecayWithoutPoints()
	{
		Mission("Arena_Crash_Site", game => New<NavigationNode>("Node", Section<ArenaCombat>(game, "Arena").transform).transform.position = new Vector3(5f, 0f, 0f));
		EngineHost.RunFrames(5);
		int points = GameData.Get().GetPlaypointsItem().m_numPlaypoints;

		OrbManager.Instance.ReleaseTheOrbs(new Vector3(5f, 0f, 0f), 2);
		// Frames for the uncollected orbs to run out their life.
		EngineHost.RunFrames(30 * 16);

		Assert.False(OrbManager.Instance.HaveActiveOrbs());
		Assert.Equal(points, GameData.Get().GetPlaypointsItem().m_numPlaypoints);
		Assert.Empty(m_errors);
	}

	/// <summary>
	/// The tutorial starts with tap-to-shoot off and the hero invulnerable, switches to gem pickup
	/// while keeping an orb lying, and hands over to the arena once the hero picks the orb up.
	/// </summary>
	[Fact]
	public void TutorialKeepsGemsUntilPickedUpThenHandsBackToTheArena()
	{
		ArenaCombatTutorial tutorial = null;
		ArenaCombat arena = null;
		Mission("Arena_Crash_Site", game =>
		{
			// Built first, so Section makes the tutorial the level's initial section; the arena
			// built after it is reached only as its nextSection.
			tutorial = Section<ArenaCombatTutorial>(game, "Tutorial");
			New<NavigationNode>("Node", tutorial.transform).transform.position = new Vector3(5f, 0f, 0f);
			tutorial.nextSection = arena = Section<ArenaCombat>(game, "Arena");
			New<NavigationNode>("Node", arena.transform);
			New<TutorialMessage>("Tutorials");
		});
		HeroControlScript hero = TheGame.Instance.hero;
		EngineHost.RunFrame();
		Assert.True(TheGame.Instance.tapToShootDisabled);
		Assert.True(hero.shield.invulnerable);

		// One orb 5 m away, where GemsLeftLyingDecayWithoutPoints shows orbs expire; here it is
		// expected to stay while the tutorial switches to PickupGems.
		OrbManager.Instance.ReleaseTheOrbs(new Vector3(5f, 0f, 0f), 1);
		EngineHost.RunFrames(30 * 16);
		Assert.Equal(ArenaCombatTutorial.TutorialGameType.PickupGems, tutorial.m_tutorialType);
		Assert.False(TheGame.Instance.tapToShootDisabled);
		Assert.True(OrbManager.Instance.HaveActiveOrbs());

		// Moving the hero onto the orb picks it up, and within 90 frames the tutorial ends, the
		// arena becomes current and invulnerability is lifted.
		hero.transform.position = new Vector3(5f, 0f, 0f);
		EngineHost.RunFrames(30 * 3);
		Assert.Same(arena, TheGame.Instance.level.currentSection);
		Assert.False(TheGame.Instance.inTutorial);
		Assert.False(hero.shield.invulnerable);
		Assert.Empty(m_errors);
	}

	/// <summary>
	/// Four chained tutorial steps, each with one weak grunt; the loop closes each page as it
	/// appears, records which step showed it, then downs that step's grunt, and the recorded order
	/// must match exactly.
	/// </summary>
	[Fact]
	public void ArenaTutorialStepsRunInTurnEachShowingItsPage()
	{
		TutorialMessage tutorial = null;
		Mission("Arena_Crash_Site", game =>
		{
			tutorial = New<TutorialMessage>("Tutorials");
			// One resource set with no items, so the only pages that can appear are the triggered
			// ones named below.
			tutorial.ResourceNames = new[] { new TutorialMessage.TutorialSet { Items = new string[0] } };
			tutorial.m_TriggeredTutorials = new[] { "TutorialTapShoot", "TutorialSwipeCollect", "TutorialTapCatch", "TutorialStartFightbox", "TutorialWellDone", "TutorialEndFightBox" };
			ArenaCombatTutorial last = null;
			// Only four steps are built, yet the expected list has a PickupGems entry between
			// ShootAll and Catch, so the ShootAll step is expected to turn itself into gem pickup
			// before moving on.
			foreach (ArenaCombatTutorial.TutorialGameType type in new[] { ArenaCombatTutorial.TutorialGameType.ShootAll, ArenaCombatTutorial.TutorialGameType.Catch, ArenaCombatTutorial.TutorialGameType.Melee, ArenaCombatTutorial.TutorialGameType.Completed })
			{
				ArenaCombatTutorial step = Section<ArenaCombatTutorial>(game, type.ToString());
				step.m_tutorialType = type;
				// Each later step is linked from the one before it, so the four run in the order
				// listed.
				if (last) last.nextSection = step;
				else step.m_Tutorial = tutorial; // checked as the first step begins (no opening pages here)
				Wave(step, 1);
				step.m_firstWave.m_badGuyPrefabs[0].GetComponent<CharacterHealth>().m_initialHealth = 5f; // one hit downs him
				last = step;
			}
		});

		// The player closes each page as it shows, then downs the step's grunt; his gems fly to the hero.
		List<string> shown = new List<string>();
		// Stops after six pages or 2700 frames (30 * 90), whichever comes first, so a stalled
		// sequence ends and fails on the list check instead of looping forever.
		for (int frame = 0; frame < 30 * 90 && shown.Count < 6; frame++)
		{
			EngineHost.RunFrame();
			TutorialNextPageButton page = tutorial.GetComponentInChildren<TutorialNextPageButton>();
			// Frames with no page showing are only run through.
			if (page == null) continue;
			ArenaCombatTutorial step = (ArenaCombatTutorial)TheGame.Instance.level.currentSection;
			// The step type and page name with the (Clone) suffix of an instantiated copy removed,
			// for example "ShootAll TutorialTapShoot".
			shown.Add(step.m_tutorialType + " " + page.name.Replace("(Clone)", ""));
			page.EndTutorial();
			BadGuy grunt = step.GetComponentInChildren<BadGuy>();
			// Unity's bool conversion makes a missing or destroyed grunt false, so steps without a
			// living grunt get no shot; Shoot with no shot delivers a bare Damage.
			if (grunt && !grunt.GetHealth().isDead) Shoot(grunt.gameObject);
		}
		// The Melee step shows two pages, TutorialStartFightbox and then TutorialEndFightBox,
		// before the Completed step shows TutorialWellDone.
		Assert.Equal(new[] { "ShootAll TutorialTapShoot", "PickupGems TutorialSwipeCollect", "Catch TutorialTapCatch", "Melee TutorialStartFightbox", "Melee TutorialEndFightBox", "Completed TutorialWellDone" }, shown);
		Assert.Empty(m_errors);
	}

	/// <summary>
	/// A grunt that walks to a path node whose action is Throw is expected to draw exactly one
	/// mortar from the pool.
	/// </summary>
	[Fact]
	public void EnemyAtANodeWithAThrowActionPicksUpAMortar()
	{
		BadGuy grunt = null;
		Mission("Arena_Crash_Site", game =>
		{
			ArenaCombat arena = Section<ArenaCombat>(game, "Arena");
			New<NavigationNode>("Node", arena.transform);
			BadGuyPath path = New<BadGuyPath>("Path", arena.transform);
			// A one-node path from z 5 to z 4 whose node carries a Throw action with a fixed 1 s
			// wait, since its min and max are equal.
			path.m_nodes.Add(new BadGuyNode { m_direction = true, m_spline = Spline(arena.transform, new Vector3(0f, 0f, 5f), new Vector3(0f, 0f, 4f)), m_exitNodes = new List<BadGuyNode>(),
				m_pathAction = new List<PathAction> { new PathAction { m_action = PathAction.Action.Throw, m_timeMin = 1f, m_timeMax = 1f } } });
			grunt = Grunt();
			grunt.transform.parent = arena.transform;
			ProjectileCombat.BadGuyProjectileCombat thrower = grunt.gameObject.AddComponent<ProjectileCombat.BadGuyProjectileCombat>();
			thrower.m_missileType = ProjectileType.PlayerMortarLvl1;
			thrower.m_rightProjectileHoldTransform = New<Transform>("Hand", grunt.transform);
			path.m_badGuys.Add(grunt);
			MortarPool<MortarProjectile>();
			UI<UIUnityEventForwarder>("MortarDetonator");
			New<CharacterIntroductions>("Intros");
		});
		EngineHost.RunFrame();
		// Root motion does not move the grunt here, so Walk moves him by hand to the node's end at
		// z 4, which takes about 20 frames at 0.05 a frame.
		Walk(grunt, new Vector3(0f, 0f, 4f));
		EngineHost.RunFrames(30);

		// Exactly one active mortar: the grunt picked one up, and only once.
		Assert.Single(ProjectileManager.ActiveInstance.GetActiveProjectilesOfType(ProjectileType.PlayerMortarLvl1));
		Assert.Empty(m_errors);
	}

	/// <summary>
	/// A tapped attacker takes the hero into the fight box, one melee blow kills him there, and the
	/// level returns to the arena after logging that the fight box was found and won.
	/// </summary>
	[Fact]
	public void TappedAttackerIsFoughtInTheFightBoxAndTheArenaResumes()
	{
		ArenaCombat arena = null;
		BadGuy grunt = null;
		Mission("Arena_Crash_Site", game =>
		{
			arena = Section<ArenaCombat>(game, "Arena");
			// Built second, so the arena stays the initial section; the fight box is reached only
			// through m_fightBox.
			arena.m_fightBox = Section<SectionFightBox>(game, "FightBox");
			New<NavigationNode>("Node", arena.transform);
			BadGuyPath path = New<BadGuyPath>("Path", arena.transform);
			// The node's spline runs from z 3 to z 1.6, with a 30 s Attack action and an attack
			// spline from z 5 to z 1.6.
			path.m_nodes.Add(new BadGuyNode { m_direction = true, m_spline = Spline(arena.transform, new Vector3(0f, 0f, 3f), new Vector3(0f, 0f, 1.6f)), m_exitNodes = new List<BadGuyNode>(),
				m_pathAction = new List<PathAction> { new PathAction { m_action = PathAction.Action.Attack, m_timeMin = 30f, m_timeMax = 30f } },
				m_attackSplines = new List<Spline> { Spline(arena.transform, new Vector3(0f, 0f, 5f), new Vector3(0f, 0f, 1.6f)) } });
			grunt = Grunt();
			grunt.transform.parent = arena.transform;
			grunt.m_canTapAttack = true;
			MeleeCombat.GruntMeleeCombat fighter = grunt.gameObject.AddComponent<MeleeCombat.GruntMeleeCombat>();
			fighter.m_combatData = new MeleeCombat.MeleeCombatData();
			fighter.hitPoints = 10f;
			path.m_badGuys.Add(grunt);
			UI<UIUnityEventForwarder>("BadGuyAttack");
			FightboxHUD fightHud = UI<FightboxHUD>("FightboxHUD");
			fightHud.gameObject.AddComponent<Animator>();
			fightHud.m_HeroHealth = UI<Image>("HeroHealth");
			fightHud.m_EnemyHealth = UI<Image>("EnemyHealth");
			fightHud.m_BeginBattle = new GameObject("Begin");
			fightHud.m_WinHUD = new GameObject("Win");
			fightHud.m_LoseHUD = new GameObject("Lose");
			HUDSettings.Instance.m_FightboxHUD = fightHud;
			New<TutorialMessage>("Tutorials").ResourceNames = new[] { new TutorialMessage.TutorialSet { Items = new string[0] }, new TutorialMessage.TutorialSet { Items = new string[0] } };
		});
		EngineHost.RunFrame();
		// Brings the grunt to the node's end at z 1.6, where the attack action begins.
		Walk(grunt, new Vector3(0f, 0f, 1.6f));
		EngineHost.RunFrames(2);
		// The attack sprite is the forwarder whose receiver is this grunt; clicking it is the
		// player's tap on the attacker.
		UIUnityEventForwarder attackSprite = Array.Find(UnityEngine.Object.FindObjectsOfType<UIUnityEventForwarder>(), f => f.m_receiver == grunt.gameObject);
		attackSprite.OnClick();
		EngineHost.RunFrames(2);
		// A second walk to z 1.6; if he is already there, Walk's loop ends at once without running
		// a frame.
		Walk(grunt, new Vector3(0f, 0f, 1.6f));
		EngineHost.RunFrames(60);
		Assert.Same(arena.m_fightBox, TheGame.Instance.level.currentSection);
		// Read with a default of 1, so 0 means the game stored 0 on entering the fight box.
		Assert.Equal(0, SaveData.GetInt("HadFight", 1));

		FightboxHUD.Instance.UnPause();
		Tap(new Vector2(900f, 300f));
		// A tap at (900,300), then the MeleeAttack state forced on the hero's main layer and an
		// impact_on event, one blow against the grunt fighter's 10 hit points.
		TheGame.Instance.hero.GetAnimState().ForceLayerState(AnimState.Layer.Main, AnimState.State.MeleeAttack);
		TheGame.Instance.hero.gameObject.SendMessage("OnAnimationEvent", "impact_on");
		EngineHost.RunFrames(30 * 6);

		Assert.True(grunt.GetHealth().isDead);
		Assert.Same(arena, TheGame.Instance.level.currentSection);
		// Exactly the found event and then the win event among those whose names start with
		// arena_fightbox, in that order.
		Assert.Equal(new[] { analytics_events.arena_fightbox_found, analytics_events.arena_fightbox_win }, Events().FindAll(e => e.ToString().StartsWith("arena_fightbox")));
		Assert.Empty(m_errors);
	}

	/// <summary>
	/// A rail section follows a 20 m spline; a trigger spawns a scaling-in enemy that can be tapped
	/// as a target, and the section hands over to the next one when the follower reaches the
	/// spline's end.
	/// </summary>
	[Fact]
	public void RailFlightSpawnsTriggeredWaveTargetsTappedEnemyAndEndsAtSplineEnd()
	{
		RailSceneBase rail = null;
		SectionBase next = null;
		RailWaveTrigger trigger = null;
		Mission("MainRail1", game =>
		{
			rail = Section<RailSceneBase>(game, "Rail");
			rail.nextSection = next = Section<SectionBase>(game, "Next");
			rail.m_splineFollower = New<SplineFollower>("Follower", rail.transform);
			rail.m_splineFollower.m_spline = Spline(rail.transform, Vector3.zero, new Vector3(0f, 0f, 20f));
			rail.m_splineFollower.m_startType = SplineFollower.StartType.StartAtDistanceOffset;
			rail.m_splineFollower.m_targetTransform = new GameObject("RailTarget").transform;
			rail.m_splineFollower.m_lookaheadTransform = new GameObject("RailLookahead").transform;
			// Master speed 5 along the 20 m spline; the 150 frames run further down must bring the
			// follower to the end for the section to hand over.
			rail.m_splineFollower.m_masterSpeed = 5f;
			rail.m_railWaveManager = New<RailWaveManager>("Waves", rail.transform);
			RailEnemyWave wave = New<RailEnemyWave>("Wave", rail.m_railWaveManager.transform);
			wave.m_isRelative = false;
			BadGuy enemy = Grunt();
			enemy.gameObject.AddComponent<PickableObject>();
			enemy.gameObject.AddComponent<SpawnEffect>(); // no root bone: the enemy scales itself
			wave.m_enemyData = new[] { new RailEnemyWave.EnemyData { m_enemyPrefab = enemy, m_spawnTransform = new GameObject("Spawn").transform, m_weaponFireData = new RailEnemyWave.WeaponFireData[0] } };
			wave.m_enemyData[0].m_spawnTransform.position = new Vector3(0f, 0f, 10f);
			GameObject triggerObject = new GameObject("WaveTrigger");
			triggerObject.transform.parent = rail.m_railWaveManager.transform;
			triggerObject.AddComponent<BoxCollider>();
			trigger = triggerObject.AddComponent<RailWaveTrigger>();
			trigger.m_triggerGroups = new[] { new RailWaveTrigger.TriggerGroup { m_possibilities = new[] { new RailWaveTrigger.Possibility { m_wave = wave } } } };
		});
		HeroControlScript hero = TheGame.Instance.hero;
		EngineHost.RunFrame();
		Assert.Equal(HeroControlScript.HeroState.HeroTrackSplineFollower, hero.GetState());

		// Sends OnTriggerEnter with the hero's collider, as the engine does when he enters the
		// trigger; DontRequireReceiver keeps Unity from logging an error if nothing handles the
		// message.
		trigger.gameObject.SendMessage("OnTriggerEnter", hero.GetComponent<Collider>(), SendMessageOptions.DontRequireReceiver);
		EngineHost.RunFrames(5);
		BadGuy enemy = trigger.GetComponentInChildren<BadGuy>();
		// With m_isRelative false the enemy appears exactly at the spawn transform's world
		// position, (0,0,10).
		Assert.Equal(new Vector3(0f, 0f, 10f), enemy.transform.position);
		// Five frames in, the spawn effect is still scaling him up, so his scale lies between
		// 0.025 and 0.5.
		Assert.InRange(enemy.transform.localScale.x, 0.025f, 0.5f);
		Tap(Camera.main.WorldToScreenPoint(enemy.transform.position));
		Assert.Same(enemy.gameObject, hero.currentAutoTarget);

		EngineHost.RunFrames(150);
		Assert.Same(next, TheGame.Instance.level.currentSection);
		// After the flight, the spawn effect has brought him to full scale, (1,1,1).
		Assert.Equal(Vector3.one, enemy.transform.localScale);
		Assert.Empty(m_errors);
	}

	/// <summary>
	/// After the boss intro pauses and resumes time, a shot before the weak spot opens does not
	/// count, two shots while it is open complete the phase, and its two gems turn into play points
	/// before the next phase starts.
	/// </summary>
	[Fact]
	public void BossWeakSpotShotWhileOpenDropsGemsAndEndsThePhase()
	{
		BossRailPhase phase = null;
		SectionBase next = null;
		WelvalioWeakspot spot = null;
		Mission("BossRail1", game =>
		{
			phase = Section<BossRailPhase>(game, "Phase1");
			phase.m_Intro = New<WelvalioIntro>("WelvalioIntro");
			phase.m_Intro.m_IntroParent = New<RectTransform>("IntroParent").gameObject;
			phase.nextSection = next = Section<SectionBase>(game, "Phase2");
			// The phase's follower moves at speed 1 and the boss's at 0, both on Follower's 100 m
			// spline.
			phase.m_splineFollower = Follower(phase.transform, 1f);
			phase.m_welvalioController = New<WelvalioController>("Welvalio");
			phase.m_welvalioController.m_splineFollower = Follower(phase.m_welvalioController.transform, 0f);
			phase.m_welvalioController.gameObject.AddComponent<CharacterHealth>();
			spot = New<WelvalioWeakspot>("Eye", phase.m_welvalioController.transform);
			phase.m_welvalioController.m_phaseData = new[] { new WelvalioController.PhaseData { m_weaponData = new WelvalioController.WeaponData[0],
				m_weakSpotData = new[] { new WelvalioController.WeakspotData { m_timeInactive = 1f, m_timeActiveUnhit = 3f, m_timeActiveHit = 1f, m_numHitsRequired = 2, m_numGems = 2, m_weakSpot = spot } } } };
		});
		// Frames for the intro to appear; the game is expected to be paused while it shows.
		EngineHost.RunFrames(90);
		CharacterIntroWelvalio shown = phase.m_Intro.m_IntroParent.GetComponentInChildren<CharacterIntroWelvalio>();
		Assert.True(TimingManager.IsPaused);
		shown.OnComplete(); // the intro clip's end event
		Assert.False(TimingManager.IsPaused);
		EngineHost.RunFrames(60);
		int points = GameData.Get().GetPlaypointsItem().m_numPlaypoints;
		// A shot before the spot opens does not count, so both required hits remain afterwards.
		Shoot(spot.gameObject);
		Assert.Equal(2, spot.numHitsRemaining);

		EngineHost.RunFrames(30);
		// Two counted hits take numHitsRemaining from 2 to 0, and the next frame the phase is
		// complete.
		Shoot(spot.gameObject);
		Shoot(spot.gameObject);
		EngineHost.RunFrame();
		Assert.True(phase.m_welvalioController.currentPhaseCompleted);
		EngineHost.RunFrames(30 * 5);

		Assert.Same(next, TheGame.Instance.level.currentSection);
		// The spot's 2 gems reach the hero within the 150 frames and add 2 play points.
		Assert.Equal(points + 2, GameData.Get().GetPlaypointsItem().m_numPlaypoints);
		Assert.Empty(m_errors);
	}

	/// <summary>
	/// The finale's tap on the crane throws the held mortar; after that the credits play, the
	/// game-complete event is logged, and the final fade loads the interstitial scene that leads to
	/// the Treehouse.
	/// </summary>
	[Fact]
	public void FinaleTapThrowsTheMortarThenCreditsCompleteTheGameAndHeadHome()
	{
		BossRail1FinalCutscene finale = null;
		BossSpectatorRailScene victory = null;
		BossRail1ReallyFinalCutscene ending = null;
		// An empty builder, so loading InterstitialLoader at the end succeeds and its name can be
		// checked.
		EngineHost.RegisterScene("InterstitialLoader", () => { });
		Mission("BossRail1", game =>
		{
			finale = Section<BossRail1FinalCutscene>(game, "Finale");
			finale.m_anim = New<Animator>("Rig", finale.transform);
			finale.m_projectileTransform = New<Transform>("Hold", finale.transform);
			finale.nextSection = victory = Section<BossSpectatorRailScene>(game, "Victory");
			victory.m_splineFollower = Follower(victory.transform, 0f);
			victory.m_creditsHud = new GameObject("Credits");
			victory.nextSection = ending = Section<BossRail1ReallyFinalCutscene>(game, "Ending");
			ending.m_anim = New<Animator>("Rig", ending.transform);
			ending.nextUnityScene = LevelLoad.KnownScenes.Treehouse;
			New<PickableObject>("Crane").transform.position = new Vector3(0f, 0f, 10f);
			MortarPool<MortarProjectile>();
			HUDSettings.Instance.m_MainHUD = new GameObject("MainHUD");
			HUDSettings.Instance.m_TreehouseUnlockedButton = new GameObject("Unlocked");
		});
		EngineHost.RunFrame();
		// Animation events sent by hand: one turns on interaction, and one spawns the mortar,
		// which is taken from the pool on the next line.
		foreach (string ev in new[] { "enable_interaction", "spawn_projectile" }) finale.m_anim.gameObject.SendMessage("OnAnimationEvent", ev);
		ProjectileBase mortar = ProjectileManager.ActiveInstance.GetActiveProjectilesOfType(ProjectileType.PlayerMortarLvl1)[0];
		// A tap on the crane object placed at (0,0,10), projected to screen through the main
		// camera.
		Tap(Camera.main.WorldToScreenPoint(new Vector3(0f, 0f, 10f)));
		Assert.True(finale.m_anim.GetBool("DoPlayerInteraction"));
		foreach (string ev in new[] { "detonate_projectile", "end_section" }) finale.m_anim.gameObject.SendMessage("OnAnimationEvent", ev);
		Assert.False(mortar.gameObject.activeSelf);

		EngineHost.RunFrames(2);
		Assert.Same(victory, TheGame.Instance.level.currentSection);
		Assert.True(victory.m_creditsHud.activeSelf);
		Assert.False(SaveData.GetBool("GameComplete", true));
		Assert.Contains(analytics_events.game_complete, Events());

		// The end of the credits, sent to the victory section's own object.
		victory.gameObject.SendMessage("OnAnimationEvent", "credits_end");
		EngineHost.RunFrames(60);
		Assert.Same(ending, TheGame.Instance.level.currentSection);
		ending.m_anim.gameObject.SendMessage("OnAnimationEvent", "final_fade");
		// After final_fade, frames for the fade and the scene load.
		EngineHost.RunFrames(30 * 6);
		Assert.Equal("InterstitialLoader", Application.loadedLevelName);
		Assert.Equal(LevelLoad.KnownScenes.Treehouse, GameGlobals.Get().m_nextScene);
		Assert.True(GameGlobals.Get().m_didJustWatchFinalCutscene);
		Assert.Empty(m_errors);
	}

	/// <summary>
	/// The hero and the last grunt die in the same frame, and the arena ends with no current
	/// section and no phase unlocked beyond Phase1.
	/// </summary>
	[Fact]
	public void ArenaEndedWithTheHeroDeadUnlocksNoPhase()
	{
		BadGuy grunt = null;
		Mission("Arena_Crash_Site", game =>
		{
			ArenaCombat arena = Section<ArenaCombat>(game, "Arena");
			arena.m_PhaseUnlock = 1;
			arena.m_exitOnAllDead = true;
			New<NavigationNode>("Node", arena.transform);
			grunt = Grunt();
			grunt.transform.parent = arena.transform;
		});
		EngineHost.RunFrame();
		// The hero dies before the grunt, so the arena's all-dead exit meets a dead hero.
		TheGame.Instance.hero.GetHealth().KillMeQuick();
		grunt.GetHealth().KillMeQuick();
		EngineHost.RunFrames(2);

		Assert.Null(TheGame.Instance.level.currentSection);
		// Phase1 reads 1 and Phase2 stays 0, compared with 1 in
		// ArenaWaveClearedSavesNextPhaseAndShowsBanners.
		Assert.Equal(1, SaveData.GetInt("ArenaCrashSite_Phase1"));
		Assert.Equal(0, SaveData.GetInt("ArenaCrashSite_Phase2"));
		Assert.Empty(m_errors);
	}

	/// <summary>
	/// A mortar drag that ends above its starting point is cancelled: no mortar is held or spawned,
	/// though the first use is still recorded.
	/// </summary>
	[Fact]
	public void MortarAimReleasedAboveTheStartIsCancelled()
	{
		GameData.Get().GetProgressItem<ProgressItem>("Upgrade_SecondaryFire_Lvl1").progressState = ProgressItem.ProgressState.Completed;
		Mission("Arena_Crash_Site", game =>
		{
			New<NavigationNode>("Node", Section<ArenaCombat>(game, "Arena").transform);
			MortarPool<MortarProjectile>();
			New<CharacterIntroductions>("Intros");
		});
		ProjectileCombat.MortarAim aim = TheGame.Instance.hero.GetHeroProjectileCombatController().m_mortarAim;
		EngineHost.RunFrames(5);

		// The finger goes down at y 600 and dips to 450, then is released at 700, above the start.
		Drag(new Vector2(500f, 600f), new Vector2(500f, 500f), new Vector2(500f, 450f), new Vector2(500f, 700f));

		Assert.False(SaveData.GetBool("FirstMortarUse", true));
		Assert.False(aim.mortarAimActive);
		Assert.Null(aim.heldMortar);
		// The pool was set up, but no mortar came out of it.
		Assert.Empty(ProjectileManager.ActiveInstance.GetActiveProjectilesOfType(ProjectileType.PlayerMortarLvl1));
		Assert.Empty(m_errors);
	}

	/// <summary>
	/// In sightseeing mode each tap moves to the next camera: rail, then first person, then fly-by,
	/// then back to rail.
	/// </summary>
	[Fact]
	public void SightSeeingTapsCycleRailFirstPersonAndFlyByCameras()
	{
		RailSceneBase rail = null;
		Mission("MainRail1", game =>
		{
			rail = Section<RailSceneBase>(game, "Rail");
			rail.m_sightSeeingMode = true;
			rail.sectionCamera = New<SimpleFixedCam>("RailCam");
			rail.m_splineFollower = Follower(rail.transform, 1f);
			rail.m_firstPersonCam = New<SimpleFixedCam>("FirstPerson");
			rail.m_firstPersonCam.transform.position = new Vector3(0f, 0f, 10f);
			rail.m_firstPersonCam.positionBlend = CameraBase.CameraBlendMode.Blend;
			rail.m_flyByCam = New<SimpleFixedCam>("FlyBy");
		});
		EngineHost.RunFrame();
		Transform view = Camera.main.transform;
		// The first frame shows the rail section camera, which sits at the origin.
		Assert.Equal(Vector3.zero, view.position);

		Tap(new Vector2(400f, 300f));
		Assert.Same(rail.m_firstPersonCam, CameraManager.Instance.GetCurrentCamera());
		Assert.True(view.position.z < 5f); // the first-person view blends in over its smooth time
		EngineHost.RunFrames(30);
		// Within 0.5 of the first-person camera's z of 10 after 30 frames of blending.
		Assert.Equal(10f, view.position.z, 0.5f);
		Tap(new Vector2(400f, 300f));
		Assert.Same(rail.m_flyByCam, CameraManager.Instance.GetCurrentCamera());
		Tap(new Vector2(400f, 300f));
		Assert.Same(rail.sectionCamera, CameraManager.Instance.GetCurrentCamera());
		Assert.Empty(m_errors);
	}

	/// <summary>
	/// Tapping a thrown IceMortar detonates it on the spot and deactivates it; the hero does not
	/// start a catch.
	/// </summary>
	[Fact]
	public void TappedIceMortarBlowsUpInsteadOfBeingCaught()
	{
		Mission("Arena_Crash_Site", game =>
		{
			New<NavigationNode>("Node", Section<ArenaCombat>(game, "Arena").transform);
			MortarPool<IceMortar>();
			UI<UIUnityEventForwarder>("MortarDetonator");
		});
		EngineHost.RunFrames(2);
		// Pulled straight from the pool with throwaway thrower and muzzle objects and no target.
		MortarBase ice = (MortarBase)ProjectileManager.ActiveInstance.CreateProjectile(ProjectileType.PlayerMortarLvl1, new GameObject("Thrower"), new GameObject("Muzzle").transform, null, null);
		ice.ThrowMortar(Vector3.up, 5f, new Collider[0]);

		// Clicking the forwarder whose receiver is this mortar is the player's tap on it; in
		// CaughtEnemyMortarIsAimedByADownwardDragAndThrownBack the same click catches a
		// MortarProjectile.
		Array.Find(UnityEngine.Object.FindObjectsOfType<UIUnityEventForwarder>(), f => f.m_receiver == ice.gameObject).OnClick();

		Assert.True(ice.hasDetonated);
		Assert.False(ice.gameObject.activeSelf);
		Assert.False(TheGame.Instance.hero.GetHeroProjectileCombatController().IsCatching());
		Assert.Empty(m_errors);
	}

	/// <summary>
	/// A follower on a straight 100 m spline along z under parent that starts at its distance
	/// offset, with new target and lookahead objects and the given master speed.
	/// </summary>
	static SplineFollower Follower(Transform parent, float speed)
	{
		SplineFollower follower = New<SplineFollower>("Follower", parent);
		follower.m_spline = Spline(parent, Vector3.zero, new Vector3(0f, 0f, 100f));
		follower.m_startType = SplineFollower.StartType.StartAtDistanceOffset;
		follower.m_targetTransform = new GameObject("Target").transform;
		follower.m_lookaheadTransform = new GameObject("Lookahead").transform;
		follower.m_masterSpeed = speed;
		return follower;
	}

	/// <summary>
	/// The RectTransform is added before T, so T sits on a UI-style object at the scene root.
	/// </summary>
	static T UI<T>(string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.AddComponent<RectTransform>();
		return go.AddComponent<T>();
	}

	/// <summary>
	/// A one-finger tap over three frames: Began, then Ended at the same point, then a frame with
	/// no touches so the next gesture starts clean.
	/// </summary>
	static void Tap(Vector2 at)
	{
		EngineHost.SetTouches(new Touch { fingerId = 0, position = at, phase = TouchPhase.Began });
		EngineHost.RunFrame();
		EngineHost.SetTouches(new Touch { fingerId = 0, position = at, phase = TouchPhase.Ended });
		EngineHost.RunFrame();
		EngineHost.SetTouches();
		EngineHost.RunFrame();
	}

	// The walk his animation gives him (the engine moves him by root motion): 1.5 m/s to the end
	// of his spline.
	static void Walk(BadGuy badGuy, Vector3 to)
	{
		// MoveTowards returns the target itself once it is within 0.05, so exact equality does end
		// the loop; for example, z 5 to z 4 takes about 20 frames.
		while (badGuy.transform.position != to)
		{
			badGuy.transform.position = Vector3.MoveTowards(badGuy.transform.position, to, 0.05f);
			EngineHost.RunFrame();
		}
	}

	/// <summary>
	/// Adds a two-mortar PlayerMortarLvl1 pool whose prefab is a tappable T with a Damage, held
	/// under an inactive holder, and returns that prefab. It must run inside a Mission build
	/// callback, since GameObject.Find needs the ProjectileManager that Mission creates.
	/// </summary>
	static ProjectileBase MortarPool<T>() where T : MortarBase
	{
		ProjectilePool pool = New<ProjectilePool>("Mortars", GameObject.Find("ProjectileManager").transform);
		pool.projectileType = ProjectileType.PlayerMortarLvl1;
		pool.poolSize = 2;
		GameObject mortar = new GameObject("Mortar");
		mortar.transform.parent = Prefabs();
		mortar.AddComponent<Damage>();
		pool.prefab = mortar.AddComponent<T>();
		pool.prefab.m_canTapProjectile = true;
		return pool.prefab;
	}

	/// <summary>
	/// Began at the first point, Moved through each of the rest one frame at a time, Ended at the
	/// last point, then a touch-free frame; four points take six frames, and an empty path throws
	/// at path[path.Length - 1].
	/// </summary>
	static void Drag(params Vector2[] path)
	{
		for (int i = 0; i < path.Length; i++)
		{
			EngineHost.SetTouches(new Touch { fingerId = 0, position = path[i], phase = i == 0 ? TouchPhase.Began : TouchPhase.Moved });
			EngineHost.RunFrame();
		}
		EngineHost.SetTouches(new Touch { fingerId = 0, position = path[path.Length - 1], phase = TouchPhase.Ended });
		EngineHost.RunFrame();
		EngineHost.SetTouches();
		EngineHost.RunFrame();
	}

	// The hero's shot (the one his weapon fired, or else a bare one) as the engine hands it over
	// when the shot's ray meets the target.
	static void Shoot(GameObject target, ProjectileBase shot = null)
	{
		// Without a shot, a bare Damage on a new object is the damage; the hit collider is
		// whatever collider the target carries.
		ProjectileBase.ProjectileImpactData hit = new ProjectileBase.ProjectileImpactData { m_attacker = TheGame.Instance.hero.gameObject, m_projectile = shot, m_hitCollider = target.GetComponent<Collider>(), m_damage = shot != null ? shot.damage : new GameObject("Shot").AddComponent<Damage>() };
		// The shot learns of the impact first, and then the target receives it by SendMessage.
		if (shot != null) shot.HandleProjectileImpact(hit);
		target.SendMessage("HandleProjectileImpact", hit);
	}

	// The shot the hero's weapon fires a moment after he takes aim.
	static ProjectileBase FiredShot()
	{
		// 12 frames for the aim and the weapon's fire; Gun's pool holds one shot, so the first
		// active player projectile is that shot.
		EngineHost.RunFrames(12);
		return ProjectileManager.ActiveInstance.GetActiveProjectilesOfType(ProjectileType.PlayerProjectile)[0];
	}

	// The hero's weapon's shots (one kills a grunt), and the missile camera that follows one.
	static MissileCameraManager Gun(TheGame game)
	{
		Weapon weapon = game.hero.GetComponent<Weapon>();
		weapon.m_projectileType = ProjectileType.PlayerProjectile;
		weapon.m_repeatTime = 1f;
		ProjectilePool pool = New<ProjectilePool>("Shots", GameObject.Find("ProjectileManager").transform);
		pool.projectileType = ProjectileType.PlayerProjectile;
		pool.poolSize = 1;
		GameObject shot = new GameObject("Shot");
		shot.transform.parent = Prefabs();
		shot.AddComponent<BoxCollider>();
		shot.AddComponent<Rigidbody>();
		shot.AddComponent<Damage>().m_impactDamage = 100f;
		pool.prefab = shot.AddComponent<TrackingProjectile>();
		MissileCameraManager missileCam = New<MissileCameraManager>("MissileCamera", game.hero.transform);
		missileCam.m_missileCam = New<MissileCam>("MissileCam");
		// The curve's value goes linearly from 1 at time 0 to 0.1 at time 1.
		missileCam.m_missileCam.m_bulletTimeCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.1f);
		return missileCam;
	}

	// An attack wave of tappable grunts, each on a path of his own.
	static void Wave(ArenaCombat arena, int size)
	{
		New<NavigationNode>("Node", arena.transform);
		arena.m_firstWave = New<AttackWave>("Wave", arena.transform);
		// No delay before the first spawn and none between spawns.
		arena.m_firstWave.m_initialDelay = arena.m_firstWave.m_minTimeToSpawn = arena.m_firstWave.m_maxTimeToSpawn = 0f;
		arena.m_firstWave.m_badGuyPrefabs = new BadGuy[size];
		for (int i = 0; i < size; i++)
		{
			BadGuyPath path = New<BadGuyPath>("Path", arena.transform);
			// Grunt i's spline runs from z 5 to z 9 at x = 2i, so grunt 0 is at x 0 and grunt 1 at
			// x 2, and taps on them land apart.
			path.m_nodes.Add(new BadGuyNode { m_direction = true, m_spline = Spline(arena.transform, new Vector3(2f * i, 0f, 5f), new Vector3(2f * i, 0f, 9f)), m_pathAction = new List<PathAction>(), m_attackSplines = new List<Spline>(), m_exitNodes = new List<BadGuyNode>() });
			arena.m_firstWave.m_badGuyPrefabs[i] = Grunt();
			arena.m_firstWave.m_badGuyPrefabs[i].gameObject.AddComponent<PickableObject>();
			arena.m_firstWave.m_badGuyPrefabs[i].gameObject.AddComponent<BoxCollider>();
		}
	}

	// The events queued for the stats server, as the game writes them out on a flush.
	static List<analytics_events> Events()
	{
		// Lets any analytics send still in flight finish before the flush, using
		// TreehouseJobs2Tests' helper.
		TreehouseJobs2Tests.LetTheSendInFlightFinish();
		analyticsSend.FlushStats();
		byte[] dump = SaveData.LoadByteArrayExplicitKey("AnalyticsDump");
		List<analytics_events> events = new List<analytics_events>();
		// The dump is a 4-byte count followed by one 4-byte event code per entry, read in the
		// machine's byte order; with a count of 2, the codes are read at offsets 4 and 8.
		for (int i = 1; i <= BitConverter.ToInt32(dump, 0); i++) events.Add((analytics_events)BitConverter.ToInt32(dump, i * 4));
		return events;
	}

	/// <summary>
	/// The build callback runs last, after the shared objects exist, so sections it adds go under
	/// game.level and the first one becomes the initial section (see Section).
	/// </summary>
	void Mission(string scene, Action<TheGame> build)
	{
		EngineHost.RegisterScene(scene, () =>
		{
			TheGame game = New<TheGame>("TheGame");
			New<LevelLoad>("LevelLoad");
			CameraManager cameras = New<CameraManager>("CameraManager");
			cameras.theCamera = New<Camera>("Main Camera", cameras.transform);
			// Tagged MainCamera so that Camera.main, which the taps and view checks use, finds it.
			cameras.theCamera.tag = "MainCamera";
			New<SoundEffectManager>("SoundEffectManager");
			New<MusicManager>("MusicManager");
			New<ObjectPicker>("ObjectPicker");
			New<ProjectileManager>("ProjectileManager");
			New<BulletTimeEffects>("BulletTime").m_postFx = cameras.theCamera.gameObject.AddComponent<MyTonemap>();
			HUDSettings hud = New<HUDSettings>("HUD");
			hud.m_bShowGemIndicators = false;
			hud.m_LevelStartEnd = New<LevelStartEnd>("LevelStartEnd", hud.transform);
			// Six text slots, index 0 to 5; ArenaWaveClearedSavesNextPhaseAndShowsBanners reads
			// index 5.
			hud.m_LevelStartEnd.m_Text = new Text[6];
			for (int i = 0; i < 6; i++) hud.m_LevelStartEnd.m_Text[i] = New<Text>("Text" + i, hud.m_LevelStartEnd.transform);
			OrbManager orbs = New<OrbManager>("Orbs");
			orbs.prefab = New<Orb>("Orb", orbs.transform);
			// Four pooled orbs, enough for the three released in GemsNearTheHeroBecomePlayPoints.
			orbs.m_orbPoolSize = 4;
			game.hero = Hero(game.transform);
			game.level = New<LevelBase>("Level", game.transform);
			build(game);
		});
		Application.LoadLevel(scene);
		EngineHost.RunFrame();
	}

	/// <summary>
	/// Builds the hero with every component the tests drive, including a mortar unlock that is tied
	/// to Upgrade_SecondaryFire_Lvl1, which the mortar tests complete before Mission.
	/// </summary>
	static HeroControlScript Hero(Transform parent)
	{
		HeroControlScript hero = New<HeroControlScript>("Hero", parent);
		hero.Hero = hero.gameObject;
		hero.gameObject.AddComponent<Rigidbody>();
		hero.gameObject.AddComponent<VelocityTracker>();
		hero.gameObject.AddComponent<HeroShield>();
		ProjectileCombat.HeroProjectileCombat combat = hero.gameObject.AddComponent<ProjectileCombat.HeroProjectileCombat>();
		combat.m_mortarAim.m_projectileUpgrades = new[] { new ProjectileCombat.MortarAim.MortarUnlock { m_requiredProgressItem = "Upgrade_SecondaryFire_Lvl1", m_projectileType = ProjectileType.PlayerMortarLvl1 } };
		combat.m_rightMortarHoldTransform = New<Transform>("Hand", hero.transform);
		// The hand is at (0,1,0.5) and the chest at (0,1,0), world positions because the hero sits
		// at the origin.
		combat.m_rightMortarHoldTransform.position = new Vector3(0f, 1f, 0.5f);
		combat.m_mortarTarget = New<Transform>("Chest", hero.transform);
		combat.m_mortarTarget.position = Vector3.up;
		hero.gameObject.AddComponent<HeroProjectileMortarPath>();
		HeroWeaponSelector weapons = hero.gameObject.AddComponent<HeroWeaponSelector>();
		weapons.m_startingWeapon = hero.gameObject.AddComponent<Weapon>();
		hero.gameObject.AddComponent<MeleeCombat.HeroMeleeCombat>().m_combatData = new MeleeCombat.MeleeCombatData();
		foreach (HeroAutoTargeting.WeaponSide side in new[] { HeroAutoTargeting.WeaponSide.Left, HeroAutoTargeting.WeaponSide.Right })
		{
			HeroAutoTargeting arm = hero.gameObject.AddComponent<HeroAutoTargeting>();
			arm.m_weaponSide = side;
			arm.m_weaponSelector = weapons;
			// Both arms, left and right, use the hero's own transform as shoulder, aiming overlay
			// and muzzle.
			arm.m_shoulderTransform = arm.m_aimingOverlayRelativeTransform = arm.m_weaponMuzzleTransform = hero.transform;
		}
		return hero;
	}

	// A prefab stand-in: active itself, held under an inactive object so only its copies run.
	static BadGuy Grunt()
	{
		GameObject go = new GameObject("Grunt");
		go.transform.parent = Prefabs();
		go.AddComponent<Animator>();
		go.AddComponent<AnimState>();
		go.AddComponent<CharacterPhysics>();
		go.AddComponent<CharacterHealth>();
		go.AddComponent<BoxCollider>();
		return go.AddComponent<BadGuy>();
	}

	/// <summary>
	/// Each call makes its own inactive holder; children of that holder can stay active themselves
	/// yet take no part in the scene until they are copied out.
	/// </summary>
	static Transform Prefabs()
	{
		GameObject holder = new GameObject("Prefabs");
		holder.SetActive(false);
		return holder.transform;
	}

	/// <summary>
	/// One SplineNode per point, in order, under a new Spline below parent.
	/// </summary>
	static Spline Spline(Transform parent, params Vector3[] points)
	{
		Spline spline = New<Spline>("Spline", parent);
		foreach (Vector3 p in points) New<SplineNode>("Node", spline.transform).Position = p;
		return spline;
	}

	/// <summary>
	/// Only the first section built for a level becomes its initial section; later ones are reached
	/// through nextSection or a field such as m_fightBox.
	/// </summary>
	static T Section<T>(TheGame game, string name) where T : SectionBase
	{
		T section = New<T>(name, game.level.transform);
		if (game.level.initialSection == null) game.level.initialSection = section;
		return section;
	}

	/// <summary>
	/// A component on a new named object; a null parent leaves the object at the scene root.
	/// </summary>
	static T New<T>(string name, Transform parent = null) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		return go.AddComponent<T>();
	}
}
