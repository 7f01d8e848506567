/*
 * Boot-chain tests that register the game's scenes, load scene 0 and drive the game only with
 * frames and taps through the host. They then check which section the level has reached, how the
 * hero is dressed, and whether any exception was logged. Dispose puts back the static flags that
 * the debug boot menu changes (test mode, the Android quality level and its override). Statics
 * outlive the test instance, so without this the next test would start in test mode or at another
 * quality level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class StartTests : IDisposable
{
	public StartTests()
	{
		EngineHost.Reset();
		EngineHost.PersistentDataPath = Directory.CreateTempSubdirectory("start").FullName;
	}

	public void Dispose()
	{
		// Static fields, so they are reset by hand after every test.
		AndroidDebugStartup.runningTestMode = false;
		QualityDetection.androidQualityLevel = QualityDetection.OurQualityLevel.Medium;
		QualityDetection.overrideAndroidQualityLevel = false;
	}

	[Fact]
	public void BootChainReachesTheTreehouseOrbitATapMovesOnToAvatarSelectAndTickDressesTheHero()
	{
		Scenes.Register();
		Application.LoadLevel(0);
		// 90 frames let the boot scenes hand over until Treehouse is loaded with the camera orbit
		// as the current section.
		EngineHost.RunFrames(90);
		Assert.Equal("Treehouse", Application.loadedLevelName);
		LevelBase level = Singleton<TheGame>.Instance.level;
		Assert.IsType<TreeHouseCameraOrbitScene>(level.currentSection);

		HostInput.Tap(new Vector2(400, 300));
		EngineHost.RunFrames(60);
		Assert.IsType<AvatarSelect>(level.currentSection);

		GameObject.Find("Tick").GetComponent<UIButtonForwarder>().ButtonClick();
		EngineHost.RunFrames(60);
		Transform hero = Singleton<TheGame>.Instance.hero.transform;
		Assert.True(hero.Find("HeadFemale").gameObject.activeSelf);
		Assert.False(hero.Find("HeadMale").gameObject.activeSelf);
	}

	[Fact]
	public void ReturningPlayersTreehouseRunsPastTheGarbageTimerWithoutAnException()
	{
		// Both prefs mark a returning player with avatar 0 chosen, so the tap leads into the
		// garden rather than avatar select.
		PlayerPrefs.SetInt("hasPlayedGame", 1);
		PlayerPrefs.SetInt("SelectedAvatarIdx", 0);
		var exceptions = new List<string>();
		// Only exception-type log entries are kept, so the final Assert.Empty fails on any
		// exception thrown during the 2300 frames.
		Application.RegisterLogCallback((text, stack, type) => { if (type == LogType.Exception) exceptions.Add(text); });
		Scenes.Register();
		Application.LoadLevel(0);
		EngineHost.RunFrames(90);
		HostInput.Tap(new Vector2(400, 300));
		EngineHost.RunFrames(2300);

		TreehouseLevel level = (TreehouseLevel)Singleton<TheGame>.Instance.level;
		Assert.IsType<TreeHouseWalkOutside>(level.currentSection);
		Assert.Empty(exceptions);
		Assert.NotNull(level.currentGarbage);
	}

	[Fact]
	public void DebugBootMenuCyclesTheQualityAndItsTestButtonPlaysTheFirstRunAndCompletesTheSuit()
	{
		// With true, scene 0 shows the debug boot menu; its buttons are hit by screen position.
		Scenes.Register(true);
		Application.LoadLevel(0);
		EngineHost.RunFrames(2);
		HostInput.Tap(new Vector2(100, 500)); // the quality button, top left
		// One tap on the quality button leaves the level at Medium.
		Assert.Equal(QualityDetection.OurQualityLevel.Medium, QualityDetection.androidQualityLevel);
		HostInput.Tap(new Vector2(640, 360)); // TEST, in the middle
		// The tap sets the flag at once, before any further frame runs.
		Assert.True(AndroidDebugStartup.runningTestMode);

		// Test mode taps the orbit and ticks the avatar itself, then completes every suit upgrade.
		EngineHost.RunFrames(780);
		Assert.IsType<TreeHouseWalkOutside>(Singleton<TheGame>.Instance.level.currentSection);
		Assert.All(GameData.Get().GetAllProgressItems<ProgressItemSuitComponent>(), upgrade => Assert.Equal(ProgressItem.ProgressState.Completed, upgrade.progressState));
	}
}
