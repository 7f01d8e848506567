// The game's scenes in build order, each with the root objects it holds at its start: only those
// whose components the game does not create itself, with fields set only where the code reads them.
using UnityEngine;

public static class Scenes
{
	/// <summary>A debug build starts with AndroidDebugStartup's boot menu before Boot.</summary>
	public static void Register(bool debugBuild = false)
	{
		// Registering the boot menu first puts it ahead of Boot, so with --debug-build Program's
		// LoadLevel(0) opens it instead of Boot.
		if (debugBuild)
			EngineHost.RegisterScene("AndroidDebugStartup", () => New<AndroidDebugStartup>("AndroidDebugStartup"));
		// Boot holds no TheGame; the gameplay scenes below each build their own through GameWide.
		EngineHost.RegisterScene("Boot", Boot);
		EngineHost.RegisterScene("Intro", () => New<IntroSplashAndVideo>("IntroSplashAndVideo"));
		EngineHost.RegisterScene("Treehouse", Treehouse);
		EngineHost.RegisterScene("InterstitialLoader", Interstitial);
		EngineHost.RegisterScene("Arena_Crash_Site", Arena);
		EngineHost.RegisterScene("MainRail1", Rail);
		// The low-memory rail scene gets exactly the same objects as MainRail1.
		EngineHost.RegisterScene("MainRail1LowMem", Rail);
		EngineHost.RegisterScene("BossRail1", Boss);
	}

	/// <summary>
	/// Two root objects only, with no TheGame, cameras or hero.
	/// </summary>
	static void Interstitial()
	{
		New<LevelLoad>("LevelLoad");
		New<InterstitialSceneLoader>("InterstitialLoader");
	}

	static void Arena()
	{
		TheGame game = GameWide();
		// The intro cutscene is the arena's only section, so it becomes the level's initial one;
		// its rig sends the clip's end event after 10 seconds of Animator time.
		Cutscene<ArenaIntroSection>(Level<LevelBase>(game), "ArenaIntroSection", 10f);
	}

	static void Rail()
	{
		TheGame game = GameWide();
		// RailSceneBase is the first section made, so the rail level starts in it.
		RailSceneBase rail = Section<RailSceneBase>(Level<LevelBase>(game), "RailSceneBase");
		// The follower and its spline hang under TheGame, not the level; Target and Lookahead are
		// bare child transforms that travel with the follower.
		SplineFollower follower = rail.m_splineFollower = New<SplineFollower>("SplineFollower", game.transform);
		follower.m_targetTransform = Child("Target", follower.transform);
		follower.m_lookaheadTransform = Child("Lookahead", follower.transform);
		// Three nodes rising from the origin to (100,20,200); Path sets them as world positions
		// after parenting.
		follower.m_spline = Path("MainRail", game.transform, Vector3.zero, new Vector3(0, 10, 100), new Vector3(100, 20, 200));
	}

	static void Boss()
	{
		TheGame game = GameWide();
		// The boss scene is the only one registered here that adds a BadGuyPool; it sits beside
		// the level under TheGame.
		New<BadGuyPool>("BadGuyPool", game.transform);
		Cutscene<BossRail1IntroCutscene>(Level<BossRailLevel>(game), "BossRail1IntroCutscene", 10f);
	}

	static void Boot()
	{
		GameObject boot = new GameObject("Boot");
		// Both boot components share one root object named Boot.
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
		// The camera is a child of the manager, and the MainCamera tag is what Unity's Camera.main
		// looks for.
		cameras.theCamera = New<Camera>("Main Camera", cameras.transform);
		cameras.theCamera.tag = "MainCamera";
		New<MusicManager>("MusicManager");
		New<SoundEffectManager>("SoundEffectManager");
		// The hero goes under TheGame and is stored on it; Bubble later reads it back through
		// Singleton<TheGame>.Instance, so any scene that calls Bubble must call GameWide first.
		game.hero = Hero(game.transform);
		return game;
	}

	static HeroControlScript Hero(Transform parent)
	{
		HeroControlScript hero = New<HeroControlScript>("Hero", parent);
		GameObject go = hero.gameObject;
		// The Rigidbody must be on the object before CharacterPhysics is added: CharacterPhysics
		// collects its bodies once in Awake, so a body added later would be in neither its
		// simple-physics list nor its ragdoll list.
		go.AddComponent<Rigidbody>();
		go.AddComponent<HeroShield>();
		go.AddComponent<ProjectileCombat.HeroProjectileCombat>();
		HeroWeaponSelector weapons = go.AddComponent<HeroWeaponSelector>();
		// The starting weapon is a bare child object of the hero.
		weapons.m_startingWeapon = New<Weapon>("Weapon", go.transform);
		// One HeroAutoTargeting per side, both pointing at the same selector, so the hero object
		// carries two of them.
		foreach (HeroAutoTargeting.WeaponSide side in new[] { HeroAutoTargeting.WeaponSide.Left, HeroAutoTargeting.WeaponSide.Right })
		{
			HeroAutoTargeting arm = go.AddComponent<HeroAutoTargeting>();
			arm.m_weaponSide = side;
			arm.m_weaponSelector = weapons;
		}
		hero.Hero = go;
		go.AddComponent<AnimState>();
		go.AddComponent<CharacterHealth>();
		go.AddComponent<CharacterPhysics>();
		go.AddComponent<VelocityTracker>();
		return hero;
	}

