// The start: does the engine player's part and no more. It registers the game's scenes in build
// order, loads the first one, runs frames with the touches given on the command line, and prints
// the game's log and where it ends.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Program
{
	const string Usage = "usage: Player [--debug-build] [--frames N] [--data DIR] [--tap FRAME:X,Y] [--drag FRAME:X,Y:X,Y[:FRAMES]] [--click FRAME:BUTTONID]";

	public static int Main(string[] args)
	{
		int frames = 300;
		string data = Path.Combine(Environment.CurrentDirectory, "PlayerData");
		var input = new Dictionary<int, List<Touch>>();
		var clicks = new Dictionary<int, string>();
		bool debugBuild = false;
		for (int i = 0; i < args.Length; i++)
		{
			string a = args[i];
			if (a == "--debug-build") { debugBuild = true; continue; }
			string v = i + 1 < args.Length ? args[++i] : null;
			if (v == null) { Console.Error.WriteLine(Usage); return 2; }
			if (a == "--frames") frames = int.Parse(v);
			else if (a == "--data") data = v;
			else if (a == "--tap") AddDrag(input, v + ":" + v.Substring(v.IndexOf(':') + 1) + ":1");
			else if (a == "--drag") AddDrag(input, v);
			else if (a == "--click") clicks[int.Parse(v.Split(':')[0])] = v.Split(':')[1];
			else { Console.Error.WriteLine(Usage); return 2; }
		}

		EngineHost.Reset();
		EngineHost.PersistentDataPath = data;
		Scenes.Register(debugBuild);
		Application.LoadLevel(0);
		string scene = null, section = null;
		for (int frame = 0; frame < frames && !EngineHost.QuitRequested; frame++)
		{
			List<Touch> touches;
			EngineHost.SetTouches(input.TryGetValue(frame, out touches) ? touches.ToArray() : new Touch[0]);
			EngineHost.RunFrame();
			string id;
			if (clicks.TryGetValue(frame, out id))
				Click(id);
			if (Application.loadedLevelName != scene)
				Console.WriteLine("[frame " + frame + "] scene " + (scene = Application.loadedLevelName));
			if (Section() != section)
				Console.WriteLine("[frame " + frame + "] section " + ((section = Section()) ?? "none"));
		}
		EngineHost.ApplicationQuit();
		Console.WriteLine("Scene: " + Application.loadedLevelName);
		Console.WriteLine("Section: " + (Section() ?? "none"));
		return 0;
	}

	/// <summary>What the UI event system does for a click on an active button: its forwarder's ButtonClick.</summary>
	static void Click(string id)
	{
		foreach (UIButtonForwarder button in Object.FindObjectsOfType<UIButtonForwarder>())
			if (button.ButtonID == id && button.gameObject.activeInHierarchy)
			{
				Console.WriteLine("click " + id);
				button.ButtonClick();
				return;
			}
		Console.WriteLine("click " + id + ": no active button");
	}

	static string Section()
	{
		LevelBase level = Object.FindObjectOfType<LevelBase>();
		return level != null && level.currentSection != null ? level.currentSection.name : null;
	}

	/// <summary>FRAME:X,Y:X,Y[:FRAMES] — a finger down at the first point on FRAME, moved evenly to the second and lifted.</summary>
	static void AddDrag(Dictionary<int, List<Touch>> input, string spec)
	{
		string[] p = spec.Split(':');
		int start = int.Parse(p[0]);
		Vector2 from = Point(p[1]), to = Point(p[2]);
		int steps = p.Length > 3 ? Math.Max(1, int.Parse(p[3])) : 10;
		for (int s = 0; s <= steps; s++)
		{
			Vector2 pos = Vector2.Lerp(from, to, (float)s / steps);
			TouchPhase phase = s == 0 ? TouchPhase.Began : s == steps ? TouchPhase.Ended : TouchPhase.Moved;
			if (!input.ContainsKey(start + s)) input[start + s] = new List<Touch>();
			input[start + s].Add(new Touch { fingerId = 0, position = pos, phase = phase });
		}
	}

	static Vector2 Point(string xy)
	{
		string[] c = xy.Split(',');
		return new Vector2(float.Parse(c[0], CultureInfo.InvariantCulture), float.Parse(c[1], CultureInfo.InvariantCulture));
	}
}
