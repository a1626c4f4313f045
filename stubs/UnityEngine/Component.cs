// Stand-in for Unity's Component, Behaviour, MonoBehaviour, Transform and RectTransform (engine not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public class Component : Object {
		internal GameObject m_GameObject;
		internal bool m_Awoken;

		public GameObject gameObject => m_GameObject;
		public Transform transform => m_GameObject.transform;
		public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }

		public override string name {
			get => (object)m_GameObject != null ? m_GameObject.name : base.name;
			set { if ((object)m_GameObject != null) m_GameObject.name = value; else base.name = value; }
		}

		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
		public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { m_GameObject.GetComponentsInChildren(includeInactive, result); }
		public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }
	}

	public class Behaviour : Component {
		internal bool m_Enabled = true;
		internal bool m_OnEnabled;
		internal bool m_Started;

		public bool enabled {
			get => m_Enabled;
			set {
				if (m_Enabled == value)
					return;
				m_Enabled = value;
				EngineLoop.Refresh(this);
			}
		}

		public bool isActiveAndEnabled => m_Enabled && m_GameObject.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour {
		internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine) { return EngineLoop.StartCoroutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value) {
			var m = EngineLoop.FindMethod(GetType(), methodName, -1);
			if (m == null) {
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			var routine = (IEnumerator)m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 1 ? new[] { value } : null, null);
			return EngineLoop.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(IEnumerator routine) {
			foreach (var co in m_Coroutines.ToArray())
				if (co.m_Routine == routine)
					EngineLoop.Stop(co);
		}

		public void StopCoroutine(Coroutine routine) {
			if (routine != null && routine.m_Owner == this)
				EngineLoop.Stop(routine);
		}

		public void StopCoroutine(string methodName) {
			foreach (var co in m_Coroutines.ToArray())
				if (co.m_Name == methodName)
					EngineLoop.Stop(co);
		}

		public void StopAllCoroutines() {
			foreach (var co in m_Coroutines.ToArray())
				EngineLoop.Stop(co);
		}

		public void Invoke(string methodName, float time) { EngineLoop.AddInvoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { EngineLoop.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke() { EngineLoop.CancelInvoke(this, null); }
		public void CancelInvoke(string methodName) { EngineLoop.CancelInvoke(this, methodName); }
		public bool IsInvoking(string methodName) { return EngineLoop.IsInvoking(this, methodName); }
		public bool IsInvoking() { return EngineLoop.IsInvoking(this, null); }

		public static void print(object message) { Debug.Log(message); }
	}

	// Positions ignore rotation: world position = parent's world position + localPosition scaled by the parent's lossyScale.
	public class Transform : Component, IEnumerable {
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		internal Vector3 m_LocalPosition;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;

		internal Transform() { }

		public Transform parent { get => m_Parent; set => SetParent(value, true); }
		public Transform root => (object)m_Parent == null ? this : m_Parent.root;
		public int childCount => m_Children.Count;
		/// <summary>
		/// A root gives 0 here, unlike Unity, where a root object's sibling index is its place
		/// among the scene's root objects.
		/// </summary>
		public int GetSiblingIndex() { return (object)m_Parent == null ? 0 : m_Parent.m_Children.IndexOf(this); }
		public Transform GetChild(int index) { return m_Children[index]; }
		public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }

		public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
		public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
		public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
		/// <summary>
		/// The world rotation is just the local rotation here, with parents ignored; in Unity,
		/// rotation combines the rotations of all parents.
		/// </summary>
		public Quaternion rotation { get => m_LocalRotation; set => m_LocalRotation = value; }

		public Vector3 lossyScale => (object)m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

		public Vector3 position {
			get => (object)m_Parent == null ? m_LocalPosition : m_Parent.position + Vector3.Scale(m_LocalPosition, m_Parent.lossyScale);
			set => m_LocalPosition = (object)m_Parent == null ? value : Divide(value - m_Parent.position, m_Parent.lossyScale);
		}

		static Vector3 Divide(Vector3 a, Vector3 b) {
			return new Vector3(b.x != 0 ? a.x / b.x : 0, b.y != 0 ? a.y / b.y : 0, b.z != 0 ? a.z / b.z : 0);
		}

		/// <summary>
		/// Moves along world axes; Unity's Translate(Vector3) defaults to Space.Self, which first
		/// turns the step by the object's rotation.
		/// </summary>
		public void Translate(Vector3 translation) { position += translation; }
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }

		public void SetParent(Transform p) { SetParent(p, true); }

		public void SetParent(Transform p, bool worldPositionStays) {
			for (var t = p; (object)t != null; t = t.m_Parent)
				if (t == this)
					return;
			Vector3 pos = position, scale = lossyScale;
			if ((object)m_Parent != null)
				m_Parent.m_Children.Remove(this);
			m_Parent = p;
			if ((object)p != null)
				p.m_Children.Add(this);
			if (worldPositionStays) {
				position = pos;
				m_LocalScale = (object)p == null ? scale : Divide(scale, p.lossyScale);
			}
			EngineLoop.RefreshTree(gameObject);
		}

		// A direct child by name, or a path "a/b" below this transform; inactive children count.
		public Transform Find(string n) {
			var t = this;
			foreach (var part in n.Split('/')) {
				t = t.m_Children.Find(c => c.name == part);
				if ((object)t == null)
					return null;
			}
			return t;
		}

		public Transform FindChild(string n) { return Find(n); }

		internal virtual void CopyFrom(Transform src) {
			m_LocalPosition = src.m_LocalPosition;
			m_LocalRotation = src.m_LocalRotation;
			m_LocalScale = src.m_LocalScale;
		}

		// AddComponent<RectTransform> on a plain object: the RectTransform takes this transform's place.
		internal void ReplaceWith(Transform t) {
			t.m_GameObject = m_GameObject;
			t.CopyFrom(this);
			t.m_Parent = m_Parent;
			if ((object)m_Parent != null)
				m_Parent.m_Children[m_Parent.m_Children.IndexOf(this)] = t;
			foreach (var c in m_Children) {
				c.m_Parent = t;
				t.m_Children.Add(c);
			}
			m_GameObject.m_Components[0] = t;
			m_Destroyed = true;
		}
	}

	// Anchors are kept but not laid out: anchoredPosition is localPosition's x and y, the rect is sizeDelta around the pivot.
	public sealed class RectTransform : Transform {
		Vector2 m_SizeDelta = new Vector2(100, 100);
		Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
		public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
		public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
		public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }

		public Vector2 anchoredPosition {
			get => new Vector2(m_LocalPosition.x, m_LocalPosition.y);
			set => m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z);
		}

		public Rect rect => new Rect(-m_Pivot.x * m_SizeDelta.x, -m_Pivot.y * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y);

		public Vector2 offsetMin {
			get => anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
			set {
				Vector2 offset = value - offsetMin;
				m_SizeDelta -= offset;
				anchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
			}
		}

		public Vector2 offsetMax {
			get => anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
			set {
				Vector2 offset = value - offsetMax;
				m_SizeDelta += offset;
				anchoredPosition += Vector2.Scale(offset, m_Pivot);
			}
		}

		// Bottom-left, top-left, top-right, bottom-right, in world space.
		public void GetWorldCorners(Vector3[] fourCornersArray) {
			Vector3 s = lossyScale, p = position;
			Rect r = rect;
			float x0 = p.x + r.xMin * s.x, x1 = p.x + r.xMax * s.x, y0 = p.y + r.yMin * s.y, y1 = p.y + r.yMax * s.y;
			fourCornersArray[0] = new Vector3(x0, y0, p.z);
			fourCornersArray[1] = new Vector3(x0, y1, p.z);
			fourCornersArray[2] = new Vector3(x1, y1, p.z);
			fourCornersArray[3] = new Vector3(x1, y0, p.z);
		}

		internal override void CopyFrom(Transform src) {
			base.CopyFrom(src);
			if (src is RectTransform r) {
				m_SizeDelta = r.m_SizeDelta;
				m_AnchorMin = r.m_AnchorMin;
				m_AnchorMax = r.m_AnchorMax;
				m_Pivot = r.m_Pivot;
			}
		}
	}
}
