// Stand-in for the FingerGestures package (the game's modified 3.x): the input singleton that turns the
// engine's touches (or the mouse as finger 0) into fingers, finger events and gestures, and hands gestures
// to the static listeners and to the prioritised handlers kept by the game's FingerGesturesExtension.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public interface IFingerList : IEnumerable<FingerGestures.Finger>
{
	FingerGestures.Finger this[int index] { get; }
	int Count { get; }
}

public class FingerGestures : MonoBehaviour
{
	public enum HandlerResult { Ignore, KeepOwnership }
	public delegate HandlerResult GestureEventHandler(Gesture gesture, bool isOwned);
	public delegate HandlerResult FingerEventHandler(FingerEvent eventData, bool isOwned);
	public enum SwipeDirection { Right = 1, Left = 2, Up = 4, Down = 8 }

	public class Finger
	{
		public int Index { get; internal set; }
		public bool IsDown { get; internal set; }
		public bool WasDown { get; internal set; }
		public Vector2 Position { get; internal set; }
		public Vector2 PreviousPosition { get; internal set; }
		public Vector2 StartPosition { get; internal set; }
	}

	public class FingerList : IFingerList
	{
		readonly List<Finger> list = new List<Finger>();
		public FingerList() { }
		public FingerList(IEnumerable<Finger> fingers) { list.AddRange(fingers); }
		public Finger this[int index] => list[index];
		public int Count => list.Count;
		internal void Set(IEnumerable<Finger> fingers) { list.Clear(); list.AddRange(fingers); }
		public IEnumerator<Finger> GetEnumerator() => list.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => list.GetEnumerator();
		internal Vector2 Average(Func<Finger, Vector2> pick)
		{
			Vector2 sum = Vector2.zero;
			foreach (Finger f in list) sum += pick(f);
			return list.Count > 0 ? sum / list.Count : sum;
		}
	}

	const int MaxFingers = 5;
	static FingerGestures instance;

	readonly Finger[] fingers = { new Finger { Index = 0 }, new Finger { Index = 1 }, new Finger { Index = 2 }, new Finger { Index = 3 }, new Finger { Index = 4 } };
	readonly FingerList touches = new FingerList();
	readonly FingerGesturesExtension handlers = new FingerGesturesExtension();
	readonly List<GestureRecognizer> recognizers = new List<GestureRecognizer>();
	Action<Gesture> gestureListeners;
	Action<FingerEvent> fingerListeners;

