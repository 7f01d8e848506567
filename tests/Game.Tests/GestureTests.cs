/*
 * Drives a level's skippable intro section with two taps a couple of pixels apart. It checks that
 * the camera fades out and the section ends.
 */
using System.IO;
using UnityEngine;

public class GestureTests
{
	public GestureTests()
	{
		EngineHost.Reset();
		EngineHost.PersistentDataPath = Directory.CreateTempSubdirectory("gesture").FullName;
	}

	/// <summary>
	/// The finger is down for two frames, then there are no touches for two frames. No Ended phase
	/// is sent, unlike HostInput.Tap.
	/// </summary>
	static void Tap(Vector2 at)
	{
		EngineHost.SetTouches(new Touch { fingerId = 0, position = at, phase = TouchPhase.Began });
		EngineHost.RunFrames(2);
		EngineHost.SetTouches();
		EngineHost.RunFrames(2);
	}

	[Fact]
	public void DoubleTapOnTheScreenSkipsTheLevelsSkippableSection()
	{
		CameraManager cameras = new GameObject("Cameras").AddComponent<CameraManager>();
		LevelBase level = new GameObject("Level").AddComponent<LevelBase>();
		GameObject intro = new GameObject("Intro");
		intro.transform.parent = level.transform;
		intro.AddComponent<Animator>();
		SectionAnimationBase section = intro.AddComponent<SectionAnimationBase>();
		section.HideGameHero = false;
		section.m_skippable = true;
		section.stateData = new SectionStateDatum[0];
		level.initialSection = section;
		EngineHost.RunFrames(3);
		Assert.Same(section, level.currentSection);
		Assert.True(section.IsSectionActive());

		Tap(new Vector2(200f, 300f));
		// A single tap leaves the fade at 0.
		Assert.Equal(0f, cameras.GetFadeLevel());

		Tap(new Vector2(202f, 301f));
		EngineHost.RunFrames(60);
		Assert.Equal(1f, cameras.GetFadeLevel());
		Assert.Null(level.currentSection);
	}
}
