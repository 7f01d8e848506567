// The game's scenes in build order, each with the root objects it holds at its start: only those
// whose components the game does not create itself, with fields set only where the code reads them.
using System;
using UnityEngine;

static class Scenes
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

	/// <summary>The objects every gameplay scene holds: TheGame, LevelLoad, save data, cameras and audio.</summary>
	static TheGame GameWide()
	{
		TheGame game = New<TheGame>("TheGame");
		New<LevelLoad>("LevelLoad");
		New<SaveDataInit>("SaveDataInit");
		CameraManager cameras = New<CameraManager>("CameraManager");
		GameObject main = new GameObject("Main Camera");
		main.tag = "MainCamera";
		main.transform.parent = cameras.transform;
		cameras.theCamera = main.AddComponent<Camera>();
		New<MusicManager>("MusicManager");
		New<SoundEffectManager>("SoundEffectManager");
		return game;
	}

	static void Treehouse()
	{
		TheGame game = GameWide();
		TreehouseLevel level = New<TreehouseLevel>("TreehouseLevel");
		game.level = level;
		TreeHouseStart start = Section<TreeHouseStart>(level, "TreeHouseStart");
		level.initialSection = start;
		TreeHouseCameraOrbitScene orbit = Section<TreeHouseCameraOrbitScene>(level, "TreeHouseCameraOrbitScene");
		start.sectionOnFirstRun = orbit;
		TreeHouseWalkOutside outside = Section<TreeHouseWalkOutside>(level, "TreeHouseWalkOutside");
		orbit.nextSection = outside;
	}

	static T New<T>(string name) where T : Component
	{
		return new GameObject(name).AddComponent<T>();
	}

	static T Section<T>(LevelBase level, string name) where T : SectionBase
	{
		T section = New<T>(name);
		section.transform.parent = level.transform;
		return section;
	}
}
