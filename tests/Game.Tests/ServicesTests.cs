/*
 * Tests of analytics sending, the progress graph and the download dialog, each run inside an
 * engine host that is reset per test, with persistent data pointed at a new temp directory. The
 * network tests start a StatsServer on a free loopback port and queue an event. They then point
 * the analyticsSend object at that address and pump frames through RunFramesUntil until the server
 * has recorded what they expect. The progress tests read and change ProgressItem states through
 * GameData. The last test wires a store component to two dialog objects by hand.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class ServicesTests
{
	/// <summary>
	/// xUnit builds a new instance for every test, so each test starts from a reset host and an
	/// empty save directory.
	/// </summary>
	public ServicesTests()
	{
		EngineHost.Reset();
		EngineHost.PersistentDataPath = Directory.CreateTempSubdirectory("services").FullName;
	}

	[Fact]
	public void EventReachesStatsServerWithChecksum()
	{
		string address = FreeAddress();
		StatsServer server = new StatsServer();
		server.Start(address);
		try
		{
			// After SendEvent an analyticsSend object can be found; its address is set before any
			// frame runs, so the first send already targets the test server.
			analyticsSend.SendEvent(analytics_events.session_first);
			UnityEngine.Object.FindObjectOfType<analyticsSend>().serverAddress = address;
			// At least 10 ms of real time passes per frame, so 300 frames give the request about
			// three seconds or more to arrive.
			RunFramesUntil(() => server.Events.Count > 0, 300);
		}
		finally { server.Stop(); }

		// Assert.Single also fails on two events, so the event must not have been sent twice.
		StatsServer.Event e = Assert.Single(server.Events);
		Assert.Equal("testapp_Google:session_first", e.Query);
		// The expected checksum is computed the same way the server's is compared: lowercase hex
		// MD5 of the UTF-8 bytes of the full request URL, address included.
		string url = address + "/incing?q=testapp_Google:session_first";
		Assert.Equal(Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(url))), e.Checksum);
	}

	static string FreeAddress()
	{
		// Port 0 lets the OS pick a free port; the listener is stopped again so the StatsServer
		// can bind the same port.
		System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		probe.Start();
		string address = "http://127.0.0.1:" + ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return address;
	}

	// runs frames, with a short real-time wait after each for the network, until done or frames have run
	internal static void RunFramesUntil(Func<bool> done, int frames)
	{
		// done is checked before every frame, so nothing runs if it already holds; hitting the
		// frame cap returns quietly and leaves the failure to the caller's asserts.
		for (int i = 0; i < frames && !done(); i++)
		{
			EngineHost.RunFrame();
			System.Threading.Thread.Sleep(10);
		}
	}

	[Fact]
	public void EventThatFailedWhileTheServerWasDownIsSentOnceItIsBack()
	{
		string address = FreeAddress();
		analyticsSend.SendEvent(analytics_events.session_first);
		UnityEngine.Object.FindObjectOfType<analyticsSend>().serverAddress = address;
		RunFramesUntil(() => false, 30); // nothing listens yet: the send fails
		StatsServer server = new StatsServer();
		server.Start(address);
		// The server only starts after the failed attempt, so the event can arrive only through a
		// later resend of the same queued event.
		try { RunFramesUntil(() => server.Events.Count > 0, 900); }
		finally { server.Stop(); }

		Assert.Equal("testapp_Google:session_first", Assert.Single(server.Events).Query);
	}

	[Fact]
	public void PauseWhileAnEventIsBeingSentKeepsItOutOfTheDumpAndSendsTheNextOne()
	{
		string address = FreeAddress();
		StatsServer server = new StatsServer();
		server.Start(address);
		try
		{
			// The save data instance is created first, so it exists when the pause writes the
			// analytics dump.
			SaveData.GetInstance();
			analyticsSend.SendEvent(analytics_events.session_first);
			UnityEngine.Object.FindObjectOfType<analyticsSend>().serverAddress = address;
			EngineHost.RunFrame(); // the send starts
			// Pausing one frame after the send started puts the pause while that request is still
			// in flight.
			EngineHost.ApplicationPause(true);
			RunFramesUntil(() => server.Events.Count > 1, 300);
		}
		finally { server.Stop(); }

		// The in-flight event still arrives, and the quit event queued by the pause follows it as
		// a second send.
		Assert.Equal(new[] { "testapp_Google:session_first", "testapp_Google:appilcation_quit" }, server.Events.Select(e => e.Query));
		// Four zero bytes are a dump whose leading Int32 count is 0: nothing is left queued, not
		// even the event that was in flight.
		Assert.Equal(new byte[4], SaveData.LoadByteArrayExplicitKey("AnalyticsDump"));
	}

	[Fact]
	public void ProgressGraphLoadsInCraftingOrderAndUnlocksFromPlaypoints()
	{
		GameData data = GameData.Get();

		string[] order = data.GetAllProgressItems<ProgressItemSuitComponent>().Select(i => i.name).ToArray();
		// The expected crafting order is the SuitUpgrade enum's declaration order, minus the None
		// entry and the paired _Both entries.
		string[] upgrades = Enum.GetNames(typeof(GameData.SuitUpgrade)).Where(n => n != "Upgrade_None" && !n.EndsWith("_Both")).ToArray();
		Assert.Equal(upgrades, order);
		Assert.Equal(ProgressItem.ProgressState.Unlocked, data.GetProgressItem<ProgressItemCraftMaterial>("HelmetBase").progressState);
		Assert.Equal(ProgressItem.ProgressState.Locked, data.GetProgressItem<ProgressItem>("PlayRayBase").progressState);

		// 100 playpoints are enough to move PlayRayBase from Locked to Unlocked.
		data.AddPlaypoints(100);
		Assert.Equal(ProgressItem.ProgressState.Unlocked, data.GetProgressItem<ProgressItem>("PlayRayBase").progressState);
	}

	[Fact]
	public void SavedProgressSurvivesReloadingTheGraph()
	{
		GameData.Get().GetProgressItem<ProgressItem>("HelmetBase").progressState = ProgressItem.ProgressState.Completed;
		// Destroying the GameData object makes the next Get build a fresh one, which has to get
		// HelmetBase's state back from what was saved.
		UnityEngine.Object.DestroyImmediate(GameData.Get().gameObject);

		Assert.Equal(ProgressItem.ProgressState.Completed, GameData.Get().GetProgressItem<ProgressItem>("HelmetBase").progressState);
	}

	[Fact]
	public void BothBootsCompleteThePairAndOpenTheRailTotem()
	{
		GameData data = GameData.Get();
		data.GetProgressItem<ProgressItem>("Upgrade_FlightBoots_Lvl1_RightOnly").progressState = ProgressItem.ProgressState.Completed;
		// Completing only the right boot leaves the _Both upgrade missing; the left one is still
		// needed.
		Assert.False(GameData.HasSuitUpgrade(GameData.SuitUpgrade.Upgrade_FlightBoots_Lvl1_Both));

		data.GetProgressItem<ProgressItem>("Upgrade_FlightBoots_Lvl1_LeftOnly").progressState = ProgressItem.ProgressState.Completed;
		Assert.True(GameData.HasSuitUpgrade(GameData.SuitUpgrade.Upgrade_FlightBoots_Lvl1_Both));
		Assert.Equal(ProgressItem.ProgressState.Unlocked, data.GetProgressItem<ProgressItem>("Unlock_MainRail1").progressState);
	}

	[Fact]
	public void RefusedObbFetchShowsTheErrorDialog()
	{
		// The store sits on an object tagged MainCamera, next to a Camera.
		GameObject cam = new GameObject("Main Camera", typeof(Camera), typeof(GooglePlayStore));
		cam.tag = "MainCamera";
		GooglePlayStore store = cam.GetComponent<GooglePlayStore>();
		store.m_downloadDialog = new GameObject("Download", typeof(DialogHandler));
		store.m_errorDialog = new GameObject("Error");
		store.m_errorDialog.SetActive(false);

		// In this host the fetch is refused, so the download dialog is hidden and the inactive
		// error dialog is shown.
		store.m_downloadDialog.GetComponent<DialogHandler>().FetchOBB();

		Assert.False(store.m_downloadDialog.activeSelf);
		Assert.True(store.m_errorDialog.activeSelf);
	}
}
