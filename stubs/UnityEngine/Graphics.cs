// Stand-in for the Unity engine: Graphics, GL, QualitySettings, Gizmos and the immediate-mode GUI (nothing is drawn; values are held; buttons take the host's press).
namespace UnityEngine
{
	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
	}

	public static class GL
	{
		public const int TRIANGLES = 4;
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void LoadOrtho() { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Vertex3(float x, float y, float z) { }
	}

	public static class QualitySettings
	{
		public static int masterTextureLimit { get; set; }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { }
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawFrustum(Vector3 center, float fov, float maxRange, float minRange, float aspect) { }
	}

	public static class GUI
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		// Pressed on the frame the host's press (mouse button 0 or the first touch) goes down inside it; GUI rects count from the top left.
		public static bool Button(Rect position, string text) => Input.GetMouseButtonDown(0) && position.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
		public static void Label(Rect position, string text) { }
		public static string TextField(Rect position, string text) => text;
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }
	}

	public enum EventType { Repaint }

	// The loop sends OnGUI once a frame, as the repaint pass; there are no separate layout or input passes.
	public sealed class Event
	{
		public static Event current { get; } = new Event();
		public EventType type => EventType.Repaint;
	}

	public static class GUIUtility
	{
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint) { }
	}

	public class GUIText : Behaviour
	{
		public string text { get; set; } = "";
	}
}
