// Stand-in for the Unity engine: Input, fed by the host (touches, mouse, keys).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Unity's Stationary (2) is left out of this stub, while Ended and Canceled keep Unity's
	/// numbers 3 and 4.
	/// </summary>
	public enum TouchPhase { Began, Moved, Ended = 3, Canceled }
	/// <summary>
	/// This stub's Touch carries only fingerId, position and phase, unlike Unity's Touch, which
	/// also has deltaPosition, deltaTime, tapCount, pressure and more.
	/// </summary>
	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}
	/// <summary>
	/// This stub holds only these keys of Unity's KeyCode, each with Unity's number.
	/// </summary>
	public enum KeyCode
	{
		None = 0, Escape = 27, A = 97, D = 100, E = 101, Q = 113, S = 115, W = 119, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306
	}

	public static class Input
	{
		static Touch[] s_touches = new Touch[0];
		static Vector3 s_mouse, s_pendingMouse, s_mouseDelta;
		static readonly bool[] s_buttons = new bool[3], s_prevButtons = new bool[3], s_pendingButtons = new bool[3];
		static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>(), s_prevKeys = new HashSet<KeyCode>(), s_pendingKeys = new HashSet<KeyCode>();

		public static Touch[] touches => (Touch[])s_touches.Clone();
		public static int touchCount => s_touches.Length;
		public static Touch GetTouch(int index) => s_touches[index];
		public static Vector3 mousePosition => s_mouse;
		public static bool GetMouseButton(int button) => s_buttons[button];
		public static bool GetMouseButtonDown(int button) => s_buttons[button] && !s_prevButtons[button];
		public static bool GetMouseButtonUp(int button) => !s_buttons[button] && s_prevButtons[button];
		public static bool GetKey(KeyCode key) => s_keys.Contains(key);
		public static bool GetKeyDown(KeyCode key) => s_keys.Contains(key) && !s_prevKeys.Contains(key);
		// The engine's default axes: keys give -1, 0 or 1 (unsmoothed), the mouse axes the frame's move in pixels times 0.1.
		public static float GetAxis(string axisName)
		{
			switch (axisName)
			{
				case "Horizontal": return Held(KeyCode.D, KeyCode.RightArrow) - Held(KeyCode.A, KeyCode.LeftArrow);
				case "Vertical": return Held(KeyCode.W, KeyCode.UpArrow) - Held(KeyCode.S, KeyCode.DownArrow);
				case "Mouse X": return s_mouseDelta.x * 0.1f;
				case "Mouse Y": return s_mouseDelta.y * 0.1f;
			}
			throw new ArgumentException("Input Axis " + axisName + " is not setup.");
		}
		static float Held(KeyCode key, KeyCode arrow) => GetKey(key) || GetKey(arrow) ? 1f : 0f;

		internal static void SetTouches(Touch[] touches) => s_touches = touches ?? new Touch[0];
		internal static void SetMouse(Vector3 position, bool[] buttons) { s_pendingMouse = position; for (int i = 0; i < s_pendingButtons.Length; i++) s_pendingButtons[i] = i < buttons.Length && buttons[i]; }
		internal static void SetKey(KeyCode key, bool down) { if (down) s_pendingKeys.Add(key); else s_pendingKeys.Remove(key); }
		internal static void BeginFrame()
		{
			Vector3 last = s_mouse;
			s_buttons.CopyTo(s_prevButtons, 0); s_pendingButtons.CopyTo(s_buttons, 0); s_mouse = s_pendingMouse;
			if (s_touches.Length > 0)
			{
				var t = s_touches[0];
				s_mouse = new Vector3(t.position.x, t.position.y, 0f);
				s_buttons[0] = t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled;
			}
			s_mouseDelta = s_mouse - last;
			s_prevKeys.Clear(); s_prevKeys.UnionWith(s_keys); s_keys.Clear(); s_keys.UnionWith(s_pendingKeys);
		}
		internal static void Reset()
		{
			s_touches = new Touch[0];
			s_mouse = s_pendingMouse = s_mouseDelta = Vector3.zero;
			Array.Clear(s_buttons); Array.Clear(s_prevButtons); Array.Clear(s_pendingButtons);
			s_keys.Clear(); s_prevKeys.Clear(); s_pendingKeys.Clear();
		}
	}
}
