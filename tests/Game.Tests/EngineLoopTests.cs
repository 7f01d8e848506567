/*
 * Checks how the scene loader counts frames. StartWithLoader registers two scenes, loads index 0
 * and runs one frame. After that the loader stays in First until enough unblocked frames have
 * passed.
 */
using System.IO;
using UnityEngine;

public class EngineLoopTests
{
	public EngineLoopTests()
	{
		EngineHost.Reset();
		EngineHost.PersistentDataPath = Directory.CreateTempSubdirectory("engineloop").FullName;
	}

	static DelayedLoadNextScene StartWithLoader()
	{
		DelayedLoadNextScene loader = null;
		EngineHost.RegisterScene("First", () => loader = new GameObject("Loader").AddComponent<DelayedLoadNextScene>());
		EngineHost.RegisterScene("Second", () => new GameObject("SecondRoot"));
		Application.LoadLevel(0);
		EngineHost.RunFrame();
		return loader;
	}

	[Fact]
	public void DelayedLoadNextSceneLoadsTheNextSceneAfterSixFreeFrames()
	{
		StartWithLoader();
		// Five more frames keep First loaded. The sixth switches to Second and removes Loader.
		EngineHost.RunFrames(5);
		Assert.Equal("First", Application.loadedLevelName);
		EngineHost.RunFrame();
		Assert.Equal("Second", Application.loadedLevelName);
		Assert.Null(GameObject.Find("Loader"));
		Assert.NotNull(GameObject.Find("SecondRoot"));
	}

	[Fact]
	public void ABlockerHoldsTheLoadAndOneUnblockFreesATwiceBlockedId()
	{
		DelayedLoadNextScene loader = StartWithLoader();
		loader.BlockSceneLoading("fade");
		loader.BlockSceneLoading("fade");
		EngineHost.RunFrames(20);
		loader.UnblockSceneLoading("fade");
		// A double block on one id is lifted by a single unblock. Six frames after the unblock
		// First is still loaded, and the seventh loads Second.
		EngineHost.RunFrames(6);
		Assert.Equal("First", Application.loadedLevelName);
		EngineHost.RunFrame();
		Assert.Equal("Second", Application.loadedLevelName);
	}
}
