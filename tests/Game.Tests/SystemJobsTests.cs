/*
 * Integration tests that drive game components through a simulated engine host. Each test
 * registers named scenes whose build callbacks create objects, loads scene index 0, advances
 * frames, then checks scene names, static settings, save files or console output. The constructor
 * resets the host and points persistent data at a fresh temp directory. Dispose writes back the
 * screen and system values captured by the field initializers and resets the quality and downsize
 * statics, so changes made in one test don't carry into the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

public class SystemJobsTests : IDisposable
{
	/// <summary>
	/// Field initializers run before the constructor body, so these values are read before
	/// EngineHost.Reset and restored in Dispose.
	/// </summary>
	readonly int m_width = Screen.width, m_height = Screen.height, m_sleep = Screen.sleepTimeout, m_fps = Application.targetFrameRate, m_memory = SystemInfo.systemMemorySize;
	readonly DeviceType m_device = SystemInfo.deviceType;
	/// <summary>
	/// Scene names in build order, appended by the wrapper that Scene registers; tests compare it
	/// to prove which registered scenes were built and which were skipped.
	/// </summary>
	readonly List<string> m_built = new List<string>();

	public SystemJobsTests()
	{
		EngineHost.Reset();
		// A new empty directory per test, so save files and PlayerPrefs.json written by one test
		// are never read by another.
		EngineHost.PersistentDataPath = Directory.CreateTempSubdirectory("systemjobs").FullName;
		// The slot prefix is static; the save-file test sets it to "SLOT2_", so it is cleared here
		// and again in Dispose.
		SaveData.m_SaveSlot = "";
	}

	public void Dispose()
	{
		EngineHost.Reset();
		Screen.width = m_width; Screen.height = m_height; Screen.sleepTimeout = m_sleep; Application.targetFrameRate = m_fps;
		SystemInfo.systemMemorySize = m_memory; SystemInfo.deviceType = m_device;
		// These statics are set to fixed values rather than captured ones; the boot tests change
		// them through QualityDetection.
		QualityDetection.useLowMemLevels = false; QualityDetection.enableIntroVideo = QualityDetection.postSupported = QualityDetection.enableAdvancedParticles = true; QualityDetection.numAudioVoices = 48;
		DrawingBoard.drawingRezDownsize = 1; TestMovePortal.backBufferDownsize = 1;
		SaveData.m_SaveSlot = "";
	}

	/// <summary>
	/// As the tests use it, registration order gives the build index: Start loads index 0, the
	/// first scene registered, and LoadLevel(1) loads the second.
	/// </summary>
	void Scene(string name, Action build = null) => EngineHost.RegisterScene(name, () => { m_built.Add(name); build?.Invoke(); });

	static T Make<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

	/// <summary>
	/// Loads the first registered scene, then advances the given number of frames so Awake, Start
	/// and Update work has run.
	/// </summary>
	static void Start(int frames = 1)
	{
		Application.LoadLevel(0);
		EngineHost.RunFrames(frames);
	}

	/// <summary>
	/// Captures everything written to Console during run; the finally block puts the old writer
	/// back even if run throws.
	/// </summary>
	static string Logged(Action run)
	{
		StringWriter log = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(log);
		try { run(); }
		finally { Console.SetOut(console); }
		return log.ToString();
	}

	/// <summary>
	/// Sets device type and memory before the Boot scene builds QualityDetection, on a 2560x1440
	/// screen.
	/// </summary>
	static void Boot(DeviceType device, int memoryMB)
	{
		SystemInfo.deviceType = device;
		SystemInfo.systemMemorySize = memoryMB;
		Screen.width = 2560; Screen.height = 1440;
	}

	void BootScenes()
	{
		Scene("Boot", () => { GameObject go = new GameObject("Boot"); go.AddComponent<DelayedLoadNextScene>(); go.AddComponent<QualityDetection>(); });
		Scene("Intro");
	}

	[Fact]
	public void QualityDetectionSetsALowProfileOnASmallHandheldThenTheNextSceneLoads()
	{
		// 1024 MB handheld takes the low profile: 30 fps, no intro video, and the width drops to
		// 1440 with height kept at 16:9, 1440 × 1440 / 2560 = 810.
		Boot(DeviceType.Handheld, 1024);
		BootScenes();
		Start(9);
		// After nine frames DelayedLoadNextScene has not switched yet; the tenth frame loads
		// Intro.
		Assert.Equal("Boot", Application.loadedLevelName);
		EngineHost.RunFrame();
		Assert.Equal("Intro", Application.loadedLevelName);
		Assert.True(QualityDetection.useLowMemLevels);
		Assert.False(QualityDetection.enableIntroVideo);
		Assert.Equal(30, Application.targetFrameRate);
		Assert.Equal((1440, 810), (Screen.width, Screen.height));
		Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
	}

	[Fact]
	public void HandheldWith1100MBKeepsTheFullProfile()
	{
		// 1100 MB on the same device keeps the full profile, so the low-memory cutoff lies between
		// 1024 and 1100 MB.
		Boot(DeviceType.Handheld, 1100);
		BootScenes();
		Start(10);
		Assert.Equal("Intro", Application.loadedLevelName);
		Assert.False(QualityDetection.useLowMemLevels);
		Assert.True(QualityDetection.enableIntroVideo);
		Assert.Equal(m_fps, Application.targetFrameRate);
	}

	void IntroScenes()
	{
		Scene("Intro", () => Make<IntroSplashAndVideo>("Intro"));
		Scene("Treehouse");
	}

	[Fact]
	public void ReturningPlayerSkipsTheIntroMovieThenTheTreehouseLoads()
	{
		// With no slot chosen the key is the bare "hasPlayedGame", so the flag is found and the
		// movie is not played.
		PlayerPrefs.SetInt("hasPlayedGame", 1);
		IntroScenes();
		string log = Logged(() => Start(2));
		Assert.DoesNotContain("intro.mp4", log);
		Assert.Equal("Treehouse", Application.loadedLevelName);
	}

	[Fact]
	public void IntroReadsHasPlayedFromTheChosenSaveSlot()
	{
		// With slot 3 the intro reads "SLOT3_hasPlayedGame", which is unset, so the bare flag set
		// below is ignored and intro.mp4 plays.
		PlayerPrefs.SetInt("SaveDataSlot", 3);
		PlayerPrefs.SetInt("hasPlayedGame", 1);
		IntroScenes();
		string log = Logged(() => Start(2));
		Assert.Contains("intro.mp4", log);
		Assert.Equal("SLOT3_hasPlayedGame", SaveData.GetKey("hasPlayedGame"));
		Assert.Equal("Treehouse", Application.loadedLevelName);
	}

	[Fact]
	public void SectionEndGoesThroughTheInterstitialLoaderToTheNextScene()
	{
		SectionBase section = null;
		Scene("Treehouse", () =>
		{
			Make<CameraManager>("Cameras");
			Make<LevelLoad>("LevelLoad");
			section = Make<SectionBase>("Section");
			section.nextUnityScene = LevelLoad.KnownScenes.ArenaCrashSite;
		});
		Scene("ArenaAndCutscenes");
		Scene("InterstitialLoader", () => { Make<LevelLoad>("LevelLoad"); Make<InterstitialSceneLoader>("Loader"); });
		Scene("Arena_Crash_Site", () => new GameObject("ArenaRoot"));
		Start();
		// Set before the scene change so the final assertion shows the value reached
		// PlayerPrefs.json on disk during the switch.
		SaveData.SetInt("Gems", 3);
		section.FadeAndLoadUnityScene();
		// At most 200 frames; the loop stops as soon as the target scene is loaded.
		for (int i = 0; i < 200 && Application.loadedLevelName != "Arena_Crash_Site"; i++) EngineHost.RunFrame();
		// ArenaAndCutscenes is registered but never built: the section goes through
		// InterstitialLoader straight to Arena_Crash_Site.
		Assert.Equal(new[] { "Treehouse", "InterstitialLoader", "Arena_Crash_Site" }, m_built);
		Assert.NotNull(GameObject.Find("ArenaRoot"));
		Assert.Equal(LevelLoad.KnownScenes.ArenaCrashSite, GameGlobals.Get().m_nextScene);
		Assert.Contains("Gems", File.ReadAllText(Path.Combine(EngineHost.PersistentDataPath, "PlayerPrefs.json")));
	}

	[Fact]
	public void SecondPreloadStartsOnceTheFirstHasLoadedAndIsTheSceneSwitchedTo()
	{
		LevelLoad load = null;
		Scene("Treehouse", () => load = Make<LevelLoad>("LevelLoad"));
		Scene("Arena_Crash_Site");
		Scene("MainRail1", () => new GameObject("RailRoot"));
		Start();
		load.PreloadSceneAsynchronously(LevelLoad.KnownScenes.ArenaCrashSite);
		// Requested while the first preload is still pending; the loader takes it up only after
		// the first one has loaded.
		load.PreloadSceneAsynchronously(LevelLoad.KnownScenes.MainRail1);
		EngineHost.RunFrames(5);
		// Read by reflection because the field is private; after five frames it names the second
		// scene, yet Treehouse is still the loaded level.
		Assert.Equal(LevelLoad.KnownScenes.MainRail1, typeof(LevelLoad).GetField("m_sceneToAsyncLoad", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(load));
		Assert.Equal("Treehouse", Application.loadedLevelName);
		load.SwitchScene(LevelLoad.KnownScenes.MainRail1, false);
		EngineHost.RunFrames(3);
		Assert.Equal("MainRail1", Application.loadedLevelName);
		// Arena_Crash_Site was preloaded but never switched to, so it was never built.
		Assert.Equal(new[] { "Treehouse", "MainRail1" }, m_built);
	}

	[Fact]
	public void OverlaySceneLoaderAddsTheHudScenesOnTopOfTheLevel()
	{
		// "Missing" is not registered: loading it logs an error naming it, and HUD and Menus still
		// load on top of Level.
		Scene("Level", () => Make<OverlaySceneLoader>("Overlay").m_sceneNames = new[] { "HUD", "Missing", "Menus" });
		Scene("HUD", () => new GameObject("HUDRoot"));
		Scene("Menus", () => new GameObject("MenusRoot"));
		Assert.Contains("Level 'Missing'", Logged(() => Start(2)));
		Assert.Equal("Level", Application.loadedLevelName);
		Assert.Equal(new[] { "Level", "HUD", "Menus" }, m_built);
		Assert.NotNull(GameObject.Find("Overlay"));
		Assert.NotNull(GameObject.Find("HUDRoot"));
		Assert.NotNull(GameObject.Find("MenusRoot"));
	}

	/// <summary>
	/// Reads the dump as consecutive 4-byte ints and drops any trailing bytes under four; in these
	/// tests it holds the count 1 followed by one event id.
	/// </summary>
	static int[] Dump()
	{
		byte[] bytes = SaveData.LoadByteArrayExplicitKey("AnalyticsDump");
		return Enumerable.Range(0, bytes.Length / 4).Select(i => BitConverter.ToInt32(bytes, i * 4)).ToArray();
	}

	[Fact]
	public void PauseSavesAndWritesTheQueuedAnalyticsToTheDump()
	{
		SaveData.GetInstance();
		SaveData.SetInt("Gems", 4);
		analyticsSend.SendEvent(analytics_events.session_first);
		EngineHost.ApplicationPause(true);
		// Reset between the event and the checks shows the saved value and the dump survive in
		// stored form, not only in memory.
		EngineHost.Reset();
		Assert.Equal(4, PlayerPrefs.GetInt("Gems"));
		Assert.Equal(new[] { 1, (int)analytics_events.session_first }, Dump());
	}

	[Fact]
	public void QuitQueuesTheQuitEventBeforeFlushing()
	{
		SaveData.GetInstance();
		EngineHost.ApplicationQuit();
		EngineHost.Reset();
		Assert.Equal(new[] { 1, (int)analytics_events.appilcation_quit }, Dump());
	}

	[Fact]
	public void ScrambledSaveFileRoundTripsAndATamperedOneLoadsAsNull()
	{
		// 40 bytes holding 0 to 39.
		byte[] data = Enumerable.Range(0, 40).Select(i => (byte)i).ToArray();
		SaveData.m_SaveSlot = "SLOT2_";
		// A copy is passed so data keeps the expected bytes whatever SaveByteArray does to its
		// argument.
		SaveData.SaveByteArray((byte[])data.Clone(), "Drawing");
		Assert.Equal(data, SaveData.LoadByteArray("Drawing"));
		// The explicit-key load skips the "SLOT2_" prefix, so nothing is found under the bare
		// name.
		Assert.Null(SaveData.LoadByteArrayExplicitKey("Drawing"));
		string file = Directory.GetFiles(EngineHost.PersistentDataPath, "*.sav").Single();
		byte[] raw = File.ReadAllBytes(file);
		// Flipping one bit of byte 5 in the only .sav file makes the load return null instead of
		// altered bytes.
		raw[5] ^= 1;
		File.WriteAllBytes(file, raw);
		Assert.Null(SaveData.LoadByteArray("Drawing"));
	}

	[Fact]
	public void SavedMeshLoadsBackWithEachSubMeshsTriangles()
	{
		// Two submeshes sharing vertices 1 and 2, so each submesh's triangle list must be saved
		// apart.
		Mesh mesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.right, Vector3.up, Vector3.one }, subMeshCount = 2 };
		mesh.SetTriangles(new[] { 0, 1, 2 }, 0);
		mesh.SetTriangles(new[] { 1, 3, 2 }, 1);
		SaveData.SaveMesh(mesh, "Helmet");
		Mesh loaded = SaveData.LoadMesh("Helmet");
		Assert.Equal(2, loaded.subMeshCount);
		Assert.Equal(new[] { 0, 1, 2 }, loaded.GetTriangles(0));
		Assert.Equal(new[] { 1, 3, 2 }, loaded.GetTriangles(1));
	}

	[Fact]
	public void BackKeyPausesThroughTheOverlayAfterASceneChange()
	{
		GauntletOverlay overlay = null;
		Scene("Boot", () => Make<AndroidBackButtonBehaviour>("BackButton"));
		Scene("Level", () =>
		{
			Camera camera = Make<Camera>("Camera");
			Make<CameraManager>("Cameras").theCamera = camera;
			Make<SoundEffectManager>("Sound");
			HUDSettings hud = Make<HUDSettings>("HUD");
			hud.enabled = false;
			hud.m_MainHUD = new GameObject("MainHUD");
			hud.m_TreehouseUnlockedButton = new GameObject("Unlocked");
			overlay = Make<GauntletOverlay>("Overlay");
			overlay.m_camera = Make<Camera>("WristView");
			overlay.m_Reticule = new GameObject("Reticule");
			overlay.m_PauseButton = new GameObject("Pause");
			overlay.m_HUDbuttons = Make<RectTransform>("Buttons").gameObject;
			GauntletButtons buttons = overlay.m_HUDbuttons.AddComponent<GauntletButtons>();
			buttons.m_ResumeButton = new GameObject("Resume");
			buttons.m_Plus = new GameObject("Plus");
			buttons.m_UnlockedTotal = new GameObject("Total");
		});
		Start(2);
		// With no pause overlay in the scene the key sends the app to the background.
		EngineHost.SetKey(KeyCode.Escape, true);
		Assert.DoesNotContain("Exception", Logged(EngineHost.RunFrame));
		EngineHost.SetKey(KeyCode.Escape, false);
		// Loads Level; the back-button object from Boot must survive the scene change.
		Application.LoadLevel(1);
		EngineHost.RunFrames(2);
		Assert.NotNull(GameObject.Find("BackButton"));
		EngineHost.SetKey(KeyCode.Escape, true);
		EngineHost.RunFrame();
		// With the overlay present the key pauses the game and hands sleep back to the system
		// setting.
		Assert.True(TimingManager.IsPaused);
		Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);
	}

	[Fact]
	public void DevCamerasFlyOnTheKeysAndTurnWithTheMouseUntilEscapeTurnsMouseLookOff()
	{
		DesktopFlyCam fly = null;
		MouseLook look = null;
		Scene("Level", () =>
		{
			fly = Make<DesktopFlyCam>("FlyCam");
			look = Make<MouseLookToggle>("Look").gameObject.AddComponent<MouseLook>();
		});
		Start();
		EngineHost.SetKey(KeyCode.W, true);
		EngineHost.SetKey(KeyCode.RightArrow, true);
		EngineHost.RunFrames(30);
		// Exact equality after 30 frames: the right arrow moves along x to 2 and W along z to 3.
		Assert.True(fly.transform.position == new Vector3(2f, 0f, 3f));
		EngineHost.SetKey(KeyCode.W, false);
		EngineHost.SetKey(KeyCode.RightArrow, false);

		// A mouse move of 10 turns the fly cam 10 degrees and the mouse-look object 15.
		EngineHost.SetMouse(new Vector3(10f, 0f, 0f));
		EngineHost.RunFrame();
		Assert.Equal(10f, fly.transform.eulerAngles.y, 3);
		Assert.Equal(15f, look.transform.localEulerAngles.y, 3);

		// Escape turns mouse look off: the fly cam still follows the mouse to 20 degrees, while
		// the mouse-look object stays at 15.
		EngineHost.SetKey(KeyCode.Escape, true);
		EngineHost.SetMouse(new Vector3(20f, 0f, 0f));
		EngineHost.RunFrame();
		Assert.Equal(20f, fly.transform.eulerAngles.y, 3);
		Assert.Equal(15f, look.transform.localEulerAngles.y, 3);
	}

	[Fact]
	public void DebugOverlaysSnapshotMeshMemoryAndClearTheShownExceptionsOnATap()
	{
		SnapshotResidentTextures snapshot = null;
		GUIText console = null;
		Scene("Level", () =>
		{
			GameObject prop = new GameObject("Prop");
			prop.AddComponent<MeshRenderer>();
			// A mesh of 10000 vertices gives the snapshot a nonzero size to report for Prop.
			prop.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new Vector3[10000] };
			snapshot = Make<SnapshotResidentTextures>("Snapshot");
			snapshot.m_reportRoots = new[] { prop };
			console = Make<PipeConsoleToText>("Console").GetComponent<GUIText>();
		});
		Start();
		HostInput.Tap(new Vector2(100f, Screen.height - 110f)); // Snapshot, at the top left
		// The report is private, so it is read by reflection.
		string report = (string)typeof(SnapshotResidentTextures).GetField("m_texString", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(snapshot);
		Assert.StartsWith("Prop stm=0.11 ", report);

		// A logged exception enables the console text; the tap below clears the text and disables
		// it again.
		Debug.LogException(new InvalidOperationException("shown"));
		Assert.True(console.enabled);
		HostInput.Tap(new Vector2(400f, Screen.height - 50f)); // Clear log, along the top
		Assert.False(console.enabled);
		Assert.Equal("", console.text);
	}

	[Theory]
	[InlineData("1.1", true)]
	[InlineData("1.0", false)]
	public void VersionCheckShowsTheNewVersionMessageOnlyForAnotherStoreVersion(string storeVersion, bool shown)
	{
		// the store lookup is answered by a local listener, set as the system proxy
		TcpListener store = new TcpListener(IPAddress.Loopback, 0);
		store.Start();
		string asked = null;
		// Serves one request: keeps the request line, skips headers up to the blank line, then
		// answers with JSON whose description holds escaped double quotes.
		Task.Run(() =>
		{
			using TcpClient client = store.AcceptTcpClient();
			NetworkStream stream = client.GetStream();
			StreamReader request = new StreamReader(stream);
			asked = request.ReadLine();
			while (request.ReadLine() != "") { }
			byte[] body = Encoding.UTF8.GetBytes("{\"resultCount\":1,\"results\":[{\"description\":\"More \\\"suits\\\"\",\"version\":\"" + storeVersion + "\"}]}");
			stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
			stream.Write(body);
		});
		EngineHost.InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		VersionCheck check = null;
		Scene("Treehouse", () =>
		{
			check = Make<VersionCheck>("VersionCheck");
			check.NewVersionMessage = new GameObject("NewVersion");
			check.NewVersionMessage.AddComponent<MeshRenderer>().enabled = false;
		});
		IWebProxy proxy = HttpClient.DefaultProxy;
		// Sends the app's HTTP requests to the listener; the previous proxy is put back in the
		// finally block.
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)store.LocalEndpoint).Port, true);
		try
		{
			Start(200);
			// Waits up to 500 more frames for the lookup to fill StoreVersion.
			ServicesTests.RunFramesUntil(() => check.StoreVersion != "", 500);
		}
		finally
		{
			HttpClient.DefaultProxy = proxy;
			store.Stop();
		}

		// Through a proxy the request line carries the absolute URI, so the full lookup address
		// can be checked.
		Assert.Equal("GET http://itunes.apple.com/fi/lookup?bundleId=" + Revision.BundleIdentifer + " HTTP/1.1", asked);
		Assert.Equal(storeVersion, check.StoreVersion);
		// The double quotes in the store description come back as single quotes.
		Assert.Equal("More 'suits'", check.ReleaseDescription);
		// Of the two cases, only store version 1.1 makes the new-version message visible.
		Assert.Equal(shown, check.NewVersionMessage.GetComponent<Renderer>().enabled);
	}

	[Fact]
	public void ResolutionSwitcherSetsItsSizeWhileEnabledAndRestoresTheOldOneWhenDisabled()
	{
		// Starting size, which the switcher must restore once it is disabled.
		Screen.width = 1280; Screen.height = 720;
		SwitchScreenResolutionOnEnable switcher = null;
		Scene("Level", () => { switcher = Make<SwitchScreenResolutionOnEnable>("Resolution"); switcher.m_width = 1024; switcher.m_height = 576; });
		Start();
		Assert.Equal((1024, 576), (Screen.width, Screen.height));
		switcher.enabled = false;
		Assert.Equal((1280, 720), (Screen.width, Screen.height));
	}

	[Fact]
	public void SleepSettingsKeepsTheScreenAwakeFromTheStartOfItsScene()
	{
		// Starts from the system setting so the assertion shows SleepSettings changed it when its
		// scene loaded.
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		Scene("Level", () => Make<SleepSettings>("Sleep"));
		Start();
		Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
	}
}
