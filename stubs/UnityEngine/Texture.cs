// Stand-in for the Unity engine: textures (Texture2D keeps a real pixel buffer with mip levels; render targets only hold their settings).
using System;
using System.IO;
using BigGustave;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444, RGB24, RGBA32, ARGB32, RGB565 = 7, DXT1 = 10, DXT5 = 12, RGBA4444, BGRA32, PVRTC_RGB2 = 30, PVRTC_RGBA2, PVRTC_RGB4, PVRTC_RGBA4, ETC_RGB4, ATC_RGB4, ATC_RGBA8,
		ASTC_RGB_4x4 = 48, ASTC_RGB_5x5, ASTC_RGB_6x6, ASTC_RGB_8x8, ASTC_RGB_10x10, ASTC_RGB_12x12, ASTC_RGBA_4x4, ASTC_RGBA_5x5, ASTC_RGBA_8x8 = 57, ASTC_RGBA_10x10, ASTC_RGBA_12x12 }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum RenderTextureFormat { ARGB32, Depth, ARGBHalf, RGB565 = 4, ARGB4444, ARGB1555, Default, DefaultHDR = 9, ARGBFloat = 11, RGFloat, RGHalf, RFloat, RHalf, R8, ARGBInt, RGInt, RInt }
	public enum RenderTextureReadWrite { Default, Linear }
	public enum CubemapFace { PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		Color[][] mips;
		public TextureFormat format { get; private set; }
		public int mipmapCount => mips.Length;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear = false)
		{
			this.format = format;
			Alloc(width, height, mipmap);
		}

		void Alloc(int w, int h, bool mipmap)
		{
			width = w; height = h;
			int n = 1;
			if (mipmap) for (int s = Math.Max(w, h); s > 1; s >>= 1) n++;
			mips = new Color[n][];
			for (int m = 0; m < n; m++) mips[m] = new Color[MipW(m) * MipH(m)];
		}
		int MipW(int m) => Math.Max(1, width >> m);
		int MipH(int m) => Math.Max(1, height >> m);
		// Every mip level's pixels at 4 bytes each: the stand-in holds every format uncompressed.
		internal int DataSize { get { int n = 0; foreach (Color[] m in mips) n += m.Length * 4; return n; } }

		public Color GetPixel(int x, int y)
		{
			x = Wrap(x, width); y = Wrap(y, height);
			return mips[0][y * width + x];
		}
		int Wrap(int v, int size) => wrapMode == TextureWrapMode.Clamp ? Math.Clamp(v, 0, size - 1) : ((v % size) + size) % size;
		public void SetPixel(int x, int y, Color c)
		{
			if (x >= 0 && y >= 0 && x < width && y < height) mips[0][y * width + x] = c;
		}
		public Color32[] GetPixels32(int miplevel = 0) => Array.ConvertAll(mips[miplevel], c => (Color32)c);
		public void SetPixels(Color[] colors, int miplevel = 0) => Array.Copy(colors, mips[miplevel], mips[miplevel].Length);
		public void SetPixels32(Color32[] colors, int miplevel = 0) => SetPixels(Array.ConvertAll(colors, c => (Color)c), miplevel);

		/// <summary>
		/// makeNoLongerReadable is ignored, so the pixels stay readable; in Unity passing true
		/// frees the CPU copy and later pixel reads throw.
		/// </summary>
		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
		{
			if (!updateMipmaps) return;
			for (int m = 1; m < mips.Length; m++)
			{
				int pw = MipW(m - 1), ph = MipH(m - 1), w = MipW(m), h = MipH(m);
				for (int y = 0; y < h; y++)
					for (int x = 0; x < w; x++)
					{
						float r = 0, g = 0, b = 0, a = 0; int n = 0;
						for (int dy = 0; dy < 2; dy++)
							for (int dx = 0; dx < 2; dx++)
							{
								int sx = Math.Min(x * 2 + dx, pw - 1), sy = Math.Min(y * 2 + dy, ph - 1);
								Color c = mips[m - 1][sy * pw + sx];
								r += c.r; g += c.g; b += c.b; a += c.a; n++;
							}
						mips[m][y * w + x] = new Color(r / n, g / n, b / n, a / n);
					}
			}
		}

		public bool Resize(int width, int height)
		{
			Alloc(width, height, mips.Length > 1);
			return true;
		}

		// There is no frame buffer: the read region comes back black.
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, new Color(0, 0, 0, 1));
		}

		public byte[] EncodeToPNG()
		{
			var b = PngBuilder.Create(width, height, true);
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					Color32 c = mips[0][y * width + x];
					b.SetPixel(new Pixel(c.r, c.g, c.b, c.a, false), x, height - 1 - y);
				}
			using (var ms = new MemoryStream()) { b.Save(ms); return ms.ToArray(); }
		}

		/// <summary>
		/// Only PNG data decodes here; anything else, JPG included, returns false before the
		/// texture is touched, whereas Unity also loads JPG.
		/// </summary>
		public bool LoadImage(byte[] data)
		{
			Png png;
			try { png = Png.Open(new MemoryStream(data)); }
			catch (Exception) { return false; }
			Alloc(png.Width, png.Height, mips.Length > 1);
			format = TextureFormat.ARGB32;
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					Pixel p = png.GetPixel(x, height - 1 - y);
					mips[0][y * width + x] = new Color32(p.R, p.G, p.B, p.A);
				}
			Apply(true);
			return true;
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }
		public RenderTextureFormat format { get; set; }
		public bool generateMips { get; set; }
		bool created;

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
		{
			this.width = width; this.height = height; this.format = format;
		}
		public bool Create() { created = true; return true; }
		public void Release() { created = false; }
		public bool IsCreated() => created;
		public void MarkRestoreExpected() { }
		/// <summary>
		/// Each call builds a new texture and ReleaseTemporary does nothing; Unity pools temporary
		/// textures and hands released ones out again.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
			=> new RenderTexture(width, height, depthBuffer, format, readWrite);
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public class Cubemap : Texture
	{
		public TextureFormat format { get; }
		/// <summary>
		/// GetPixels gives a fresh blank array and SetPixels stores nothing, whereas Unity keeps
		/// the pixels of each face.
		/// </summary>
		public Color[] GetPixels(CubemapFace face, int miplevel = 0) => new Color[width * height];
		public void SetPixels(Color[] colors, CubemapFace face, int miplevel = 0) { }
		public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
	}
}
