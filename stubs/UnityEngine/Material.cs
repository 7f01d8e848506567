// Stand-in for the Unity engine: Shader and Material (property values kept by name; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
		static readonly List<string> idNames = new List<string>();
		internal static readonly Dictionary<string, object> globals = new Dictionary<string, object>();
		public static int globalMaximumLOD { get; set; } = int.MaxValue;
		/// <summary>
		/// Every shader counts as supported in this stub, unlike Unity, which gives false where the
		/// shader cannot run on the device.
		/// </summary>
		public bool isSupported => true;

		/// <summary>
		/// Any name gives a shader in this stub, and the same name always gives the same object,
		/// unlike Unity, which returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name)
		{
			if (!found.TryGetValue(name, out Shader s)) found[name] = s = new Shader { name = name };
			return s;
		}
		public static int PropertyToID(string name)
		{
			int i = idNames.IndexOf(name);
			if (i < 0) { idNames.Add(name); i = idNames.Count - 1; }
			return i;
		}
		internal static string IDToName(int id) => idNames[id];
		public static void SetGlobalFloat(string name, float value) => globals[name] = value;
		public static void SetGlobalColor(string name, Color value) => globals[name] = value;
		public static void SetGlobalVector(string name, Vector4 value) => globals[name] = value;
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		public Shader shader { get; set; }
		internal Renderer owner;

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			props = new Dictionary<string, object>(source.props);
		}
		/// <summary>
		/// Only the first quoted text is read, as a shader name, or the whole string if it has no
		/// quote; nothing is compiled, unlike Unity's constructor, which takes shader source.
		/// </summary>
		public Material(string contents)
		{
			string[] parts = contents.Split('"');
			shader = Shader.Find(parts.Length > 1 ? parts[1] : contents);
		}

		T Get<T>(string name) => props.TryGetValue(name, out object v) && v is T t ? t : default(T);

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
		/// <summary>
		/// True only for names set on this material or copied from its source, unlike Unity, which
		/// asks the shader, so a shader property never set still counts there.
		/// </summary>
		public bool HasProperty(string name) => props.ContainsKey(name);

		public Color GetColor(string name) => Get<Color>(name);
		public void SetColor(string name, Color value) => props[name] = value;
		public void SetColor(int nameID, Color value) => SetColor(Shader.IDToName(nameID), value);
		public float GetFloat(string name) => Get<float>(name);
		public void SetFloat(string name, float value) => props[name] = value;
		public void SetFloat(int nameID, float value) => SetFloat(Shader.IDToName(nameID), value);
		public Texture GetTexture(string name) => Get<Texture>(name);
		public void SetTexture(string name, Texture value) => props[name] = value;
		public void SetTexture(int nameID, Texture value) => SetTexture(Shader.IDToName(nameID), value);
		public void SetVector(string name, Vector4 value) => props[name] = value;
		public void SetVector(int nameID, Vector4 value) => SetVector(Shader.IDToName(nameID), value);
		public void SetMatrix(string name, Matrix4x4 value) => props[name] = value;
		public void SetTextureOffset(string name, Vector2 value) => props[name + "_Offset"] = value;
		public void SetTextureScale(string name, Vector2 value) => props[name + "_Scale"] = value;
		public bool SetPass(int pass) => true;
	}
}