	static void Treehouse()
	{
		TheGame game = GameWide();
		Transform root = game.transform;
		// SuitCustomizer sits on TheGame's own object.
		root.gameObject.AddComponent<SuitCustomizer>();
		// Section cameras are parented under CameraManager rather than under TheGame.
		Transform cameras = Singleton<CameraManager>.Instance.transform;
		TreehouseLevel level = Level<TreehouseLevel>(game);
		InfoBox info = New<InfoBox>("InfoBox", root);
		// The info box's Text lives under the animated Box, while the three-line variant is a Text
		// object directly under InfoBox.
		info.m_InfoBox = New<Animator>("Box", info.transform).gameObject;
		info.m_Text = New<UnityEngine.UI.Text>("Text", info.m_InfoBox.transform);
		info.m_InfoBoxThreeLine = New<UnityEngine.UI.Text>("ThreeLineBox", info.transform).gameObject;
		AvatarDefinition avatars = New<AvatarDefinition>("AvatarDefinition", root);
		// Two avatar sets: the first keeps Gender's default value with head HeadMale, the second
		// is Female with HeadFemale; Heads and the locator loop both size themselves from this
		// array.
		avatars.m_avatarSets = new[] { new AvatarDefinition.AvatarSet { m_headMeshName = "HeadMale" }, new AvatarDefinition.AvatarSet { m_gender = AvatarDefinition.Gender.Female, m_headMeshName = "HeadFemale" } };

		// One bubble shared by two sections: the orbit section gets its object to deactivate and
		// the walk-outside section holds the component.
		ThoughtBubbleTouchControls bubble = Bubble("thoughtBubble", root);

		// TreeHouseStart is the first section made, so the level starts here and goes to the orbit
		// section on a first run.
		TreeHouseStart start = Section<TreeHouseStart>(level, "TreeHouseStart");

		TreeHouseCameraOrbitScene orbit = Section<TreeHouseCameraOrbitScene>(level, "TreeHouseCameraOrbitScene");
		start.sectionOnFirstRun = orbit;
		orbit.thoughtBubbleToDeactivate = bubble.gameObject;
		TreeHouseCam orbitCam = New<TreeHouseCam>("TreeHouseCam", cameras);
		orbit.sectionCamera = orbitCam;
		orbitCam.cameraSplines = new[] { new TreehouseCamera {
			// Five nodes circle the origin at radius 20 and height 8, the last repeating the first
			// to close the loop around the Treehouse target.
			spline = Path("OrbitSpline", root, new Vector3(20, 8, 0), new Vector3(0, 8, 20), new Vector3(-20, 8, 0), new Vector3(0, 8, -20), new Vector3(20, 8, 0)),
			target = Child("Treehouse", root) } };

		AvatarSelect avatar = Section<AvatarSelect>(level, "AvatarSelect");
		orbit.nextSection = avatar;
		avatar.sectionCamera = New<AvatarCam>("AvatarCam", cameras);
		for (int i = 0; i < avatars.m_avatarSets.Length; i++)
			New<AvatarLocator>("AvatarLocator" + i, avatar.transform).transform.position = new Vector3(i, 0, 0);
		avatar.m_avatarTemplate = New<Animator>("AvatarTemplate", avatar.transform).gameObject;
		avatar.m_AvatarSelectScreen = Child("AvatarSelectScreen", root).gameObject;
		foreach (string id in new[] { "Left", "Tick", "Right" })
			New<UIButtonForwarder>(id, avatar.m_AvatarSelectScreen.transform).ButtonID = id;

		// A 12-second clip; made after AvatarSelect, so it does not become the initial section.
		StartGameCutsceneSection cutscene = Cutscene<StartGameCutsceneSection>(level, "StartGameCutsceneSection", 12f);
		avatar.nextSection = cutscene;
		avatar.TreehouseHero = Heads(game.hero.gameObject, avatars);
		// Must follow the Cutscene call, which creates the m_anim rig this hero is parented to.
		avatar.CutsceneHero = Heads(Child("CutsceneHero", cutscene.m_anim.transform).gameObject, avatars);
		// The intro's own play cloud stays active: the walk-outside camera reads ThoughtBubbleTouchControls.Instance
		// while the first run's bubble is hidden.
		cutscene.m_thoughtBubble = Bubble("PlayCloud", root);

		TreeHouseWalkOutside outside = Section<TreeHouseWalkOutside>(level, "TreeHouseWalkOutside");
		cutscene.nextSection = outside;
		outside.thoughtBubble = bubble;
		outside.teleportStartTransform = Child("HeroStart", outside.transform);
		outside.m_totemUnlocker = New<TotemUnlocking>("Totems", root);
		outside.sectionCamera = New<ElasticFixedCam>("ElasticFixedCam", cameras);
		// Start position of the walk-outside camera, 4 up and 10 back from the origin.
		outside.sectionCamera.transform.position = new Vector3(0, 4, -10);
		outside.m_colouringBookObject = Child("ColouringBook", root).gameObject;
		New<ObjectPicker>("ObjectPicker", root);
		CraftMaterialSpawnManager spawner = New<CraftMaterialSpawnManager>("CraftMaterialSpawnManager", root);
		// The spawner gets a SpawnPoints child holding one empty point named Default.
		Child("Default", Child("SpawnPoints", spawner.transform));
		New<OrbHUD>("OrbHUD", root).gameObject.AddComponent<Animator>();
		GarbagePile pile = New<GarbagePile>("GarbagePile", root);
		// Three zero counts, one per colour array below, each array holding two child objects.
		pile.m_numberGarbageItems = new int[3];
		pile.m_blueGarbage = new[] { Child("Blue1", pile.transform).gameObject, Child("Blue2", pile.transform).gameObject };
		pile.m_greenGarbage = new[] { Child("Green1", pile.transform).gameObject, Child("Green2", pile.transform).gameObject };
		pile.m_redGarbage = new[] { Child("Red1", pile.transform).gameObject, Child("Red2", pile.transform).gameObject };
	}

