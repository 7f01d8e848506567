using System.IO;
using UnityEngine;

public class StartTests
{
	public StartTests()
	{
		EngineHost.Reset();
		EngineHost.PersistentDataPath = Directory.CreateTempSubdirectory("start").FullName;
	}

	[Fact]
	public void BootChainReachesTheTreehouseOrbitAndATapMovesOnToAvatarSelect()
	{
		Scenes.Register();
		Application.LoadLevel(0);
		EngineHost.RunFrames(90);
		Assert.Equal("Treehouse", Application.loadedLevelName);
		LevelBase level = Singleton<TheGame>.Instance.level;
		Assert.IsType<TreeHouseCameraOrbitScene>(level.currentSection);

		EngineHost.SetTouches(new Touch { fingerId = 0, position = new Vector2(400, 300), phase = TouchPhase.Began });
		EngineHost.RunFrame();
		EngineHost.SetTouches(new Touch { fingerId = 0, position = new Vector2(400, 300), phase = TouchPhase.Ended });
		EngineHost.RunFrame();
		EngineHost.SetTouches();
		EngineHost.RunFrames(60);
		Assert.IsType<AvatarSelect>(level.currentSection);
	}
}
