// Stand-in for the Unity engine: GameObject (components, active state, messages, find).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true, m_dontDestroy, m_isAsset;
		internal Transform m_transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			m_isAsset = Engine.s_loadingAsset;
			m_transform = new Transform { m_go = this };
			m_components.Add(m_transform);
			Engine.Register(this);
		}
		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (var t in components) AddComponent(t);
		}

		public Transform transform => m_transform;
		public SceneManagement.Scene scene => new SceneManagement.Scene(!m_isAsset);
		public GameObject gameObject => this;
		/// <summary>
		/// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is
		/// not defined in the project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool isStatic { get; set; }
		public bool activeSelf => m_activeSelf;
		public bool activeInHierarchy => m_activeSelf && (m_transform.m_parent == null || m_transform.m_parent.m_go.activeInHierarchy);
		public void SetActive(bool value)
		{
			if (m_activeSelf == value) return;
			m_activeSelf = value;
			Engine.RefreshTree(this);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
			var c = (Component)Activator.CreateInstance(type, true);
			c.m_go = this;
			if (c is Transform t)
			{
				t.TakePlace(m_transform);
				m_components[0] = m_transform = t;
				return t;
			}
			Engine.InitSerialized(c);
			m_components.Add(c);
			if (c is MonoBehaviour mb) Engine.Refresh(mb);
			return c;
		}

		IEnumerable<Component> Live => m_components.Where(c => !c.m_destroyed);
		public T GetComponent<T>() => Live.OfType<T>().FirstOrDefault();
		public Component GetComponent(Type type) => Live.FirstOrDefault(type.IsInstanceOfType);
		public T[] GetComponents<T>() => Live.OfType<T>().ToArray();
		public Component[] GetComponents(Type type) => Engine.Typed(Live.Where(type.IsInstanceOfType), type);

		internal IEnumerable<GameObject> Tree(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			yield return this;
			foreach (var child in m_transform.m_children.ToArray())
				foreach (var g in child.m_go.Tree(includeInactive)) yield return g;
		}
		IEnumerable<GameObject> Ancestry()
		{
			for (var t = m_transform; t != null; t = t.m_parent) yield return t.m_go;
		}
		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => Tree(includeInactive).SelectMany(g => g.GetComponents<T>()).FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => Tree(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
		public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) => Engine.Typed(Tree(includeInactive).SelectMany(g => g.GetComponents(type)), type);
		public T GetComponentInParent<T>() => Ancestry().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).FirstOrDefault();
		public T[] GetComponentsInParent<T>(bool includeInactive) => Ancestry().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();

		public void SendMessage(string methodName) => Engine.Send(new[] { this }, methodName, null, false, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, object value) => Engine.Send(new[] { this }, methodName, value, true, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, SendMessageOptions options) => Engine.Send(new[] { this }, methodName, null, false, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options) => Engine.Send(new[] { this }, methodName, value, true, options);
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) => Engine.Send(Ancestry().ToArray(), methodName, value, true, options);

		public static GameObject Find(string name)
		{
			if (name.Contains('/'))
			{
				var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (var r in Engine.Roots().Where(g => g.name == parts[0] && g.activeInHierarchy))
				{
					var t = parts.Length > 1 ? r.transform.Find(parts[1]) : r.transform;
					if (t != null && t.m_go.activeInHierarchy) return t.m_go;
				}
				return null;
			}
			return Engine.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}
	}
}

namespace UnityEngine.SceneManagement
{
	// The scene an object lies in: valid for scene objects, not for assets such as loaded prefabs.
	public readonly struct Scene
	{
		readonly bool m_valid;
		internal Scene(bool valid) { m_valid = valid; }
		public bool IsValid() => m_valid;
	}
}