	/// <summary>A hero model with each avatar set's head, for AvatarDefinition to dress.</summary>
	static GameObject Heads(GameObject hero, AvatarDefinition avatars)
	{
		// Each head is a SkinnedMeshRenderer child named after the set's m_headMeshName, with no
		// mesh assigned.
		foreach (AvatarDefinition.AvatarSet set in avatars.m_avatarSets)
			New<SkinnedMeshRenderer>(set.m_headMeshName, hero.transform);
		return hero;
	}

	static T Level<T>(TheGame game) where T : LevelBase
	{
		// The level object is named after its type and hangs under TheGame.
		T level = New<T>(typeof(T).Name, game.transform);
		game.level = level;
		return level;
	}

	/// <summary>A section under the level; the first one made is the level's initial section.</summary>
	static T Section<T>(LevelBase level, string name) where T : SectionBase
	{
		T section = New<T>(name, level.transform);
		// Only a null check sets it, so later sections never replace the first.
		if (level.initialSection == null)
			level.initialSection = section;
		return section;
	}

	/// <summary>An animated section: its Animator sits on a rig beside the level, with a clip of the given length.</summary>
	static T Cutscene<T>(LevelBase level, string name, float clipLength) where T : SectionAnimationBase
	{
		T section = Section<T>(level, name);
		// level.transform.parent is TheGame's transform, so the rig is the level's sibling, not
		// its child.
		section.m_anim = New<Animator>(name + "Rig", level.transform.parent);
		section.m_anim.gameObject.AddComponent<ClipEnd>().length = clipLength;
		return section;
	}

	static ThoughtBubbleTouchControls Bubble(string name, Transform parent)
	{
		ThoughtBubbleTouchControls bubble = New<ThoughtBubbleTouchControls>(name, parent);
		TestMovePortal portal = New<TestMovePortal>("Portal", bubble.transform);
		// The portal's MeshRenderer gets a Material built from a null shader.
		portal.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
		portal.cameraToAlignTo = New<Camera>("FantasyCamera", bubble.transform);
		bubble.thoughtHeadTransform = Singleton<TheGame>.Instance.hero.Hero.transform;
		return bubble;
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
		// With no parent the new object is a scene root.
		return Child(name, parent).gameObject.AddComponent<T>();
	}

	static Transform Child(string name, Transform parent)
	{
		Transform t = new GameObject(name).transform;
		t.parent = parent;
		return t;
	}
}

/// <summary>Stands in for a cutscene clip's last animation event: once its Animator has played for
/// the clip's length, the engine sends the clip's end event to the Animator's object.</summary>
public class ClipEnd : MonoBehaviour
{
	/// <summary>
	/// Seconds of clip time; Update scales frame time by the Animator's speed.
	/// </summary>
	public float length;
	/// <summary>
	/// Passed as the argument of OnAnimationEvent.
	/// </summary>
	public string ev = "end_section";
	float played;

	/// <summary>
	/// Re-enabling the rig starts the count over, so the event can fire again.
	/// </summary>
	void OnEnable() { played = 0f; }

	void Update()
	{
		Animator anim = GetComponent<Animator>();
		// With length 10, speed 1 and 0.02 s frames, played passes 10 after about 500 frames and
		// falls through once; after that played > length returns early, so the event fires once
		// per enable. A disabled Animator or a speed of 0 stops the count.
		if (!anim.enabled || played > length || (played += Time.deltaTime * anim.speed) <= length)
			return;
		// DontRequireReceiver lets the event go unanswered without error when no component on the
		// rig handles it.
		SendMessage("OnAnimationEvent", ev, SendMessageOptions.DontRequireReceiver);
	}
}
