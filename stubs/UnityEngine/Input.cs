// Stand-in for the Unity engine: Input, fed by the host (touches, mouse, keys).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Ended = 3, Canceled }
	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}
	public enum KeyCode
	{
		None = 0, Escape = 27, E = 101, Q = 113, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306
	}

	public static class Input
	{
		static Touch[] s_touches = new Touch[0];
		static Vector3 s_mouse, s_pendingMouse;
		static bool s_button, s_prevButton, s_pendingButton;
		static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>(), s_prevKeys = new HashSet<KeyCode>(), s_pendingKeys = new HashSet<KeyCode>();

		public static Touch[] touches => (Touch[])s_touches.Clone();
		public static int touchCount => s_touches.Length;
		public static Touch GetTouch(int index) => s_touches[index];
		public static Vector3 mousePosition => s_mouse;
		public static bool GetMouseButton(int button) => button == 0 && s_button;
		public static bool GetMouseButtonDown(int button) => button == 0 && s_button && !s_prevButton;
		public static bool GetMouseButtonUp(int button) => button == 0 && !s_button && s_prevButton;
		public static bool GetKey(KeyCode key) => s_keys.Contains(key);
		public static bool GetKeyDown(KeyCode key) => s_keys.Contains(key) && !s_prevKeys.Contains(key);
		public static float GetAxis(string axisName) => 0f;

		internal static void SetTouches(Touch[] touches) => s_touches = touches ?? new Touch[0];
		internal static void SetMouse(Vector3 position, bool button) { s_pendingMouse = position; s_pendingButton = button; }
		internal static void SetKey(KeyCode key, bool down) { if (down) s_pendingKeys.Add(key); else s_pendingKeys.Remove(key); }
		internal static void BeginFrame()
		{
			s_prevButton = s_button; s_button = s_pendingButton; s_mouse = s_pendingMouse;
			if (s_touches.Length > 0)
			{
				var t = s_touches[0];
				s_mouse = new Vector3(t.position.x, t.position.y, 0f);
				s_button = t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled;
			}
			s_prevKeys.Clear(); s_prevKeys.UnionWith(s_keys); s_keys.Clear(); s_keys.UnionWith(s_pendingKeys);
		}
		internal static void Reset()
		{
			s_touches = new Touch[0];
			s_mouse = s_pendingMouse = Vector3.zero;
			s_button = s_prevButton = s_pendingButton = false;
			s_keys.Clear(); s_prevKeys.Clear(); s_pendingKeys.Clear();
		}
	}
}
