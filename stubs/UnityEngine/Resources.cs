// Stand-in for the Unity engine: Resources (prefab JSON, text and PNG assets under EngineHost.ResourcesPath) and TextAsset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] m_bytes;
		internal TextAsset(byte[] bytes) { m_bytes = bytes; }
		public string text => Encoding.UTF8.GetString(m_bytes);
		public override string ToString() => text;
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
		static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();
		internal static void ClearCache() => s_cache.Clear();

		public static Object Load(string path) => Load(path, typeof(Object));
		public static Object Load(string path, Type systemTypeInstance)
		{
			var type = systemTypeInstance;
			string basePath = Path.Combine(EngineHost.ResourcesPath, path);
			Object asset = null;
			// Only requests for a GameObject, a Component, a Texture, a TextAsset or plain Object
			// can find a file; any other asset type, such as Material, always comes back null
			// here, while Unity loads whatever asset of that type sits at the path.
			if (typeof(GameObject) == type || typeof(Component).IsAssignableFrom(type) || type == typeof(Object))
				asset = Cached(basePath + ".prefab.json", f => LoadPrefab(f, Path.GetFileName(path)));
			if (asset == null && (typeof(Texture).IsAssignableFrom(type) || type == typeof(Object)))
				asset = Cached(basePath + ".png", f => { var t = new Texture2D(2, 2); t.LoadImage(File.ReadAllBytes(f)); t.name = Path.GetFileName(path); return t; });
			if (asset == null && (type == typeof(TextAsset) || type == typeof(Object)))
				foreach (var ext in new[] { ".txt", ".bytes", ".json" })
					if ((asset = Cached(basePath + ext, f => new TextAsset(File.ReadAllBytes(f)) { name = Path.GetFileName(path) })) != null) break;
			if (asset is GameObject g && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type);
			return asset != null && type.IsInstanceOfType(asset) ? asset : null;
		}
		static Object Cached(string file, Func<string, Object> load)
		{
			if (s_cache.TryGetValue(file, out var o) && o) return o;
			if (!File.Exists(file)) return null;
			return s_cache[file] = load(file);
		}

		/// <summary>
		/// Only runs a garbage collection and returns an operation that is already done; Unity's
		/// call works asynchronously and destroys assets nothing references, while the cache here
		/// keeps every loaded asset alive.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { GC.Collect(); return new AsyncOperation { isDone = true, progress = 1f }; }
		public static Object[] FindObjectsOfTypeAll(Type type) => Engine.Typed(Engine.AllObjects().Where(type.IsInstanceOfType), type);
		public static T[] FindObjectsOfTypeAll<T>() where T : Object => Engine.AllObjects().OfType<T>().ToArray();

		// ---- prefab JSON: {"name","active","components":[{"type","fields"}],"children":[...]}
		static GameObject LoadPrefab(string file, string name)
		{
			using var doc = JsonDocument.Parse(File.ReadAllText(file));
			var pending = new List<(object, JsonElement)>();
			bool was = Engine.s_loadingAsset;
			Engine.s_loadingAsset = true;
			try
			{
				var root = Build(doc.RootElement, null, pending);
				if (!doc.RootElement.TryGetProperty("name", out _)) root.name = name;
				foreach (var (target, fields) in pending) SetFields(target, fields, root);
				return root;
			}
			finally { Engine.s_loadingAsset = was; }
		}
		static GameObject Build(JsonElement e, Transform parent, List<(object, JsonElement)> pending)
		{
			var go = new GameObject(e.TryGetProperty("name", out var n) ? n.GetString() : "GameObject");
			if (e.TryGetProperty("active", out var a)) go.m_activeSelf = a.GetBoolean();
			if (parent != null) go.transform.SetParent(parent, false);
			if (e.TryGetProperty("components", out var comps))
				foreach (var c in comps.EnumerateArray())
				{
					var type = FindType(c.GetProperty("type").GetString());
					var comp = type == typeof(Transform) ? go.transform : go.AddComponent(type);
					if (c.TryGetProperty("fields", out var f)) pending.Add((comp, f));
				}
			if (e.TryGetProperty("children", out var ch))
				foreach (var c in ch.EnumerateArray()) Build(c, go.transform, pending);
			return go;
		}
		internal static Type FindType(string name)
		{
			if (s_types.TryGetValue(name, out var t)) return t;
			t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(x => x != null);
			if (t == null) throw new TypeLoadException("Resources: no type " + name);
			return s_types[name] = t;
		}
		static void SetFields(object target, JsonElement fields, GameObject root)
		{
			foreach (var p in fields.EnumerateObject())
			{
				var f = Engine.Fields(target.GetType()).FirstOrDefault(x => x.Name == p.Name) ?? throw new MissingFieldException(target.GetType().Name, p.Name);
				f.SetValue(target, Convert(p.Value, f.FieldType, root));
			}
		}
		static float F(JsonElement e, int i) => e.GetArrayLength() > i ? e[i].GetSingle() : 0f;
		static object Convert(JsonElement e, Type type, GameObject root)
		{
			if (e.ValueKind == JsonValueKind.Null) return null;
			if (type == typeof(string)) return e.GetString();
			if (type.IsEnum) return e.ValueKind == JsonValueKind.String ? Enum.Parse(type, e.GetString()) : Enum.ToObject(type, e.GetInt64());
			if (type == typeof(bool)) return e.GetBoolean();
			if (type.IsPrimitive) return System.Convert.ChangeType(e.GetDouble(), type);
			if (type == typeof(Vector2)) return new Vector2(F(e, 0), F(e, 1));
			if (type == typeof(Vector3)) return new Vector3(F(e, 0), F(e, 1), F(e, 2));
			if (type == typeof(Vector4)) return new Vector4(F(e, 0), F(e, 1), F(e, 2), F(e, 3));
			if (type == typeof(Quaternion)) return new Quaternion(F(e, 0), F(e, 1), F(e, 2), F(e, 3));
			if (type == typeof(Color)) return new Color(F(e, 0), F(e, 1), F(e, 2), e.GetArrayLength() > 3 ? F(e, 3) : 1f);
			if (typeof(Object).IsAssignableFrom(type))
			{
				string s = e.GetString();
				if (!s.StartsWith("#")) return Load(s, type);
				var go = root.transform.Find(s.Substring(1))?.gameObject ?? root.Tree(true).FirstOrDefault(g => g.name == s.Substring(1));
				if (go == null || type == typeof(GameObject)) return go;
				return go.GetComponent(type);
			}
			if (type.IsArray)
			{
				var items = e.EnumerateArray().ToList();
				var arr = Array.CreateInstance(type.GetElementType(), items.Count);
				for (int i = 0; i < items.Count; i++) arr.SetValue(Convert(items[i], type.GetElementType(), root), i);
				return arr;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (var item in e.EnumerateArray()) list.Add(Convert(item, type.GetGenericArguments()[0], root));
				return list;
			}
			var obj = Activator.CreateInstance(type, true);
			SetFields(obj, e, root);
			return obj;
		}
	}
}
