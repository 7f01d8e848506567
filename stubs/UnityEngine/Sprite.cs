// Stand-in for the Unity engine: Sprite (a region of a texture) and Sprites.DataUtility.
namespace UnityEngine
{
	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Rect textureRect => rect;
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
	}
}

namespace UnityEngine.Sprites
{
	public static class DataUtility
	{
		// Space between the sprite's rect and its (untrimmed) texture rect: left, bottom, right, top.
		public static Vector4 GetPadding(Sprite sprite)
		{
			Rect r = sprite.rect, t = sprite.textureRect;
			return new Vector4(t.x - r.x, t.y - r.y, r.xMax - t.xMax, r.yMax - t.yMax);
		}
	}
}
