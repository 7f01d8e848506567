using UnityEngine;

/// <summary>The host's touch input, as the Player feeds it from its command line.</summary>
static class HostInput
{
	/// <summary>A finger down at a point for one frame and lifted on the next.</summary>
	public static void Tap(Vector2 at)
	{
		EngineHost.SetTouches(new Touch { fingerId = 0, position = at, phase = TouchPhase.Began });
		EngineHost.RunFrame();
		EngineHost.SetTouches(new Touch { fingerId = 0, position = at, phase = TouchPhase.Ended });
		EngineHost.RunFrame();
		EngineHost.SetTouches();
	}
}
