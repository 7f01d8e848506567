using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class StartTests
{
	public StartTests()
	{
		EngineHost.Reset();
		EngineHost.PersistentDataPath = Directory.CreateTempSubdirectory("start").FullName;
	}

	static void Tap()
	{
		EngineHost.SetTouches(new Touch { fingerId = 0, position = new Vector2(400, 300), phase = TouchPhase.Began });
		EngineHost.RunFrame();
		EngineHost.SetTouches(new Touch { fingerId = 0, position = new Vector2(400, 300), phase = TouchPhase.Ended });
		EngineHost.RunFrame();
		EngineHost.SetTouches();
	}

	[Fact]
	public void BootChainReachesTheTreehouseOrbitATapMovesOnToAvatarSelectAndTickDressesTheHero()
	{
		Scenes.Register();
		Application.LoadLevel(0);
		EngineHost.RunFrames(90);
		Assert.Equal("Treehouse", Application.loadedLevelName);
		LevelBase level = Singleton<TheGame>.Instance.level;
		Assert.IsType<TreeHouseCameraOrbitScene>(level.currentSection);

		Tap();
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
		PlayerPrefs.SetInt("hasPlayedGame", 1);
		PlayerPrefs.SetInt("SelectedAvatarIdx", 0);
		var exceptions = new List<string>();
		Application.RegisterLogCallback((text, stack, type) => { if (type == LogType.Exception) exceptions.Add(text); });
		Scenes.Register();
		Application.LoadLevel(0);
		EngineHost.RunFrames(90);
		Tap();
		EngineHost.RunFrames(2300);

		TreehouseLevel level = (TreehouseLevel)Singleton<TheGame>.Instance.level;
		Assert.IsType<TreeHouseWalkOutside>(level.currentSection);
		Assert.Empty(exceptions);
		Assert.NotNull(level.currentGarbage);
	}
}
