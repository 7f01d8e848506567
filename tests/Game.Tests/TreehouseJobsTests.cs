/*
 * Tests that build small treehouse scenes from code, run engine frames through EngineHost, and
 * check section changes, saved values and progress states. Each builder creates only the objects
 * that the code under test reads. Many builders leave objects inactive until their fields are set,
 * so Awake sees a finished setup. Touch input is fed one frame at a time: EngineHost.SetTouches
 * followed by EngineHost.RunFrame. Call order matters: Game (directly or through Level) must run
 * before Hero, which writes into TheGame.Instance, and a section only runs after the level has
 * picked it up as its initial or triggered section.
 */
using System.IO;
using ProjectileCombat;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each [Fact] is a separate scenario that builds its whole scene. The constructor resets shared
/// engine state before each one.
/// </summary>
public class TreehouseJobsTests
{
	public TreehouseJobsTests()
	{
		// Clears the engine state left by the previous test, so singletons such as
		// TheGame.Instance, InfoBox.Instance and SuitCustomizer.Instance are rebuilt by the
		// builders below.
		EngineHost.Reset();
		// CreateTempSubdirectory makes a new, uniquely named directory with this prefix, so
		// anything stored under the persistent data path starts from an empty folder.
		EngineHost.PersistentDataPath = Directory.CreateTempSubdirectory("jobhub1").FullName;
	}

	/// <summary>
	/// Builds the objects every scene expects, in dependency order: a CameraManager whose camera
	/// sits on an object tagged "MainCamera", so that Camera.main finds it; the sound manager;
	/// LevelLoad; and TheGame last, so the managers already exist when it is added.
	/// </summary>
	static TheGame Game()
	{
		CameraManager cameras = new GameObject("Cameras").AddComponent<CameraManager>();
		GameObject main = new GameObject("Main Camera");
		main.tag = "MainCamera";
		cameras.theCamera = main.AddComponent<Camera>();
		new GameObject("Sfx").AddComponent<SoundEffectManager>();
		// As in every gameplay scene; its Awake sets LevelLoad.CurrentLevel for this scene.
		new GameObject("LevelLoad").AddComponent<LevelLoad>();
		return new GameObject("Game").AddComponent<TheGame>();
	}

	static LevelBase Level<L>(TheGame game = null) where L : LevelBase
	{
		// With no game passed, a fresh one is built. The recycling test passes its own game, so
		// that the garbage pile can be parented to it before the level exists.
		game = game ?? Game();
		// Stores the level on the game, so later helpers can reach it through
		// TheGame.Instance.level.
		game.level = new GameObject("Level").AddComponent<L>();
		return game.level;
	}

	static T Section<T>(LevelBase level, string name) where T : SectionBase
	{
		GameObject go = new GameObject(name);
		// The section is made inactive before AddComponent, so its Awake is held back until the
		// level activates it and the caller can fill its fields first.
		go.SetActive(false);
		// Sections are children of the level's transform, which is where the level keeps them.
		go.transform.parent = level.transform;
		return go.AddComponent<T>();
	}

	// A component on an inactive object, so its fields can be set before Awake.
	static T Idle<T>(string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		return go.AddComponent<T>();
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		// Parenting keeps the child under its parent, so Transform.Find and
		// GetComponentsInChildren in the tests can reach it by name.
		go.transform.parent = parent.transform;
		return go;
	}

