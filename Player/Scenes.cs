// The game's scenes in build order, each with the root objects it holds at its start: only those
// whose components the game does not create itself, with fields set only where the code reads them.
using System;
using UnityEngine;

public static class Scenes
{
	public static void Register()
	{
		EngineHost.RegisterScene("Boot", Boot);
		EngineHost.RegisterScene("Intro", () => New<IntroSplashAndVideo>("IntroSplashAndVideo"));
		EngineHost.RegisterScene("Treehouse", Treehouse);
		EngineHost.RegisterScene("InterstitialLoader", () => New<InterstitialSceneLoader>("InterstitialLoader"));
		EngineHost.RegisterScene("Arena_Crash_Site", () => GameWide());
		EngineHost.RegisterScene("MainRail1", () => GameWide());
		EngineHost.RegisterScene("MainRail1LowMem", () => GameWide());
		EngineHost.RegisterScene("BossRail1", () => GameWide());
	}

	static void Boot()
	{
		GameObject boot = new GameObject("Boot");
		boot.AddComponent<DelayedLoadNextScene>();
		boot.AddComponent<QualityDetection>();
	}

	/// <summary>The objects every gameplay scene holds: TheGame with its hero, LevelLoad, save data, cameras and audio.</summary>
	static TheGame GameWide()
	{
		TheGame game = New<TheGame>("TheGame");
		New<LevelLoad>("LevelLoad");
		New<SaveDataInit>("SaveDataInit");
		CameraManager cameras = New<CameraManager>("CameraManager");
		cameras.theCamera = New<Camera>("Main Camera", cameras.transform);
		cameras.theCamera.tag = "MainCamera";
		New<MusicManager>("MusicManager");
		New<SoundEffectManager>("SoundEffectManager");
		game.hero = Hero(game.transform);
		return game;
	}

	static HeroControlScript Hero(Transform parent)
	{
		HeroControlScript hero = New<HeroControlScript>("Hero", parent);
		GameObject go = hero.gameObject;
		go.AddComponent<HeroShield>();
		go.AddComponent<ProjectileCombat.HeroProjectileCombat>();
		HeroWeaponSelector weapons = go.AddComponent<HeroWeaponSelector>();
		weapons.m_startingWeapon = New<Weapon>("Weapon", go.transform);
		foreach (HeroAutoTargeting.WeaponSide side in new[] { HeroAutoTargeting.WeaponSide.Left, HeroAutoTargeting.WeaponSide.Right })
		{
			HeroAutoTargeting arm = go.AddComponent<HeroAutoTargeting>();
			arm.m_weaponSide = side;
			arm.m_weaponSelector = weapons;
		}
		hero.Hero = New<Animator>("Model", go.transform).gameObject;
		hero.Hero.AddComponent<AnimState>();
		hero.Hero.AddComponent<CharacterHealth>();
		hero.Hero.AddComponent<CharacterPhysics>();
		return hero;
	}

	static void Treehouse()
	{
		TheGame game = GameWide();
		Transform root = game.transform;
		root.gameObject.AddComponent<SuitCustomizer>();
		Transform cameras = Singleton<CameraManager>.Instance.transform;
		TreehouseLevel level = New<TreehouseLevel>("TreehouseLevel", root);
		game.level = level;
		InfoBox info = New<InfoBox>("InfoBox", root);
		info.m_InfoBox = New<Animator>("Box", info.transform).gameObject;
		info.m_Text = New<UnityEngine.UI.Text>("Text", info.m_InfoBox.transform);
		AvatarDefinition avatars = New<AvatarDefinition>("AvatarDefinition", root);
		avatars.m_avatarSets = new[] { new AvatarDefinition.AvatarSet(), new AvatarDefinition.AvatarSet { m_gender = AvatarDefinition.Gender.Female } };

		ThoughtBubbleTouchControls bubble = New<ThoughtBubbleTouchControls>("thoughtBubble", root);
		TestMovePortal portal = New<TestMovePortal>("Portal", bubble.transform);
		portal.gameObject.AddComponent<MeshRenderer>();
		portal.cameraToAlignTo = New<Camera>("FantasyCamera", bubble.transform);

		TreeHouseStart start = New<TreeHouseStart>("TreeHouseStart", level.transform);
		level.initialSection = start;

		TreeHouseCameraOrbitScene orbit = New<TreeHouseCameraOrbitScene>("TreeHouseCameraOrbitScene", level.transform);
		start.sectionOnFirstRun = orbit;
		orbit.thoughtBubbleToDeactivate = bubble.gameObject;
		TreeHouseCam orbitCam = New<TreeHouseCam>("TreeHouseCam", cameras);
		orbit.sectionCamera = orbitCam;
		orbitCam.cameraSplines = new[] { new TreehouseCamera {
			spline = Path("OrbitSpline", root, new Vector3(20, 8, 0), new Vector3(0, 8, 20), new Vector3(-20, 8, 0), new Vector3(0, 8, -20), new Vector3(20, 8, 0)),
			target = new GameObject("Treehouse").transform } };

		AvatarSelect avatar = New<AvatarSelect>("AvatarSelect", level.transform);
		orbit.nextSection = avatar;
		avatar.sectionCamera = New<AvatarCam>("AvatarCam", cameras);
		for (int i = 0; i < avatars.m_avatarSets.Length; i++)
			New<AvatarLocator>("AvatarLocator" + i, avatar.transform).transform.position = new Vector3(i, 0, 0);
		avatar.m_avatarTemplate = New<Animator>("AvatarTemplate", avatar.transform).gameObject;
		avatar.m_AvatarSelectScreen = New<UIButtonForwarder>("AvatarSelectScreen", root).gameObject;

		StartGameCutsceneSection cutscene = New<StartGameCutsceneSection>("StartGameCutsceneSection", level.transform);
		avatar.nextSection = cutscene;
		cutscene.m_anim = New<Animator>("IntroCutsceneRig", root);

		TreeHouseWalkOutside outside = New<TreeHouseWalkOutside>("TreeHouseWalkOutside", level.transform);
		cutscene.nextSection = outside;
		outside.thoughtBubble = bubble;
		outside.m_totemUnlocker = New<TotemUnlocking>("Totems", root);
	}

	static Spline Path(string name, Transform parent, params Vector3[] points)
	{
		Spline spline = New<Spline>(name, parent);
		for (int i = 0; i < points.Length; i++)
			New<SplineNode>("Node" + i, spline.transform).transform.position = points[i];
		return spline;
	}

	static T New<T>(string name, Transform parent = null) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent;
		return go.AddComponent<T>();
	}

	static T Section<T>(LevelBase level, string name) where T : SectionBase
	{
		return New<T>(name, level.transform);
	}
}
