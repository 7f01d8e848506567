// Stand-in for the Unity engine: the player loop (lifecycle messages, OnGUI, invokes, coroutines, destroys, scene loads, cloning).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Engine
	{
		internal static bool s_loadingAsset, s_building, s_quit;
		static readonly List<GameObject> s_objects = new List<GameObject>();
		static readonly List<WeakReference<Object>> s_all = new List<WeakReference<Object>>();
		static readonly List<(Object obj, float time)> s_destroys = new List<(Object, float)>();
		class InvokeEntry { public MonoBehaviour mb; public string name; public float due, rate; }
		static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		internal static readonly List<(string name, Action build)> s_scenes = new List<(string, Action)>();
		internal static readonly List<AsyncOperation> s_loads = new List<AsyncOperation>();
		internal static int s_loadedLevel;
		internal static string s_loadedLevelName = "";
		static readonly Dictionary<(Type, string, bool), MethodInfo> s_methods = new Dictionary<(Type, string, bool), MethodInfo>();

		internal static void Reset()
		{
			foreach (var g in Roots()) try { DestroyNow(g); } catch (Exception e) { Debug.LogException(e); }
			s_objects.Clear(); s_destroys.Clear(); s_invokes.Clear(); s_coroutines.Clear(); s_scenes.Clear(); s_loads.Clear();
			s_loadedLevel = 0; s_loadedLevelName = ""; s_building = s_loadingAsset = s_quit = false;
			Time.Reset(); Input.Reset(); Random.InitState(0); PlayerPrefs.Unload(); Resources.ClearCache(); Application.s_logCallback = null; Application.internetReachability = NetworkReachability.NotReachable;
		}

		internal static T[] Typed<T>(IEnumerable<T> items, Type type) where T : class
		{
			var list = items.ToList();
			if (!typeof(T).IsAssignableFrom(type)) return list.ToArray();
			var a = (T[])Array.CreateInstance(type, list.Count);
			for (int i = 0; i < a.Length; i++) a[i] = list[i];
			return a;
		}
		internal static void Track(Object o) { lock (s_all) { if (s_all.Count > 4096 && s_all.Count % 4096 == 0) s_all.RemoveAll(w => !w.TryGetTarget(out _)); s_all.Add(new WeakReference<Object>(o)); } }
		internal static IEnumerable<Object> AllObjects()
		{
			lock (s_all) foreach (var w in s_all.ToArray()) if (w.TryGetTarget(out var o) && !o.m_destroyed) yield return o;
		}
		internal static void Register(GameObject go) { if (!go.m_isAsset) s_objects.Add(go); }
		internal static List<GameObject> SceneObjects() => s_objects.Where(g => !g.m_destroyed).ToList();
		internal static List<GameObject> Roots() => s_objects.Where(g => !g.m_destroyed && g.m_transform.m_parent == null).ToList();
		internal static IEnumerable<Object> Find(Type type, bool includeInactive)
		{
			if (type == typeof(GameObject)) return SceneObjects().Where(g => includeInactive || g.activeInHierarchy);
			if (typeof(Component).IsAssignableFrom(type) || type.IsInterface)
				return SceneObjects().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents(type));
			return AllObjects().Where(type.IsInstanceOfType);
		}

		// ---- messages
		internal static MethodInfo FindMethod(Type t, string name, bool withArg = false)
		{
			var key = (t, name, withArg);
			lock (s_methods)
			{
				if (s_methods.TryGetValue(key, out var m)) return m;
				for (var bt = t; bt != null && bt != typeof(MonoBehaviour) && m == null; bt = bt.BaseType)
				{
					var ms = bt.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(x => x.Name == name && x.GetParameters().Length <= 1).ToList();
					m = ms.FirstOrDefault(x => x.GetParameters().Length == (withArg ? 1 : 0)) ?? ms.FirstOrDefault();
				}
				return s_methods[key] = m;
			}
		}
		internal static bool Call(MonoBehaviour mb, string name, object arg = null, bool hasArg = false)
		{
			var m = FindMethod(mb.GetType(), name, hasArg);
			if (m == null) return false;
			try
			{
				var ps = m.GetParameters();
				object[] args = ps.Length == 0 ? null : new[] { hasArg ? arg : (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
				// Any message that returns an IEnumerator is run as a coroutine here; Unity does
				// that for Start but reports an error for messages such as Update or Awake.
				if (m.Invoke(mb, args) is IEnumerator routine) StartCoroutine(mb, routine, null);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			catch (ArgumentException e) { Debug.LogException(e); }
			return true;
		}
		internal static void Send(GameObject[] gos, string name, object value, bool hasArg, SendMessageOptions options)
		{
			bool received = false;
			foreach (var g in gos.Where(g => g.activeInHierarchy))
				foreach (var mb in g.m_components.OfType<MonoBehaviour>().ToArray())
					if (!mb.m_destroyed && Call(mb, name, value, hasArg)) received = true;
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}
		internal static void Broadcast(string name, object arg = null, bool hasArg = false)
		{
			foreach (var mb in Behaviours(false)) if (mb.m_awoken) Call(mb, name, arg, hasArg);
		}
		static List<MonoBehaviour> Behaviours(bool enabledOnly) => SceneObjects().Where(g => g.activeInHierarchy)
			.SelectMany(g => g.m_components.OfType<MonoBehaviour>()).Where(mb => !mb.m_destroyed && (!enabledOnly || mb.m_enableCalled)).ToList();

		// ---- lifecycle
		internal static void Refresh(MonoBehaviour mb)
		{
			var go = mb.m_go;
			if (mb.m_destroyed || go == null || go.m_isAsset || s_building) return;
			if (!go.activeInHierarchy)
			{
				StopCoroutines(mb, c => true);
				if (mb.m_enableCalled) { mb.m_enableCalled = false; Call(mb, "OnDisable"); }
				return;
			}
			if (!mb.m_awoken)
			{
				mb.m_awoken = true;
				Call(mb, "Awake");
				if (mb.m_destroyed || !go.activeInHierarchy) return;
			}
			bool want = mb.m_enabled;
			if (want && !mb.m_enableCalled) { mb.m_enableCalled = true; Call(mb, "OnEnable"); }
			else if (!want && mb.m_enableCalled) { mb.m_enableCalled = false; Call(mb, "OnDisable"); }
		}
		internal static void RefreshTree(GameObject go)
		{
			if (go == null || go.m_isAsset || s_building) return;
			foreach (var mb in go.m_components.OfType<MonoBehaviour>().ToArray()) Refresh(mb);
			foreach (var c in go.m_transform.m_children.ToArray()) RefreshTree(c.m_go);
		}

		// ---- destroy
		internal static void ScheduleDestroy(Object o, float time) => s_destroys.Add((o, time));
		internal static void DestroyNow(Object o)
		{
			if (o.m_destroyed) return;
			if (o is GameObject go)
			{
				var tree = go.Tree(true).ToList();
				foreach (var g in tree)
					foreach (var mb in g.m_components.OfType<MonoBehaviour>().ToArray())
						if (mb.m_enableCalled) { mb.m_enableCalled = false; Call(mb, "OnDisable"); }
				foreach (var g in tree)
					foreach (var mb in g.m_components.OfType<MonoBehaviour>().ToArray())
						if (mb.m_awoken && !mb.m_destroyed) Call(mb, "OnDestroy");
				foreach (var g in tree)
				{
					foreach (var c in g.m_components) { c.m_destroyed = true; if (c is MonoBehaviour mb) Forget(mb); }
					g.m_destroyed = true;
					s_objects.Remove(g);
				}
				go.m_transform.m_parent?.m_children.Remove(go.m_transform);
			}
			else if (o is Component c)
			{
				// A Transform is kept silently here; Unity also keeps it but logs an error.
				if (c is Transform) return;
				if (c is MonoBehaviour mb)
				{
					if (mb.m_enableCalled) { mb.m_enableCalled = false; Call(mb, "OnDisable"); }
					if (mb.m_awoken) Call(mb, "OnDestroy");
					Forget(mb);
				}
				c.m_destroyed = true;
				c.m_go?.m_components.Remove(c);
			}
			else o.m_destroyed = true;
		}
		static void Forget(MonoBehaviour mb)
		{
			StopCoroutines(mb, c => true);
			s_invokes.RemoveAll(i => i.mb == mb);
		}

		// ---- invoke
		internal static void AddInvoke(MonoBehaviour mb, string name, float time, float rate) => s_invokes.Add(new InvokeEntry { mb = mb, name = name, due = Time.time + time, rate = rate });
		internal static void CancelInvoke(MonoBehaviour mb, string name) => s_invokes.RemoveAll(i => i.mb == mb && i.name == name);
		static void RunInvokes()
		{
			foreach (var i in s_invokes.ToArray())
			{
				if (i.due > Time.time || !s_invokes.Contains(i)) continue;
				if (i.mb.m_destroyed) { s_invokes.Remove(i); continue; }
				if (i.rate > 0) i.due += i.rate; else s_invokes.Remove(i);
				if (!Call(i.mb, i.name)) Debug.LogError("Trying to Invoke method: " + i.mb.GetType().Name + "." + i.name + " couldn't be called.");
			}
		}

		// ---- coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string method)
		{
			if (routine == null) return null;
			if (mb.m_go == null || !mb.m_go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { m_owner = mb, m_routine = routine, m_method = method };
			s_coroutines.Add(c);
			Step(c);
			return c;
		}
		static void Step(Coroutine c)
		{
			c.m_frame = Time.frameCount;
			bool more;
			try { more = c.m_routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (c.m_done) return;
			if (!more) { Finish(c); return; }
			var y = c.m_routine.Current;
			if (y is IEnumerator nested) y = StartCoroutine(c.m_owner, nested, null);
			if (y is WaitForSeconds w) c.m_waitUntil = Time.time + w.m_seconds;
			c.m_wait = y;
			if (y is Coroutine child && child.m_done) Step(c);
		}
		static void Finish(Coroutine c)
		{
			c.m_done = true;
			s_coroutines.Remove(c);
			foreach (var p in s_coroutines.Where(p => p.m_wait == c).ToArray()) Step(p);
		}
		internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> match)
		{
			foreach (var c in s_coroutines.Where(c => c.m_owner == mb && match(c)).ToArray()) { c.m_done = true; s_coroutines.Remove(c); }
		}
		static void RunCoroutines(bool endOfFrame)
		{
			foreach (var c in s_coroutines.ToArray())
			{
				if (c.m_done) continue;
				var y = c.m_wait;
				bool ready = endOfFrame ? y is WaitForEndOfFrame
					: !(y is WaitForEndOfFrame) && c.m_frame < Time.frameCount && (y switch
					{
						WaitForSeconds _ => Time.time >= c.m_waitUntil,
						Coroutine child => child.m_done,
						AsyncOperation op => op.isDone,
						WWW www => www.isDone,
						_ => true,
					});
				if (ready) Step(c);
			}
		}

		// ---- scenes
		internal static void RequestLoad(int index, bool additive, AsyncOperation op, string name = null)
		{
			if (index < 0 || index >= s_scenes.Count)
			{
				Debug.LogError("Level '" + (name ?? index.ToString()) + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			op.m_level = index; op.m_additive = additive;
			s_loads.Add(op);
		}
		static void RunLoads()
		{
			foreach (var op in s_loads.ToArray())
			{
				op.progress = Math.Max(op.progress, 0.9f);
				if (!op.allowSceneActivation) continue;
				s_loads.Remove(op);
				LoadNow(op.m_level, op.m_additive);
				op.progress = 1f;
				op.isDone = true;
			}
		}
		internal static void LoadNow(int index, bool additive)
		{
			if (!additive) foreach (var g in Roots()) if (!g.m_dontDestroy) DestroyNow(g);
			s_destroys.RemoveAll(d => d.obj.m_destroyed);
			var roots = new HashSet<GameObject>(Roots());
			s_building = true;
			try { s_scenes[index].build?.Invoke(); }
			catch (Exception e) { Debug.LogException(e); }
			finally { s_building = false; }
			if (!additive) { s_loadedLevel = index; s_loadedLevelName = s_scenes[index].name; }
			Time.s_levelLoadTime = Time.time;
			foreach (var g in Roots()) if (!roots.Contains(g)) RefreshTree(g);
			Broadcast("OnLevelWasLoaded", index, true);
		}

		// ---- the frame
		internal static void RunFrame()
		{
			Input.BeginFrame();
			RunLoads();
			foreach (var mb in Behaviours(true)) StartOne(mb);
			// Fixed steps of fixedDeltaTime catch up with the frame's game time, so none run while timeScale is 0.
			float frameEnd = Time.time + Time.deltaTime;
			for (Time.s_inFixedStep = true; Time.fixedDeltaTime > 0f && Time.s_fixedTime + Time.fixedDeltaTime <= frameEnd; Time.s_fixedTime += Time.fixedDeltaTime)
				SendStarted("FixedUpdate");
			Time.s_inFixedStep = false;
			foreach (var mb in Behaviours(true))
			{
				StartOne(mb);
				if (mb.m_enableCalled) Call(mb, "Update");
			}
			RunInvokes();
			RunCoroutines(false);
			SendStarted("LateUpdate");
			// OnGUI runs once per frame here; Unity calls it once per GUI event, so several times
			// a frame.
			SendStarted("OnGUI");
			RunCoroutines(true);
			foreach (var d in s_destroys.ToArray())
				if (d.time <= Time.time) { s_destroys.Remove(d); if (!d.obj.m_destroyed) DestroyNow(d.obj); }
			Time.EndFrame();
		}
		internal static void SendQuit()
		{
			if (s_quit) return;
			s_quit = true;
			Broadcast("OnApplicationQuit");
			PlayerPrefs.Save();
		}
		static void SendStarted(string name)
		{
			foreach (var mb in Behaviours(true)) if (mb.m_started && mb.m_enableCalled) Call(mb, name);
		}
		static void StartOne(MonoBehaviour mb)
		{
			if (mb.m_started || !mb.m_enableCalled) return;
			mb.m_started = true;
			Call(mb, "Start");
		}

		// ---- Instantiate
		internal static Object Clone(Object original, Vector3? pos, Quaternion? rot)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			var srcGo = original as GameObject ?? (original as Component)?.m_go;
			if (srcGo == null)
			{
				var copy = (Object)CloneShallow(original);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			var pairs = new List<(Component, Component)>();
			bool wasBuilding = s_building, wasAsset = s_loadingAsset;
			s_building = true; s_loadingAsset = false;
			GameObject root;
			try
			{
				root = CopyTree(srcGo, null, map, pairs);
				foreach (var (s, d) in pairs) CopyFields(s, d, map);
			}
			finally { s_building = wasBuilding; s_loadingAsset = wasAsset; }
			root.name = srcGo.name + "(Clone)";
			// Without a position the clone takes the original's world position and rotation.
			root.m_transform.position = pos ?? srcGo.m_transform.position;
			root.m_transform.rotation = rot ?? srcGo.m_transform.rotation;
			RefreshTree(root);
			return map[original];
		}
		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
		{
			var g = new GameObject(src.name) { tag = src.tag, layer = src.layer, isStatic = src.isStatic, hideFlags = src.hideFlags };
			g.m_activeSelf = src.m_activeSelf;
			if (src.m_transform.GetType() != typeof(Transform)) g.AddComponent(src.m_transform.GetType());
			g.m_transform.CopyLocal(src.m_transform);
			if (parent != null) { g.m_transform.m_parent = parent; parent.m_children.Add(g.m_transform); }
			map[src] = g;
			foreach (var c in src.m_components)
			{
				if (c.m_destroyed) continue;
				var d = c is Transform ? g.m_transform : (Component)Activator.CreateInstance(c.GetType(), true);
				if (!(c is Transform)) { d.m_go = g; g.m_components.Add(d); }
				if (c is Behaviour b) ((Behaviour)d).m_enabled = b.m_enabled;
				map[c] = d;
				pairs.Add((c, d));
			}
			foreach (var child in src.m_transform.m_children) CopyTree(child.m_go, g.m_transform, map, pairs);
			return g;
		}
		static readonly HashSet<Type> s_coreTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform) };
		internal static IEnumerable<FieldInfo> Fields(Type t)
		{
			for (; t != null && !s_coreTypes.Contains(t) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) yield return f;
		}
		static bool IsEngine(Type t) => t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
		/// <summary>
		/// Readonly fields pass this test here and are then set by reflection; Unity's serializer
		/// skips them.
		/// </summary>
		internal static bool Serialized(FieldInfo f) => !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && SerializableType(f.FieldType);
		internal static bool SerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			// An array or list of arrays or lists passes because the check recurses; Unity's
			// serializer skips such nested collections.
			if (t.IsArray) return t.GetArrayRank() == 1 && SerializableType(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && SerializableType(t.GetGenericArguments()[0]);
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || (t.Namespace ?? "").StartsWith("System")) return false;
			return IsEngine(t) && t.IsValueType || t.IsSerializable;
		}
		// As the engine's serializer does for a new component: null serialized arrays, lists, strings and [Serializable] objects become empty ones.
		internal static void InitSerialized(object o, int depth = 0)
		{
			foreach (var f in Fields(o.GetType()))
			{
				if (IsEngine(f.DeclaringType) || !Serialized(f)) continue;
				var t = f.FieldType;
				object cur = f.GetValue(o);
				if (cur != null) { if (depth < 7 && t.IsClass && t != typeof(string) && !t.IsArray && !t.IsGenericType && !typeof(Object).IsAssignableFrom(t)) InitSerialized(cur, depth + 1); continue; }
				object v = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0)
					: t.IsGenericType ? Activator.CreateInstance(t)
					: t.IsClass && !typeof(Object).IsAssignableFrom(t) && depth < 7 && t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : null;
				if (v == null) continue;
				if (!t.IsArray && !t.IsGenericType && t != typeof(string)) InitSerialized(v, depth + 1);
				f.SetValue(o, v);
			}
		}
		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
		{
			foreach (var f in Fields(src.GetType()))
				if (IsEngine(f.DeclaringType) ? !f.IsLiteral && !f.IsNotSerialized : Serialized(f))
					f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
		}
		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			switch (v)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out var m) ? m : o;
				case string _: return v;
				case Array a:
					var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth), i);
					return na;
				case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
					var nl = (IList)Activator.CreateInstance(v.GetType());
					foreach (var e in l) nl.Add(CopyValue(e, map, depth));
					return nl;
			}
			var t = v.GetType();
			if (t.IsEnum || depth > 7 || !t.IsSerializable || IsEngine(t) || (t.Namespace ?? "").StartsWith("System")) return v;
			var n = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
			t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(n, null);
			CopyFields(v, n, map, depth + 1);
			return n;
		}
		static object CloneShallow(Object o)
		{
			var copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, null);
			copy.NewId();
			// As the engine copies an asset: the copy gets its own arrays (nested ones too), lists and dictionaries.
			foreach (var f in Fields(o.GetType()))
				if (f.GetValue(o) is ICollection c) f.SetValue(copy, c is Array a ? Rows((Array)a.Clone()) : Activator.CreateInstance(c.GetType(), c));
			return copy;
		}
		static Array Rows(Array a)
		{
			if (a is Array[] rows) for (int i = 0; i < rows.Length; i++) rows[i] = (Array)rows[i]?.Clone();
			return a;
		}
	}
}