	// A UI element: a child with a RectTransform and, if asked, one more component.
	static T Ui<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = Child(parent, name);
		// A RectTransform is added first, so the object is laid out as a UI element before its
		// real component arrives.
		go.AddComponent<RectTransform>();
		// If T is RectTransform, GetComponent returns the one just added, because a second
		// RectTransform cannot be added. For any other type, such as Image or Text, GetComponent
		// finds nothing and the component is added.
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}

	// The thought bubble, switched off: only its camera adjustment and dock state are read here.
	static ThoughtBubbleTouchControls Bubble()
	{
		ThoughtBubbleTouchControls bubble = Idle<ThoughtBubbleTouchControls>("Bubble");
		// Disabling the component before the object is activated keeps it in the scene for lookups
		// while its per-frame updates do not run.
		bubble.enabled = false;
		bubble.gameObject.SetActive(true);
		return bubble;
	}

	// One frame with these fingers down (ids 0, 1, ...); none lifts them all.
	static void Touches(params Vector2[] at)
	{
		// The array index becomes the finger id. Touches(a, b) puts finger 0 at a and finger 1 at
		// b; Touches() sends an empty array, which means no finger is down.
		Touch[] touches = new Touch[at.Length];
		for (int i = 0; i < at.Length; i++)
		{
			touches[i] = new Touch { fingerId = i, position = at[i] };
		}
		EngineHost.SetTouches(touches);
		// Each call advances exactly one frame, so a sequence of calls is a sequence of frames.
		EngineHost.RunFrame();
	}

	static void Fingers(params float[] xs)
	{
		// Every finger is on the line y = 300, so only the x values vary. Fingers(600f, 700f)
		// means two fingers 100 px apart.
		Touches(System.Array.ConvertAll(xs, x => new Vector2(x, 300f)));
	}

	static void Tap(Vector2 at)
	{
		// The finger stays still for two frames, then is off the screen for two frames. The code
		// under test sees a press and a release at the same point.
		Touches(at);
		Touches(at);
		Touches();
		Touches();
	}

	static void Swipe(float from, float to)
	{
		// Frame one has finger 0 at `from`, frame two has it at `to`, then two frames have no
		// touch. Swipe(800f, 500f) moves a single finger 300 px to the left.
		Fingers(from);
		Fingers(to);
		Fingers();
		Fingers();
	}

	static HeroControlScript Hero()
	{
		GameObject go = new GameObject("Hero");
		// The Animator, AnimState and CharacterHealth are added before HeroControlScript, so they
		// already exist on the object when the hero script is added.
		go.AddComponent<Animator>();
		go.AddComponent<AnimState>();
		go.AddComponent<CharacterHealth>();
		HeroControlScript hero = go.AddComponent<HeroControlScript>();
		hero.Hero = go;
		// This needs TheGame.Instance, so a test must call Game or Level before Hero.
		TheGame.Instance.hero = hero;
		return hero;
	}

	static AvatarSelect AvatarScreen(LevelBase level, GameObject hero)
	{
		// Built inactive so m_avatarSets is filled in before AvatarDefinition wakes.
		AvatarDefinition avatars = Idle<AvatarDefinition>("Avatars");
		// Set 0 keeps the default gender with head "HeadA"; set 1 is female with head "HeadB". The
		// head names match the hero's child objects added below, and the tests check those
		// children to see which avatar was applied.
		avatars.m_avatarSets = new[] { new AvatarDefinition.AvatarSet { m_headMeshName = "HeadA" }, new AvatarDefinition.AvatarSet { m_gender = AvatarDefinition.Gender.Female, m_headMeshName = "HeadB" } };
		avatars.gameObject.SetActive(true);
		new GameObject("InfoBox").AddComponent<InfoBox>();
		AvatarSelect select = Section<AvatarSelect>(level, "AvatarSelect");
		Child(select.gameObject, "Spot1").AddComponent<AvatarLocator>();
		// Two locators, with the second 2 units along x, give one spot for each of the two avatar
		// sets.
		Child(select.gameObject, "Spot2").AddComponent<AvatarLocator>().transform.position = new Vector3(2f, 0f, 0f);
		select.sectionCamera = Child(select.gameObject, "AvatarCam").AddComponent<AvatarCam>();
		select.m_avatarTemplate = new GameObject("Template");
		select.m_AvatarSelectScreen = new GameObject("Screen");
		// The screen starts hidden, so the tests can tell whether the section opened it (active)
		// or skipped it (still inactive).
		select.m_AvatarSelectScreen.SetActive(false);
		select.TreehouseHero = hero;
		Child(hero, "HeadA").AddComponent<SkinnedMeshRenderer>();
		Child(hero, "HeadB").AddComponent<SkinnedMeshRenderer>();
		level.initialSection = select;
		// An empty section follows the avatar choice. Tests compare level.currentSection with it
		// to see that the choice finished.
		select.nextSection = Section<SectionBase>(level, "Next");
		return select;
	}

	static TreeHouseWalkOutside Outside(LevelBase level)
	{
		TreeHouseWalkOutside outside = Section<TreeHouseWalkOutside>(level, "WalkOutside");
		// The walk reads its totem unlocker, thought bubble, teleport start, camera and colouring
		// book from these fields, so each field is given a bare object.
		outside.m_totemUnlocker = new GameObject("Totems").AddComponent<TotemUnlocking>();
		outside.thoughtBubble = Bubble();
		// the scene looks it up (GarbagePile.Start) before the walk hides it
		_ = ThoughtBubbleTouchControls.Instance;
		new GameObject("Picker").AddComponent<ObjectPicker>();
		outside.teleportStartTransform = new GameObject("Start").transform;
		outside.sectionCamera = Child(outside.gameObject, "OutsideCam").AddComponent<ElasticFixedCam>();
		outside.m_colouringBookObject = new GameObject("ColouringBook");
		// The outside walk also needs the material spawner and the info box.
		Spawner();
		// The walk is the first section. The level starts it when the frames run.
		level.initialSection = outside;
		return outside;
	}

	// The craft material spawner with its one spawn point, and the hint box.
	static void Spawner()
	{
		// Built inactive so its spawn point exists before the spawner wakes.
		CraftMaterialSpawnManager spawner = Idle<CraftMaterialSpawnManager>("Spawner");
		GameObject point = Child(Child(spawner.gameObject, "SpawnPoints"), "Default");
		// The single spawn point "Default" is at (0, 0, 5). The box tap test projects this point
		// to the screen, and the materials test moves the hero to (0, 0, 4.5) near it.
		point.transform.position = new Vector3(0f, 0f, 5f);
		Child(point, "Cutaway").AddComponent<CutawayCameraBase>();
		spawner.gameObject.SetActive(true);
		// This info box is also the InfoBox.Instance that the chalkboard test relies on through
		// Spawner.
		new GameObject("InfoBox").AddComponent<InfoBox>();
	}

	// The walk inside the treehouse with what its start and its updates read.
	static TreeHouseWalkInside Inside(LevelBase level)
	{
		TreeHouseWalkInside inside = Section<TreeHouseWalkInside>(level, "WalkInside");
		inside.craftingStuffRoot = new GameObject("CraftTable");
		// The table contents start hidden. The ladder test checks that entering the treehouse
		// shows them.
		inside.craftingStuffRoot.SetActive(false);
		inside.m_treehouseSelectSuitComponentSection = Section<TreehouseSelectSuitComponent>(level, "PickPiece");
		inside.camera1 = new GameObject("Cam1").AddComponent<ElasticFixedCam>();
		// The two cameras are at z = -3 and z = 3. The walk starts on camera1, and the ladder test
		// expects camera2 to be current after the hero arrives at z = -2.
		inside.camera1.transform.position = new Vector3(0f, 6f, -3f);
		inside.camera2 = new GameObject("Cam2").AddComponent<ElasticFixedCam>();
		inside.camera2.transform.position = new Vector3(0f, 6f, 3f);
		inside.sectionCamera = inside.camera1;
		return inside;
	}

	static ProgressUI Menu()
	{
		// Built inactive so every menu and card field is set before ProgressUI wakes. The root is
		// activated only at the end.
		ProgressUI ui = Idle<ProgressUI>("ProgressUI");
		GameObject root = ui.gameObject;
		ui.m_PickUpItem = Ui<Image>(root, "PickUp");
		ui.m_FrontPage = Ui<RectTransform>(root, "FrontPage").gameObject;
		ui.m_PageParent = Ui<RectTransform>(root, "Pages").gameObject;
		ui.m_Chicklet = Ui<Image>(root, "Chicklet");
		ui.m_ChickeletFill = Ui<Image>(root, "ChickletFill");
		CraftMenu card = Ui<CraftMenu>(root, "Card");
		GameObject c = card.gameObject;
		card.m_Title = Ui<Text>(c, "Title");
		// The card's two item layers are the images the card draws a piece with.
		card.m_Items = new[] { Ui<Image>(c, "Layer1"), Ui<Image>(c, "Layer2") };
		card.m_TickButton = Ui<Button>(c, "Tick");
		card.m_TickButton.gameObject.AddComponent<Animator>();
		card.m_CloseButton = Ui<Button>(c, "Close");
		card.m_TickButtonDisabled = Ui<Image>(c, "NoTick");
		card.m_ImageChickletFill = Ui<Image>(c, "Fill");
		card.m_GemText = Ui<Text>(c, "Gems");
		card.m_GemBackground = Ui<Image>(c, "GemBack");
		card.m_HelpText = Ui<Text>(c, "Help");
		card.m_ScrollDownButton = Ui<Button>(c, "Down");
		card.m_ScrollUpButton = Ui<Button>(c, "Up");
		ui.m_ProgressMenu = c;
		// The card starts hidden under the menu root.
		c.SetActive(false);
		// ProgressSuitItem must be a struct: map[0].m_Items is assigned straight into the array
		// element, and a class element would still be null here. The map has eight entries, but
		// only entry 0 lists an item, "HelmetBase", and the menu test expects a single page.
		ProgressImageMap.ProgressSuitItem[] map = new ProgressImageMap.ProgressSuitItem[8];
		map[0].m_Items = new[] { new ProgressImageMap.ProgressItemImage { m_ProgressItemName = "HelmetBase" } };
		root.AddComponent<ProgressImageMap>().m_ImageMap = map;
		root.SetActive(true);
		return ui;
	}

	static GarbagePile Pile(Transform parent)
	{
		GarbagePile pile = Idle<GarbagePile>("Pile");
		pile.transform.parent = parent;
		// The counts array has one slot for each refuse colour.
		pile.m_numberGarbageItems = new int[3];
		GameObject p = pile.gameObject;
		// Two objects each for blue, green and red are the visible garbage of the pile.
		pile.m_blueGarbage = new[] { Child(p, "B1"), Child(p, "B2") };
		pile.m_greenGarbage = new[] { Child(p, "G1"), Child(p, "G2") };
		pile.m_redGarbage = new[] { Child(p, "R1"), Child(p, "R2") };
		// Activated only after its arrays are set. The parent may be null, as in the scoring test,
		// which leaves the pile at the scene root.
		p.SetActive(true);
		return pile;
	}

	// A mesh object with its own material, as drawing boards and brushes are.
	static GameObject Drawable(GameObject parent, string name)
	{
		// A null parent gives a root object, as the chalkboard's collision object is.
		GameObject go = parent == null ? new GameObject(name) : Child(parent, name);
		Mesh quad = new Mesh();
		// A unit quad in the XY plane from (0, 0) to (1, 1), with UVs equal to the vertex x and y.
		// Stroke points in 0..1 therefore fall on the card, and a cut at 0.5 splits it into lower
		// and upper halves.
		quad.vertices = new[] { Vector3.zero, Vector3.right, Vector3.up, new Vector3(1f, 1f, 0f) };
		quad.uv = new[] { Vector2.zero, Vector2.right, Vector2.up, Vector2.one };
		// Triangles 0-2-1 and 1-2-3 cover the square, with the shared edge from vertex 1 to vertex
		// 2.
		quad.triangles = new[] { 0, 2, 1, 1, 2, 3 };
		go.AddComponent<MeshFilter>().sharedMesh = quad;
		// The cast selects the Material(Shader) constructor. A bare null would match more than one
		// overload and would not compile.
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
		return go;
	}

	// A finger stroke across a board with a tool, in the steps the craft table hands on once its ray meets the board.
	static void Stroke(DrawingBoard board, CraftingObj tool, Vector2 from, Vector2 to)
	{
		// The tool has to be selected first, because the board draws or cuts with whatever tool it
		// holds.
		board.SelectDrawingTool(tool);
		// Twenty-one evenly spaced points from `from` to `to` at i/20. For (-0.1, 0.5) to (1.1,
		// 0.5), x moves 0.06 each step and the first and last points lie off the card, so the line
		// crosses its whole width.
		for (int i = 0; i <= 20; i++)
		{
			// The second argument is false only for the first point, which starts the stroke;
			// every later point continues it.
			board.DoDraw(Vector2.Lerp(from, to, i / 20f), i > 0);
		}
		// Ends the stroke. The crafting tests read the card mesh only after this.
		board.EndDraw();
	}

	// The drawing assets every board fetches, and the crafting table that hosts a board.
	static CraftingSectionController CraftTable(GameObject suitPart = null)
	{
		// The drawing assets come before the table, so the boards can fetch them when they wake.
		DrawingAssetsSingleton assets = new GameObject("DrawingAssets").AddComponent<DrawingAssetsSingleton>();
		GameObject canvas = new GameObject("CanvasCam");
		// The canvas camera prefab stays inactive, and its four render objects are quads, each
		// with its own material.
		canvas.SetActive(false);
		canvas.AddComponent<Camera>();
		foreach (string n in new[] { "CanvasRenderObj", "CanvasMitreObj", "CanvasRenderObjNoAlpha", "CanvasMitreObjNoAlpha" })
		{
			Drawable(canvas, n);
		}
		assets.canvasCameraPrefab = canvas;
		assets.brushMaterial = new Material((Shader)null);
		// The suit is built inactive so the part can be parented under it and activated before the
		// suit wakes. The table then finds the part already on the suit.
		SuitCustomizer suit = Idle<SuitCustomizer>("Suit");
		if (suitPart != null)
		{
			suitPart.transform.parent = suit.transform;
			suitPart.SetActive(true);
		}
		suit.gameObject.SetActive(true);
		CraftingSectionController table = Idle<CraftingSectionController>("CraftTable");
		// The bin and the attach point are looked up by the table. The shadow attach holds its own
		// camera and a drop-shadow quad.
		Child(table.gameObject, "RemovedPiecesBin");
		table.pieceAttachTransform = Child(table.gameObject, "PieceAttach").transform;
		GameObject shadow = Child(table.pieceAttachTransform.gameObject, "ShadowAttach");
		Child(shadow, "ShadowCam").AddComponent<Camera>();
		Drawable(shadow, "DropShadow");
		// Activated last, once every child the table reads is in place.
		table.gameObject.SetActive(true);
		return table;
	}

	// A suit part (inactive, for the table to place) with its drawing board.
	static DrawingBoard SuitPart(string name, string saveId)
	{
		// The part stays inactive until CraftTable parents it under the suit.
		CardboardPartRoot part = Idle<CardboardPartRoot>(name + "Part");
		part.PartName = name;
		DrawingBoard board = Drawable(part.gameObject, name + "Card").AddComponent<DrawingBoard>();
		board.saveDataID = saveId;
		// An empty array, not null: by default the board has no secondary meshes. One test
		// replaces it with a visor.
		board.m_secondaryMeshes = new MeshFilter[0];
		return board;
	}

	// The section that crafts or colours at the table.
	static TreehouseCutBadge CraftSection(LevelBase level, string name)
	{
		TreehouseCutBadge craft = Section<TreehouseCutBadge>(level, name);
		// The craft section reads its HUD, tonemap, thought bubble and the spot beside the table
		// from these fields.
		craft.m_CraftHUD = new GameObject("CraftHUD");
		craft.tonemapObject = new GameObject("Tonemap").AddComponent<MyTonemap>();
		craft.thoughtBubble = Bubble();
		craft.afterCraftingTeleport = new GameObject("ByTheTable").transform;
		return craft;
	}

	/// <summary>
	/// The avatar screen opens, a swipe and Tick choose an avatar, and the choice is saved and
	/// applied. With 30 frames run, the screen is expected to be open over the first section.
	/// </summary>
	[Fact]
	public void SwipeThenTickSavesTheAvatarAndDressesTheHero()
	{
		LevelBase level = Level<LevelBase>();
		GameObject hero = new GameObject("Hero");
		AvatarSelect select = AvatarScreen(level, hero);
		EngineHost.RunFrames(30);
		Assert.Same(select, level.currentSection);
		Assert.True(select.m_AvatarSelectScreen.activeSelf);

		// An 800 to 500 swipe moves the finger leftward across the screen. The test expects index
		// 0 to be saved afterwards.
		Swipe(800f, 500f);
		EngineHost.RunFrames(20);
		level.UIButtonClicked("Tick");
		EngineHost.RunFrames(40);

		Assert.Same(select.nextSection, level.currentSection);
		// The default of -1 makes the assertion fail if nothing was saved.
		Assert.Equal(0, SaveData.GetInt("SelectedAvatarIdx", -1));
		// Avatar 0 is HeadA, so only that head is switched on.
		Assert.True(hero.transform.Find("HeadA").gameObject.activeSelf);
		Assert.False(hero.transform.Find("HeadB").gameObject.activeSelf);
		Assert.False(select.m_AvatarSelectScreen.activeSelf);
	}

	/// <summary>
	/// A saved avatar index of 1 is preset, and the walk is the first section. The mirror can still
	/// reopen the avatar screen, and the walk resumes after the choice.
	/// </summary>
	[Fact]
	public void MirrorFirstAsksThenReopensTheAvatarScreenOverTheWalkAndReturnsToIt()
	{
		LevelBase level = Level<LevelBase>();
		SaveData.SetInt("SelectedAvatarIdx", 1);
		AvatarSelect select = AvatarScreen(level, new GameObject("Hero"));
		SectionBase walk = Section<SectionBase>(level, "Walk");
		level.initialSection = walk;
		MirrorAvatarSelect mirror = new GameObject("Mirror").AddComponent<MirrorAvatarSelect>();
		mirror.AvatarSelectSection = select;
		InfoBoxConfirm confirm = Idle<InfoBoxConfirm>("Confirm");
		confirm.gameObject.AddComponent<Animator>();
		confirm.m_Text = Ui<Text>(confirm.gameObject, "Text");
		InfoBox.Instance.m_InfoBoxConfirm = confirm;
		// The object name and the MeshCollider are what CheckForMirror is given to recognise the
		// glass.
		GameObject glass = new GameObject("Merged_for_REFLECT_MirrorGlass_MergedCollision_1", typeof(MeshCollider));
		EngineHost.RunFrames(5);

		// what its tap handler calls with the tapped object; the pick itself needs a physics hit
		mirror.SendMessage("CheckForMirror", glass);
		// Using the mirror once is recorded, the confirm box is shown, and the mirror_found
		// analytics event is sent, all while the walk stays current.
		Assert.Equal(1, SaveData.GetInt("hasUsedMirror", 0));
		Assert.True(confirm.gameObject.activeSelf);
		Assert.Contains(analytics_events.mirror_found, TreehouseJobs2Tests.Sent());
		EngineHost.RunFrames(40);
		Assert.Same(walk, level.currentSection);

		// its OK button, then the end of its Hide clip
		confirm.Hide();
		confirm.OnHideComplete();
		// Only after the confirm box finishes hiding does the avatar screen replace the walk.
		EngineHost.RunFrames(80);
		Assert.False(confirm.gameObject.activeSelf);
		Assert.Same(select, level.currentSection);
		Assert.True(select.m_AvatarSelectScreen.activeSelf);

		// From the saved index 1, one "Right" press and Tick are expected to save index 0 and then
		// return to the walk.
		level.UIButtonClicked("Right");
		EngineHost.RunFrames(20);
		level.UIButtonClicked("Tick");
		EngineHost.RunFrames(40);
		Assert.Same(walk, level.currentSection);
		Assert.Equal(0, SaveData.GetInt("SelectedAvatarIdx", -1));
	}

	/// <summary>
	/// A one-finger drag is expected to change the camera's yaw, and a two-finger spread is
	/// expected to lower the field of view.
	/// </summary>
	[Fact]
	public void DragTurnsAndPinchZoomsTheOutsideCamera()
	{
		Game();
		CameraManager cameras = CameraManager.Instance;
		Bubble();
		ElasticFixedCam cam = new GameObject("OutsideCam").AddComponent<ElasticFixedCam>();
		cam.target = new GameObject("Hero").transform;
		cam.transform.position = new Vector3(0f, 3f, -8f);
		// initialPosition and followScale are set by hand, so the camera has a complete follow
		// setup without a level.
		cam.initialPosition = cam.transform.position;
		cam.followScale = Vector3.one;
		// One frame lets the new camera wake before it is pushed onto the manager's stack.
		EngineHost.RunFrame();
		cameras.PushCamera(cam);
		EngineHost.RunFrames(5);
		Transform view = cameras.theCamera.transform;
		// Yaw and field of view are taken after the push settles, as the baseline for both
		// gestures.
		float yaw = view.eulerAngles.y, fov = cameras.theCamera.fieldOfView;

		// Finger 0 moves from x = 600 to 620 to 700 over three frames, then lifts.
		Fingers(600f);
		Fingers(620f);
		Fingers(700f);
		Fingers();
		// The precision of 1 compares the angles rounded to one decimal place, so a change smaller
		// than that counts as no turn.
		Assert.NotEqual(yaw, view.eulerAngles.y, 1);

		// Two fingers start 100 px apart and spread to 200 and then 300 px, which is a pinch
		// outward.
		Fingers(600f, 700f);
		Fingers(550f, 750f);
		Fingers(500f, 800f);
		Fingers();
		Assert.True(cameras.theCamera.fieldOfView < fov);
	}

	/// <summary>
	/// Climbing the ladder moves the hero to the ladder top and makes the inside walk the current
	/// section, with its table contents shown and camera2 in use.
	/// </summary>
	[Fact]
	public void LadderTakesTheHeroIntoTheTreehouse()
	{
		LevelBase level = Level<TreehouseLevel>();
		HeroControlScript hero = Hero();
		TreeHouseWalkOutside outside = Outside(level);
		TreeHouseWalkInside inside = Inside(level);
		outside.walkInsideSection = inside;
		outside.teleportTreehouseTransform = new GameObject("LadderTop").transform;
		outside.teleportTreehouseTransform.position = new Vector3(0f, 5f, -2f);
		outside.m_ladderHighlightCutaway = new GameObject("Ladder").AddComponent<CameraCutTargetObj>();
		EngineHost.RunFrames(5);

		outside.ToTreehouse(false);
		EngineHost.RunFrames(5);

		Assert.Same(inside, level.currentSection);
		// The hero lands exactly on the ladder top position, (0, 5, -2).
		Assert.Equal(new Vector3(0f, 5f, -2f), hero.transform.position);
		Assert.True(inside.craftingStuffRoot.activeSelf);
		Assert.Same(inside.camera2, CameraManager.Instance.GetCurrentCamera());
	}

	/// <summary>
	/// The hero starts 0.85 units from the box, at z = 4.15 against the spawn point at z = 5. A tap
	/// on the box's screen position collects it and starts the box-on-head scene.
	/// </summary>
	[Fact]
	public void TappingTheBoxSendsTheHeroToItAndCollectsIt()
	{
		LevelBase level = Level<TreehouseLevel>();
		HeroControlScript hero = Hero();
		TreeHouseWalkOutside outside = Outside(level);
		outside.boxOnHeadCutscene = Section<SectionBase>(level, "BoxOnHead");
		outside.teleportStartTransform.position = new Vector3(0f, 0f, 4.15f);
		// The main camera is placed so that the spawn point at (0, 0, 5) lies in front of it and
		// projects onto the screen.
		Camera.main.transform.position = new Vector3(0f, 1f, -5f);
		ProgressItemCraftMaterial box = GameData.Get().GetProgressItem<ProgressItemCraftMaterial>("HelmetBase");
		EngineHost.RunFrames(5);
		Assert.Same(outside, level.currentSection);
		// Spawning is triggered by hand once the walk is running; the assertion checks that a box
		// is waiting.
		CraftMaterialSpawnManager.Instance.SpawnUnlockedCraftMaterials();
		Assert.True(CraftMaterialSpawnManager.Instance.ItemAvailableToCollect());

		Vector3 onScreen = Camera.main.WorldToScreenPoint(new Vector3(0f, 0f, 5f));
		Tap(new Vector2(onScreen.x, onScreen.y));
		EngineHost.RunFrames(40);

		Assert.Same(outside.boxOnHeadCutscene, level.currentSection);
		Assert.Equal(ProgressItem.ProgressState.Completed, box.progressState);
		Assert.False(CraftMaterialSpawnManager.Instance.ItemAvailableToCollect());
		// The saved state is checked through PlayerPrefs under the key the progress item uses.
		Assert.Equal("Completed", PlayerPrefs.GetString("ProgressItem_m_progressState_HelmetBase"));
	}

	/// <summary>
	/// With the helmet base completed, the table's progress menu shows one page. Scrolling up and
	/// down and then closing the menu selects the helmet upgrade and moves on.
	/// </summary>
	[Fact]
	public void ProgressMenuAtTheCraftTableOffersTheReadyHelmet()
	{
		LevelBase level = Level<LevelBase>();
		new GameObject("InfoBox").AddComponent<InfoBox>();
		ProgressUI menu = Menu();
		// Completing the base is what makes the helmet upgrade ready to offer.
		GameData.Get().GetProgressItem<ProgressItem>("HelmetBase").progressState = ProgressItem.ProgressState.Completed;
		TreehouseSelectSuitComponent pick = Section<TreehouseSelectSuitComponent>(level, "PickPiece");
		pick.nextSection = Section<SectionBase>(level, "Craft");
		level.initialSection = pick;
		// Sixty frames give the piece-picking section time to show the menu.
		EngineHost.RunFrames(60);
		Assert.True(menu.DoesUIAppearActiveToUser());
		Assert.Equal(1, menu.m_PageParent.transform.childCount);

		menu.ScrollUp();
		EngineHost.RunFrames(30);
		menu.ScrollDown();
		EngineHost.RunFrames(30);
		menu.HideMenu();
		EngineHost.RunFrames(3);

		Assert.Equal("Upgrade_Helmet", pick.SelectedComponent.name);
		Assert.Same(pick.nextSection, level.currentSection);
		Assert.False(menu.DoesUIAppearActiveToUser());
	}

	/// <summary>
	/// Draw with the pen, cut away the lower half with the scissors, then press Finished. The
	/// helmet returns to the suit, its saved data reloads into the same mesh, and exactly the start
	/// and end analytics events are sent.
	/// </summary>
	[Fact]
	public void CraftedHelmetIsSavedAndPutBackOnTheSuit()
	{
		LevelBase level = Level<LevelBase>();
		Hero();
		new GameObject("InfoBox").AddComponent<InfoBox>();
		DrawingBoard board = SuitPart("Helmet", "SPDP_0");
		GameObject helmet = board.transform.parent.gameObject;
		board.meshIsCuttable = true;
		CraftingSectionController table = CraftTable(helmet);
		// The freeform kit has a red pen first and scissors second. The test relies on this order
		// when it indexes penAndScissors.
		table.m_kitPrefabFreeform = new GameObject("Pens");
		Child(table.m_kitPrefabFreeform, "Pen").AddComponent<CraftingObj>().chalkColour = new Color32(200, 0, 0, 255);
		Child(table.m_kitPrefabFreeform, "Scissors").AddComponent<CraftingObj>().doesCut = true;
		table.targetSuitCustomizer = SuitCustomizer.Instance;
		ProgressItemSuitComponent piece = GameData.Get().GetProgressItem<ProgressItemSuitComponent>("Upgrade_Helmet");
		GameData.Get().GetProgressItem<ProgressItem>("HelmetBase").progressState = ProgressItem.ProgressState.Completed;
		TreehouseCutBadge craft = CraftSection(level, "Craft");
		craft.m_genericCraftingCompletionSection = Section<SectionBase>(level, "ShowPiece");
		craft.m_workingCraftableObject = piece;
		level.initialSection = craft;
		EngineHost.RunFrames(5);
		// Five frames are enough for the table to move the helmet card onto its attach point.
		Assert.Same(table.pieceAttachTransform, board.transform.parent);
		CraftingObj[] penAndScissors = table.GetComponentsInChildren<CraftingObj>();
		Stroke(board, penAndScissors[0], new Vector2(0.2f, 0.2f), new Vector2(0.8f, 0.3f));
		Mesh card = board.transform.Find("OutputCraftMesh").GetComponent<MeshFilter>().sharedMesh;
		// The pen stroke runs at y 0.2 to 0.3, so the output mesh is expected to have vertices in
		// the lower half of the card.
		Assert.Contains(card.vertices, v => v.y < 0.49f);
		// The cut runs along y = 0.5 across the full width. Afterwards no vertex is expected below
		// 0.49, so the lower half is gone.
		Stroke(board, penAndScissors[1], new Vector2(-0.1f, 0.5f), new Vector2(1.1f, 0.5f));
		Vector3[] kept = card.vertices;
		Assert.DoesNotContain(kept, v => v.y < 0.49f);

		level.UIButtonClicked("Finished");
		EngineHost.RunFrames(40);

		Assert.Same(craft.m_genericCraftingCompletionSection, level.currentSection);
		Assert.True(table.IsIdle());
		// After Finished, the card is back under the helmet part instead of the table's attach
		// point.
		Assert.Same(helmet.transform, board.transform.parent);
		Assert.Equal("Completed", PlayerPrefs.GetString("ProgressItem_m_progressState_Upgrade_Helmet"));
		Assert.Equal(GameData.SuitUpgrade.Upgrade_Helmet, TreehouseCutBadge.LastSuitItem);
		Assert.True(TreehouseCutBadge.FirstCrafted);
		// Saved data for the board is stored under keys built from its save id, "SPDP_0".
		Assert.NotNull(SaveData.LoadByteArray("SDCustDB2_SPDP_0tl"));
		Assert.NotNull(SaveData.LoadByteArray("SDCustDB2_SPDP_0p"));
		Mesh loaded = board.transform.Find("OutputCraftMesh").GetComponent<MeshFilter>().sharedMesh;
		// A different mesh instance with the same vertices shows that the card was rebuilt from
		// its saved data and not left as it was.
		Assert.NotSame(card, loaded); // rebuilt from the saved "m"
		Assert.Equal(kept, loaded.vertices);
		Assert.Equal(new[] { "helmet_craft_started", "helmet_craft_ended" }, System.Array.ConvertAll(TreehouseJobs2Tests.Sent(), e => e.ToString()));
	}

	/// <summary>
	/// The lower half of the template's piece map marks one piece. Cutting along the half line
	/// should leave that piece craftable, with at least 90% of it covered.
	/// </summary>
	[Fact]
	public void CuttingOutTheMarkedHalfOfAFineTemplateMakesACraftablePiece()
	{
		LevelBase level = Level<LevelBase>();
		Hero();
		new GameObject("InfoBox").AddComponent<InfoBox>();
		DrawingBoard board = SuitPart("Helmet", "SPDP_0");
		board.meshIsCuttable = true;
		board.type = DrawingBoard.DrawingBoardType.CutoutPieceTemplate;
		// A 512x512 piece map whose lower half is the red piece.
		Texture2D map = new Texture2D(512, 512);
		// Unity stores texture rows from the bottom up, so the first half of the array (rows 0 to
		// 255) is the lower half of the image. At UV y below 0.5 the map is red.
		Color32[] texels = new Color32[512 * 512];
		for (int i = 0; i < texels.Length; i++) texels[i] = i < texels.Length / 2 ? new Color32(255, 0, 0, 255) : new Color32(255, 255, 255, 255);
		map.SetPixels32(texels);
		board.gameObject.AddComponent<PieceMapper>().pieceMapTexture = map;
		CraftingSectionController table = CraftTable(board.transform.parent.gameObject);
		table.m_kitPrefabFreeform = new GameObject("Pens");
		Child(table.m_kitPrefabFreeform, "Scissors").AddComponent<CraftingObj>().doesCut = true;
		table.targetSuitCustomizer = SuitCustomizer.Instance;
		TreehouseCutBadge craft = CraftSection(level, "Craft");
		craft.m_workingCraftableObject = GameData.Get().GetProgressItem<ProgressItemSuitComponent>("Upgrade_Helmet");
		level.initialSection = craft;
		EngineHost.RunFrames(5);

		// The same full-width cut at y = 0.5 runs along the edge of the red half.
		Stroke(board, table.GetComponentInChildren<CraftingObj>(), new Vector2(-0.1f, 0.5f), new Vector2(1.1f, 0.5f));
		Assert.True(board.HasActiveCraftablePiece());
		Assert.InRange(board.GetActivateCraftablePiece().percentPieceCoveringSource, 90f, 100f);
	}

	/// <summary>
	/// A helmet with a visor mesh that has no normals or tangents should still be made into a
	/// cuttable card, and the visor's own renderer is switched off.
	/// </summary>
	[Fact]
	public void AHelmetCardWithASecondMeshWithoutNormalsIsBuiltForCutting()
	{
		LevelBase level = Level<LevelBase>();
		Hero();
		new GameObject("InfoBox").AddComponent<InfoBox>();
		DrawingBoard board = SuitPart("Helmet", "SPDP_0");
		board.meshIsCuttable = true;
		// The visor, a second card beside the first that carries no normals or tangents.
		GameObject visor = Drawable(board.transform.parent.gameObject, "Visor");
		visor.transform.localPosition = new Vector3(2f, 0f, 0f);
		// Registered as a secondary mesh, the visor is built into the card along with the main
		// board.
		board.m_secondaryMeshes = new[] { visor.GetComponent<MeshFilter>() };
		CraftingSectionController table = CraftTable(board.transform.parent.gameObject);
		table.m_kitPrefabFreeform = new GameObject("Pens");
		table.targetSuitCustomizer = SuitCustomizer.Instance;
		TreehouseCutBadge craft = CraftSection(level, "Craft");
		craft.m_workingCraftableObject = GameData.Get().GetProgressItem<ProgressItemSuitComponent>("Upgrade_Helmet");
		level.initialSection = craft;
		EngineHost.RunFrames(5);

		Transform card = board.transform.Find("OutputCraftMesh");
		Assert.NotNull(card);
		Assert.False(visor.GetComponent<MeshRenderer>().enabled);
	}

	/// <summary>
	/// A belt tank stuck on in one craft stays on as a reloaded piece that cannot be removed, and
	/// the next tank craft offers only its own box.
	/// </summary>
	[Fact]
	public void AStuckBeltTankStaysOnAndTheNextTankKitHoldsOnlyItsOwnBox()
	{
		LevelBase level = Level<LevelBase>();
		Hero();
		new GameObject("InfoBox").AddComponent<InfoBox>();
		GameData data = GameData.Get();
		DrawingBoard board = SuitPart("Belt", "SPDP_3");
		// The suit model's anchors, named after the shipped boxes, and the scene's list of them.
		string[] tanks = { "Tank2", "Tank3" };
		// The anchor names follow the pattern "<box name>(Anchor)", one for each tank.
		foreach (string tank in tanks) Child(board.gameObject, tank + "(Anchor)").AddComponent<StickOnPieceAnchor>();
		// The mapper's prefab list is the raw object prefab of each tank's progress item, in the
		// same order as the anchor names.
		new GameObject("Pieces").AddComponent<StickOnPieceMapper>().m_stickOnPiecePrefabs = System.Array.ConvertAll(tanks, t => data.GetProgressItem<ProgressItemCraftMaterial>(t).m_rawObjectPrefab);
		CraftingSectionController table = CraftTable(board.transform.parent.gameObject);
		table.m_kitPrefabFreeform = new GameObject("Pens");
		table.m_craftKitSpawnPoint = Child(table.gameObject, "KitSpot").transform;
		table.targetSuitCustomizer = SuitCustomizer.Instance;
		TreehouseCutBadge craft = CraftSection(level, "Craft");
		craft.m_genericCraftingCompletionSection = Section<SectionBase>(level, "ShowPiece");
		// The kit is every crafting piece on the table that is not already stuck on, so a stuck
		// tank drops out of the count.
		CraftingObj[] Kit() => System.Array.FindAll(table.GetComponentsInChildren<CraftingObj>(), p => !p.m_isCurrentlyStuckOn);

		craft.m_workingCraftableObject = data.GetProgressItem<ProgressItemSuitComponent>("Upgrade_Belt_Tank2");
		level.initialSection = craft;
		EngineHost.RunFrames(5);
		// Only the Tank2 box is offered, and it keeps exactly one anchor, the one named after it.
		CraftingObj tank2 = Assert.Single(Kit());
		Assert.Equal("Tank2", tank2.name);
		Assert.Equal("Tank2(Anchor)", Assert.Single(tank2.m_pieceAnchors).name);
		// Dropped on its anchor, it locks there (the table's collider pick, which the stand-in has not).
		tank2.transform.parent = board.transform;
		// The tank is parented under the board and flagged as stuck by hand, which is the state
		// the table's pick would leave.
		tank2.m_isCurrentlyStuckOn = true;
		level.UIButtonClicked("Finished");
		// Finished is pressed twice before the frames run. The test expects the table to be idle
		// afterwards.
		level.UIButtonClicked("Finished");
		EngineHost.RunFrames(40);
		Assert.True(table.IsIdle());

		craft.m_workingCraftableObject = data.GetProgressItem<ProgressItemSuitComponent>("Upgrade_Belt_Tank3");
		// The same craft section is triggered again, now with the Tank3 upgrade.
		level.TriggerSection(craft);
		EngineHost.RunFrames(5);
		Assert.Equal("Tank3", Assert.Single(Kit()).name);
		CraftPieceRootMarker stuck = board.GetComponentInChildren<CraftPieceRootMarker>();
		Assert.Equal("Tank2", stuck.name);
		// Reloaded as an essential piece: the table's pick won't pull it off.
		Assert.True(stuck.m_type == CraftPieceRootMarker.Type.ReloadedPiece && stuck.cantBeRemovedOnceStuck);
	}

	/// <summary>
	/// Opening the free page in the colouring book, colouring it and pressing Finished saves the
	/// page and its thumbnail and completes it, then returns through the show section.
	/// </summary>
	[Fact]
	public void ColouredPageIsSavedAndHungInTheRoom()
	{
		LevelBase level = Level<LevelBase>();
		Hero();
		new GameObject("InfoBox").AddComponent<InfoBox>();
		CraftingSectionController table = CraftTable();
		table.m_kitPrefabFreeformColouringBook = new GameObject("Crayons");
		table.m_colouringBookCaptureCamera = new GameObject("PageCam").AddComponent<Camera>();
		GameObject pages = new GameObject("Ornaments");
		// The ornament root stays inactive until every page has its card and the
		// CraftableOrnaments component is added.
		pages.SetActive(false);
		for (int i = 1; i <= 4; i++)
		{
			CraftableOrnamentWorldAttachment page = Child(pages, "Ornament_Page" + i).AddComponent<CraftableOrnamentWorldAttachment>();
			GameObject card = Drawable(page.gameObject, "Card");
			// Each card's save id is its page name, such as "Ornament_Page1", so the saved keys
			// below are built from that name.
			card.AddComponent<DrawingBoard>().saveDataID = page.name;
			page.m_realtimeRenderers = new[] { card.GetComponent<MeshRenderer>() };
		}
		pages.AddComponent<CraftableOrnaments>();
		pages.SetActive(true);
		// 500 playpoints are added before the book opens, where the page costs are shown.
		GameData.Get().AddPlaypoints(500);
		ColouringHUD book = Idle<ColouringHUD>("ColouringBook");
		// All four arrays have one slot per page and are filled with UI elements below.
		book.m_Pages = new RawImage[4];
		book.m_Locks = new Image[4];
		book.m_GemBoxes = new Image[4];
		book.m_Text = new Text[4];
		for (int i = 0; i < 4; i++)
		{
			book.m_Pages[i] = Ui<RawImage>(book.gameObject, "Page" + i);
			book.m_Locks[i] = Ui<Image>(book.gameObject, "Lock" + i);
			book.m_GemBoxes[i] = Ui<Image>(book.gameObject, "Gems" + i);
			book.m_Text[i] = Ui<Text>(book.gameObject, "Cost" + i);
		}
		TreehouseSelectColouringBookPage select = Section<TreehouseSelectColouringBookPage>(level, "PickPage");
		select.m_ColouringBookPageHUD = book;
		TreehouseCutBadge colour = CraftSection(level, "Colour");
		select.m_sectionOnSelect = colour;
		TreehouseShowOrnament show = Section<TreehouseShowOrnament>(level, "ShowPage");
		colour.m_genericOrnamentCompletionSection = show;
		show.m_sectionAfterShowOrnament = Section<SectionBase>(level, "Inside");
		level.initialSection = select;
		EngineHost.RunFrames(5);
		Assert.True(book.gameObject.activeSelf);
		// Page 0 is expected to open unlocked and page 1 to be locked.
		Assert.False(book.m_Locks[0].gameObject.activeSelf);
		Assert.True(book.m_Locks[1].gameObject.activeSelf);

		book.OpenPage(0);
		EngineHost.RunFrames(40);
		Assert.Same(colour, level.currentSection);
		Assert.False(table.IsIdle());
		level.UIButtonClicked("Finished");
		EngineHost.RunFrames(40);

		Assert.Same(show.m_sectionAfterShowOrnament, level.currentSection);
		ProgressItemCraftableOrnament page1 = GameData.Get().GetProgressItem<ProgressItemCraftableOrnament>("Ornament_Page1");
		Assert.Equal(ProgressItem.ProgressState.Completed, page1.progressState);
		// The thumbnail and the board data are saved under keys built from the page name.
		Assert.NotNull(SaveData.LoadByteArray("Ornament_Page1_selectthumb"));
		Assert.NotNull(SaveData.LoadByteArray("SDCustDB2_Ornament_Page1tl"));
		// With a default of true, the assertion passes only if false was actually stored.
		Assert.False(SaveData.GetBool("ColouringBookFound", true));
	}

	/// <summary>
	/// Tapping the blackboard opens the chalkboard section and marks the board found. Finishing
	/// saves the drawing, completes the item, hides the HUD and returns to the inside walk.
	/// </summary>
	[Fact]
	public void ChalkboardDrawingIsSavedAndTheBoardCountsAsDone()
	{
		LevelBase level = Level<LevelBase>();
		CraftingSectionController table = CraftTable();
		BlackboardHandler handler = Idle<BlackboardHandler>("Blackboard");
		handler.m_blackboardObj = Drawable(handler.gameObject, "Board");
		// The collision object has no parent, so it sits at the scene root, apart from the board.
		handler.m_readableCollisionObj = Drawable(null, "BoardCollision");
		handler.gameObject.SetActive(true);
		ProgressItemBlackboard item = new GameObject("Blackboard").AddComponent<ProgressItemBlackboard>();
		item.m_blackboardObject = handler.m_blackboardObj;
		TreeHouseChalkBoard chalk = Section<TreeHouseChalkBoard>(level, "ChalkBoard");
		chalk.m_blackboardProgressItem = item;
		chalk.m_chalkBoardHUD = new GameObject("ChalkHUD");
		chalk.tonemapObject = new GameObject("Tonemap").AddComponent<MyTonemap>();
		chalk.thoughtBubble = Bubble();
		Hero();
		Spawner();
		// The inside walk is the first section and leads to the chalkboard through
		// drawChalkBoardSection.
		TreeHouseWalkInside inside = Inside(level);
		inside.drawChalkBoardSection = chalk;
		level.initialSection = inside;
		EngineHost.RunFrames(5);
		// what a tap on the board's hotspot invokes; the tap itself needs a physics hit
		inside.Invoke("ToBlackboard", 0f);
		EngineHost.RunFrames(40);
		Assert.Same(chalk, level.currentSection);
		Assert.False(table.IsIdle());
		// With a default of false, the assertion passes only if true was stored.
		Assert.True(SaveData.GetBool("BlackboardFound", false));

		chalk.OnFinished();
		EngineHost.RunFrames(40);

		Assert.True(table.IsIdle());
		Assert.Same(inside, level.currentSection);
		// The drawing is saved under a key built from "TreehouseBlackboard", not from the progress
		// item's name.
		Assert.NotNull(SaveData.LoadByteArray("SDCustDB2_TreehouseBlackboardtl"));
		Assert.Equal("Completed", PlayerPrefs.GetString("ProgressItem_m_progressState_Blackboard"));
		Assert.False(chalk.m_chalkBoardHUD.activeSelf);
	}

	/// <summary>
	/// With help already shown, a two-item pile is played. Two thrown items reach the bin, and
	/// afterwards the walk resumes and the counts, gems and total text are checked.
	/// </summary>
	[Fact]
	public void RecyclingGameThrowsThePileIntoTheBinAndSavesTheCount()
	{
		// These stored values skip the first-play help and give the pile two items.
		SaveData.SetInt("hasPlayedGame", 1);
		SaveData.SetInt("NumberOfGarbageItems", 2);
		SaveData.SetInt("ShownRecycleHelp", 1);
		TheGame game = Game();
		// The pile is parented to the game before the level exists.
		GarbagePile pile = Pile(game.transform);
		TreehouseLevel level = (TreehouseLevel)Level<TreehouseLevel>(game);
		// Setting both bounds to one second fixes the wait before the pile appears.
		level.m_minGarbageTime = level.m_maxGarbageTime = 1f;
		HeroControlScript hero = Hero();
		hero.gameObject.AddComponent<Rigidbody>();
		HeroThrowGarbage thrower = Child(hero.gameObject, "Arm").AddComponent<HeroThrowGarbage>();
		thrower.m_holdTransform = thrower.transform;
		thrower.m_garbagePrefabs = new Garbage[3];
		for (int i = 0; i < 3; i++)
		{
			GameObject g = new GameObject("Garbage" + i);
			g.AddComponent<BoxCollider>();
			thrower.m_garbagePrefabs[i] = g.AddComponent<Garbage>();
			// 1 << i gives flag values 1, 2 and 4 for the three prefabs, each cast to a
			// RefuseColour.
			thrower.m_garbagePrefabs[i].m_refuseColour = (Garbage.RefuseColour)(1 << i);
		}
		TreeHouseWalkOutside outside = Outside(level);
		TreehouseRecycleMiniGame recycle = Section<TreehouseRecycleMiniGame>(level, "Recycle");
		recycle.m_playerPosition = new GameObject("ThrowSpot").transform;
		recycle.sectionCamera = Child(recycle.gameObject, "BinCam").AddComponent<CameraBase>();
		recycle.nextSection = outside;
		outside.miniGameSection = recycle;
		RecycleHUD hud = Idle<RecycleHUD>("RecycleHUD");
		hud.m_HUD = Child(hud.gameObject, "HUD");
		// Three segments and three number texts, one for each refuse colour.
		hud.m_Segments = new[] { Ui<Image>(hud.m_HUD, "S1").gameObject, Ui<Image>(hud.m_HUD, "S2").gameObject, Ui<Image>(hud.m_HUD, "S3").gameObject };
		hud.m_NumberText = new[] { Ui<Text>(hud.m_HUD, "N1"), Ui<Text>(hud.m_HUD, "N2"), Ui<Text>(hud.m_HUD, "N3") };
		RecycleResults results = Ui<RecycleResults>(hud.gameObject, "Results");
		results.m_numGemsText = Ui<Text>(results.gameObject, "Gems");
		results.m_bonusGemsText = Ui<Text>(results.gameObject, "Bonus");
		results.m_totalGemsText = Ui<Text>(results.gameObject, "Total");
		results.gameObject.SetActive(false);
		hud.m_RecycleTotal = Ui<RecycleTotal>(hud.gameObject, "RecycledSoFar");
		hud.m_RecycleTotal.m_totaltext = Ui<Text>(hud.m_RecycleTotal.gameObject, "Count");
		hud.m_RecycleTotal.gameObject.SetActive(false);
		hud.gameObject.SetActive(true);
		OrbManager orbs = Idle<OrbManager>("Orbs");
		// With zero pool sizes and the manager disabled, no orbs are created or updated.
		orbs.m_orbPoolSize = orbs.m_bonusPoolSize = 0;
		orbs.enabled = false;
		orbs.gameObject.SetActive(true);
		new GameObject("GemCount").AddComponent<Animator>().gameObject.AddComponent<OrbHUD>();
		BinCollision bin = new GameObject("Bin").AddComponent<BinCollision>();
		// The bin accepts all three colours, so any item sent into it counts as the right bin.
		bin.m_takesRefuse = Garbage.RefuseColour.Blue | Garbage.RefuseColour.Green | Garbage.RefuseColour.Red;
		EngineHost.RunFrames(45);
		// After 45 frames the pile is expected to be the level's current garbage and visible.
		Assert.Same(pile, level.currentGarbage);
		Assert.True(pile.gameObject.activeSelf);

		level.UIButtonClicked("GarbageButton");
		EngineHost.RunFrames(3);
		Assert.Same(recycle, level.currentSection);
		for (int i = 0; i < 2; i++)
		{
			Garbage held = thrower.GetComponentInChildren<Garbage>();
			Assert.NotNull(held);
			// An upward swipe from y = 200 to 450 is the throw, followed by a frame with no touch.
			Touches(new Vector2(600f, 200f));
			Touches(new Vector2(610f, 450f));
			Touches();
			// The bin is told directly that the held item entered its trigger, which is what a
			// physics overlap would report.
			bin.SendMessage("OnTriggerEnter", held.GetComponent<Collider>());
			EngineHost.RunFrames(25);
		}
		EngineHost.RunFrames(90);
		Assert.Same(outside, level.currentSection);
		// Both throws are counted in the running total.
		Assert.Equal(2, SaveData.GetInt("TotalNumberOfGarbageItems", 0));
		Assert.Equal(3, SaveData.GetInt("NumberOfGarbageItems", 0));
		EngineHost.RunFrames(150);
		// The gem count and the total text are checked only after a further 150 frames.
		Assert.Equal(6, GameData.Get().GetPlaypointsItem().m_numPlaypoints);
		Assert.Equal("Total recycled: 2", hud.m_RecycleTotal.m_totaltext.text);
	}

	/// <summary>
	/// When an avatar index is already saved, the avatar section moves straight to the next section
	/// without showing the screen and puts avatar 1's head, HeadB, on the hero.
	/// </summary>
	[Fact]
	public void SavedAvatarSkipsTheChoiceAndDressesTheHero()
	{
		LevelBase level = Level<LevelBase>();
		SaveData.SetInt("SelectedAvatarIdx", 1);
		GameObject hero = new GameObject("Hero");
		AvatarSelect select = AvatarScreen(level, hero);
		EngineHost.RunFrames(5);

		Assert.Same(select.nextSection, level.currentSection);
		Assert.False(select.m_AvatarSelectScreen.activeSelf);
		Assert.False(hero.transform.Find("HeadA").gameObject.activeSelf);
		Assert.True(hero.transform.Find("HeadB").gameObject.activeSelf);
	}

	/// <summary>
	/// With the helmet steps complete, the play ray material spawns. A tap from the hero's start
	/// only unlocks it, while a tap after moving close collects it at once, without changing
	/// section.
	/// </summary>
	[Fact]
	public void OtherMaterialsAreCollectedAtOnceButOnlyFromCloseBy()
	{
		LevelBase level = Level<TreehouseLevel>();
		HeroControlScript hero = Hero();
		TreeHouseWalkOutside outside = Outside(level);
		GameData data = GameData.Get();
		data.GetProgressItem<ProgressItem>("HelmetBase").progressState = ProgressItem.ProgressState.Completed;
		data.GetProgressItem<ProgressItem>("Upgrade_Helmet").progressState = ProgressItem.ProgressState.Completed;
		data.AddPlaypoints(100);
		ProgressItemCraftMaterial ray = data.GetProgressItem<ProgressItemCraftMaterial>("PlayRayBase");
		InfoBox info = InfoBox.Instance;
		// The info box is given its panel, animator and text here, so the message after collection
		// can be read back.
		info.m_InfoBox = Child(info.gameObject, "Box");
		info.m_InfoBox.AddComponent<Animator>();
		info.m_Text = Ui<Text>(info.m_InfoBox, "Text");
		EngineHost.RunFrames(5);
		// Only one RawCraftMaterial is expected, and its source item should be the play ray.
		RawCraftMaterial spawned = Object.FindObjectOfType<RawCraftMaterial>();
		Assert.Same(ray, spawned.m_sourceItem);

		outside.TapOnCraftObject(spawned);
		EngineHost.RunFrame();
		Assert.Equal(ProgressItem.ProgressState.Unlocked, ray.progressState);

		// The hero moves to z = 4.5, 0.5 units from the spawn point at z = 5.
		hero.transform.position = new Vector3(0f, 0f, 4.5f);
		outside.TapOnCraftObject(spawned);
		EngineHost.RunFrame();
		Assert.Equal(ProgressItem.ProgressState.Completed, ray.progressState);
		// The == operator is Unity's overload, so a destroyed object compares equal to null.
		Assert.True(spawned == null);
		Assert.Same(outside, level.currentSection);
		Assert.Equal("Completed", PlayerPrefs.GetString("ProgressItem_m_progressState_PlayRayBase"));
		Assert.Equal("You have materials to craft with. Go to the craft table!", info.m_Text.text);
	}

	/// <summary>
	/// Two right-bin throws score 5 by the time the 30-second round times out. A later wrong-bin
	/// throw leaves the score and the right-bin count unchanged and the game lost.
	/// </summary>
	[Fact]
	public void BinsScoreLessAsTheClockRunsAndAWrongBinLosesTheGame()
	{
		Game();
		Bubble();
		GarbagePile pile = Pile(null);
		// One frame lets the pile wake before it is reset.
		EngineHost.RunFrame();
		// The reset gives the pile three items and a time of 30 seconds, and BeginGame starts the
		// clock.
		pile.Reset(3, 30f);
		pile.BeginGame();

		pile.GarbageThrown();
		// The first item goes into the right bin right after the throw; the second follows 360
		// frames later.
		pile.GarbageEntersBin(true, Vector3.zero);
		EngineHost.RunFrames(360);
		pile.GarbageThrown();
		pile.GarbageEntersBin(true, Vector3.zero);
		EngineHost.RunFrames(600);
		Assert.True(pile.DidTimeOut());
		Assert.True(pile.IsComplete());
		Assert.Equal(5, pile.score);

		pile.GarbageThrown();
		// A wrong-bin throw leaves the score at 5 and the right-bin count at 2. After it, DidWin
		// and DidTimeOut are both false.
		pile.GarbageEntersBin(false, Vector3.zero);
		Assert.Equal(5, pile.score);
		Assert.Equal(2, pile.garbageRightBin);
		Assert.False(pile.DidWin());
		Assert.False(pile.DidTimeOut());
	}
}
