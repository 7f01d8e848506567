// Stand-in for the Unity engine: uGUI (Canvas, RectTransform layout values, Graphic types and Button); nothing is drawn.
namespace UnityEngine
{
	public class Canvas : Behaviour { }

	public class CanvasRenderer : Component { }

	// Layout follows the engine's rules: rect size = anchor span of the parent (the screen at the root) + sizeDelta.
	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition { get; set; }
		public Vector2 sizeDelta { get; set; }
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

		public Rect rect
		{
			get
			{
				var parentRect = parent as RectTransform;
				Vector2 ps = parentRect != null ? parentRect.rect.size : new Vector2(Screen.width, Screen.height);
				Vector2 size = Vector2.Scale(anchorMax - anchorMin, ps) + sizeDelta;
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}
		public Vector2 offsetMin
		{
			get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
			set
			{
				Vector2 d = value - offsetMin;
				sizeDelta -= d;
				anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
			}
		}
		public Vector2 offsetMax
		{
			get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
			set
			{
				Vector2 d = value - offsetMax;
				sizeDelta += d;
				anchoredPosition += Vector2.Scale(d, pivot);
			}
		}
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : MonoBehaviour
	{
		public Color color { get; set; } = Color.white;
		public Material material { get; set; }
		public RectTransform rectTransform => transform as RectTransform;
	}

	public class Text : Graphic
	{
		public string text { get; set; } = "";
		public int fontSize { get; set; } = 14;
	}

	public class Image : Graphic
	{
		public Sprite sprite { get; set; }
	}

	public class RawImage : Graphic
	{
		public Texture texture { get; set; }
	}

	/// <summary>
	/// This Button has no onClick event and no base class beyond MonoBehaviour, unlike uGUI's
	/// Button, which derives from Selectable and invokes onClick when clicked.
	/// </summary>
	public class Button : MonoBehaviour { }

	public class Outline : MonoBehaviour
	{
		public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
	}
}
