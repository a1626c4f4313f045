// Stand-in for Unity's UnityEngine.GameObject (engine not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class GameObject : Object {
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool m_DontDestroy;
		internal bool m_Prefab;
		internal bool m_Dying;

		/// <summary>
		/// This stub keeps any int as the layer, whereas Unity accepts only layers 0 to 31 and logs
		/// an error for others.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// This stub stores any string as the tag, whereas Unity throws when the tag is not defined
		/// in the project's tag manager.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, Type.EmptyTypes) { }

		public GameObject(string name, params Type[] components) {
			this.name = name;
			var t = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
			t.m_GameObject = this;
			m_Components.Add(t);
			EngineLoop.Register(this);
			foreach (var c in components)
				if (c != typeof(Transform) && c != typeof(RectTransform))
					AddComponent(c);
		}

		public Transform transform => (Transform)m_Components[0];
		public GameObject gameObject => this;
		public bool activeSelf => m_ActiveSelf;
		public bool activeInHierarchy => m_ActiveSelf && !m_Destroyed && ((object)transform.m_Parent == null || transform.m_Parent.gameObject.activeInHierarchy);

		public void SetActive(bool value) {
			if (m_ActiveSelf == value)
				return;
			m_ActiveSelf = value;
			EngineLoop.RefreshTree(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type) {
			if (type == typeof(Transform))
				return null;
			if (type == typeof(RectTransform)) {
				if (!(transform is RectTransform))
					transform.ReplaceWith(new RectTransform());
				return transform;
			}
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (req != null && (object)GetComponent(req) == null)
						AddComponent(req);
			var c = AddComponentRaw(type);
			EngineLoop.Refresh(c);
			return c;
		}

		internal Component AddComponentRaw(Type type) {
			var c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			return c;
		}

		public T GetComponent<T>() {
			foreach (var c in m_Components)
				if (!c.m_Destroyed && c is T t)
					return t;
			return default;
		}

		public Component GetComponent(Type type) {
			foreach (var c in m_Components)
				if (!c.m_Destroyed && type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T[] GetComponents<T>() {
			var list = new List<T>();
			Collect(list, false, false);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false) {
			var list = new List<T>();
			Collect(list, true, includeInactive);
			return list.Count > 0 ? list[0] : default;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			var list = new List<T>();
			Collect(list, true, includeInactive);
			return list.ToArray();
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) {
			result.Clear();
			Collect(result, true, includeInactive);
		}

		public T GetComponentInParent<T>() {
			for (var t = transform; (object)t != null; t = t.m_Parent)
				if (t.gameObject.activeInHierarchy) {
					var c = t.gameObject.GetComponent<T>();
					if (c != null)
						return c;
				}
			return default;
		}

		void Collect<T>(List<T> list, bool children, bool includeInactive) {
			if (!includeInactive && children && !activeInHierarchy)
				return;
			foreach (var c in m_Components)
				if (!c.m_Destroyed && c is T t)
					list.Add(t);
			if (children)
				foreach (var child in transform.m_Children)
					child.gameObject.Collect(list, true, includeInactive);
		}

		// Active objects only, by name or by a path "a/b" (an object a with a child b; "/a/b": a is a root).
		public static GameObject Find(string name) {
			if (name.Contains('/')) {
				bool rooted = name.StartsWith("/");
				var parts = name.TrimStart('/').Split('/', 2);
				foreach (var go in EngineLoop.SceneObjects())
					if ((!rooted || (object)go.transform.m_Parent == null) && go.name == parts[0]) {
						var t = go.transform.Find(parts[1]);
						if ((object)t != null && t.gameObject.activeInHierarchy)
							return t.gameObject;
					}
				return null;
			}
			foreach (var go in EngineLoop.SceneObjects())
				if (go.name == name && go.activeInHierarchy)
					return go;
			return null;
		}
	}
}