	// No scene script creates the singleton, so the first caller makes it, kept across scene loads.
	internal static FingerGestures Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("FingerGestures");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<FingerGestures>();
			}
			return instance;
		}
	}

	public static IFingerList Touches => Instance.touches;

	public static event Action<Gesture> OnGestureEvent
	{
		add { Instance.gestureListeners += value; }
		remove { if (instance != null) instance.gestureListeners -= value; }
	}

	public static event Action<FingerEvent> OnFingerEvent
	{
		add { Instance.fingerListeners += value; }
		remove { if (instance != null) instance.fingerListeners -= value; }
	}

	public static void AddGestureEventHandler(GestureEventHandler handler, UnityEngine.Object owner, int priority)
	{
		Instance.handlers.AddGestureEventHandler(handler, owner, priority);
	}

	public static void RemoveGestureEventHandler(GestureEventHandler handler, UnityEngine.Object owner)
	{
		if (instance != null) instance.handlers.RemoveGestureEventHandler(handler, owner);
	}

	internal static void FireEvent(Gesture gesture)
	{
		FingerGestures fg = Instance;
		if (fg.gestureListeners != null) fg.gestureListeners(gesture);
		fg.handlers.FireEvent(gesture);
	}

	internal static void Register(GestureRecognizer recognizer, bool enabled)
	{
		if (enabled) Instance.recognizers.Add(recognizer);
		else if (instance != null) instance.recognizers.Remove(recognizer);
	}

	// The picked object under a screen point, through the scene's ScreenRaycaster.
	internal static GameObject Pick(Vector2 screenPos, out RaycastHit hit)
	{
		hit = new RaycastHit();
		ScreenRaycaster raycaster = FindObjectOfType<ScreenRaycaster>();
		return raycaster != null && raycaster.Raycast(screenPos, out hit) ? hit.collider.gameObject : null;
	}

	void Awake()
	{
		if (instance == null) instance = this;
		if (instance == this && GetComponents<GestureRecognizer>().Length == 0)
		{
			gameObject.AddComponent<TapRecognizer>();
			gameObject.AddComponent<TapRecognizer>().RequiredTaps = 2;
			gameObject.AddComponent<DragRecognizer>();
			gameObject.AddComponent<DragRecognizer>().RequiredFingerCount = 2;
			gameObject.AddComponent<PinchRecognizer>();
			gameObject.AddComponent<SwipeRecognizer>();
		}
	}

	void Update()
	{
		if (instance != this) return;

		bool[] down = new bool[MaxFingers], seen = new bool[MaxFingers];
		Vector2[] pos = new Vector2[MaxFingers];
		if (Input.touchCount > 0)
		{
			foreach (Touch t in Input.touches)
			{
				if (t.fingerId < 0 || t.fingerId >= MaxFingers) continue;
				seen[t.fingerId] = true;
				down[t.fingerId] = t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled;
				pos[t.fingerId] = t.position;
			}
		}
		else
		{
			seen[0] = true;
			down[0] = Input.GetMouseButton(0);
			pos[0] = Input.mousePosition;
		}

		List<FingerEvent> events = new List<FingerEvent>();
		foreach (Finger f in fingers)
		{
			f.WasDown = f.IsDown;
			f.PreviousPosition = f.Position;
			if (seen[f.Index]) f.Position = pos[f.Index];
			if (down[f.Index] && !f.IsDown)
				f.StartPosition = f.PreviousPosition = f.Position;
			f.IsDown = down[f.Index];

			FingerEvent e = null;
			if (f.IsDown && !f.WasDown) e = new FingerDownEvent { Name = "FingerDown" };
			else if (f.IsDown && f.Position != f.PreviousPosition) e = new FingerMotionEvent { Name = "FingerMotion" };
			else if (!f.IsDown && f.WasDown) e = new FingerUpEvent { Name = "FingerUp" };
			if (e == null) continue;
			e.Finger = f;
			events.Add(e);
		}
		touches.Set(Array.FindAll(fingers, f => f.IsDown));

		foreach (FingerEvent e in events)
		{
			if (fingerListeners != null) fingerListeners(e);
			handlers.FireEvent(e);
		}
		foreach (GestureRecognizer r in recognizers.ToArray())
			if (r != null && r.isActiveAndEnabled) r.UpdateGesture(touches);
	}
}

/// <summary>
/// Empty in this stub. In FingerGestures this is the base of the components that detect finger
/// events on their own and send them on, so here nothing detects anything.
/// </summary>
public class FingerEventDetector : MonoBehaviour
{
}

public class FingerDownEvent : FingerEvent { }
public class FingerUpEvent : FingerEvent { }
public class FingerMotionEvent : FingerEvent { }

public class ScreenRaycaster : MonoBehaviour
{
	public Camera[] Cameras = new Camera[1];

	/// <summary>
	/// This stub casts a plain ray from each camera in turn against every layer. FingerGestures'
	/// raycaster also has a layer mask of layers to skip and an optional ray thickness, neither of
	/// which exists here.
	/// </summary>
	public bool Raycast(Vector2 screenPos, out RaycastHit hit)
	{
		Camera[] cams = Cameras != null && Cameras.Length > 0 && Cameras[0] != null ? Cameras : new[] { Camera.main };
		foreach (Camera cam in cams)
		{
			if (cam != null && Physics.Raycast(cam.ScreenPointToRay(screenPos), out hit))
				return true;
		}
		hit = new RaycastHit();
		return false;
	}
}
