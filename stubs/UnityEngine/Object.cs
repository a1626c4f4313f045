// Stand-in for Unity's UnityEngine.Object and ScriptableObject (engine not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine {
	public class Object {
		static int s_NextId;
		readonly int m_InstanceID = --s_NextId;
		string m_Name = "";
		internal bool m_Destroyed;

		public virtual string name { get => m_Name; set => m_Name = value; }

		public int GetInstanceID() { return m_InstanceID; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override int GetHashCode() { return m_InstanceID; }

		public override bool Equals(object other) {
			if (other != null && !(other is Object))
				return false;
			return Same(this, other as Object);
		}

		// Unity's rule: a destroyed object compares equal to null.
		static bool Same(Object a, Object b) {
			bool an = (object)a == null, bn = (object)b == null;
			if (an && bn)
				return true;
			if (bn)
				return a.m_Destroyed;
			if (an)
				return b.m_Destroyed;
			return ReferenceEquals(a, b);
		}

		public static bool operator ==(Object a, Object b) { return Same(a, b); }
		public static bool operator !=(Object a, Object b) { return !Same(a, b); }
		public static implicit operator bool(Object exists) { return !Same(exists, null); }

		public static void Destroy(Object obj, float t = 0f) { EngineLoop.QueueDestroy(obj, t); }
		/// <summary>
		/// allowDestroyingAssets is ignored here; Unity refuses to destroy an asset unless it is
		/// true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) { EngineLoop.DestroyNow(obj); }
		public static void DestroyObject(Object obj, float t = 0f) { Destroy(obj, t); }

		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if ((object)go == null)
				return;
			if ((object)go.transform.parent != null)
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
			go.m_DontDestroy = true;
		}

		public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, false, null); }
		public static Object Instantiate(Object original, Transform parent) { return Cloner.Instantiate(original, parent, false, null); }
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Cloner.Instantiate(original, parent, instantiateInWorldSpace, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Instantiate(original, null, false, (position, rotation)); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Cloner.Instantiate(original, parent, false, (position, rotation)); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static Object FindObjectOfType(Type type) {
			foreach (var o in EngineLoop.Find(type, false))
				return o;
			return null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object { return EngineLoop.Find(typeof(T), false).ConvertAll(o => (T)o).ToArray(); }
		public static Object[] FindObjectsOfType(Type type) { return EngineLoop.Find(type, false).ToArray(); }
	}

	public class ScriptableObject : Object {
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		public static ScriptableObject CreateInstance(Type type) {
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			EngineLoop.s_Assets.Add(so);
			EngineLoop.SendMessage(so, "Awake");
			EngineLoop.SendMessage(so, "OnEnable");
			return so;
		}
	}

	// Instantiate: copies a GameObject tree with its components' fields; references into the copied tree are remapped.
	sealed class Cloner {
		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
		readonly Dictionary<object, object> m_Map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
		readonly List<Component> m_Sources = new List<Component>();

		internal static Object Instantiate(Object original, Transform parent, bool worldSpace, (Vector3 pos, Quaternion rot)? placed) {
			if ((object)original == null || original.m_Destroyed)
				throw new ArgumentException("The Object you want to instantiate is null.");
			var cloner = new Cloner();
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if ((object)src == null)
				return cloner.CloneAsset(original);
			EngineLoop.s_Suspend++;
			GameObject root;
			try {
				root = cloner.CloneTree(src);
				foreach (var c in cloner.m_Sources)
					cloner.CopyComponent(c, (Component)cloner.m_Map[c]);
				root.name = src.name + "(Clone)";
				root.m_ActiveSelf = src.m_Prefab || src.m_ActiveSelf;
				Transform st = src.transform, rt = root.transform;
				if (worldSpace || (object)parent == null) {
					rt.m_LocalPosition = st.position;
					rt.m_LocalScale = st.lossyScale;
				}
				if ((object)parent != null)
					rt.SetParent(parent, worldSpace);
				if (placed.HasValue) {
					rt.position = placed.Value.pos;
					rt.m_LocalRotation = placed.Value.rot;
				}
			} finally {
				EngineLoop.s_Suspend--;
			}
			EngineLoop.RefreshTree(root);
			return (Object)cloner.m_Map[original];
		}

		GameObject CloneTree(GameObject src) {
			var go = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
			go.m_ActiveSelf = src.m_ActiveSelf;
			go.layer = src.layer;
			go.tag = src.tag;
			m_Map[src] = go;
			foreach (var c in src.m_Components) {
				if (c.m_Destroyed)
					continue;
				m_Sources.Add(c);
				m_Map[c] = c is Transform ? go.transform : go.AddComponentRaw(c.GetType());
			}
			foreach (var child in src.transform.m_Children.ToArray()) {
				var cc = CloneTree(child.gameObject);
				cc.transform.m_Parent = go.transform;
				go.transform.m_Children.Add(cc.transform);
			}
			return go;
		}

		void CopyComponent(Component src, Component dst) {
			if (src is Transform st) {
				((Transform)dst).CopyFrom(st);
				return;
			}
			if (src is Behaviour sb)
				((Behaviour)dst).m_Enabled = sb.m_Enabled;
			CopyFields(src, dst);
		}

		Object CloneAsset(Object original) {
			var copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
			m_Map[original] = copy;
			CopyFields(original, copy);
			copy.name = original.name + "(Clone)";
			return copy;
		}

		void CopyFields(object src, object dst) {
			foreach (var f in FieldsOf(src.GetType()))
				f.SetValue(dst, Copy(f.GetValue(src)));
		}

		// Fields below the engine's base classes; [NonSerialized] ones and plain delegates/events are not copied (Unity doesn't).
		static FieldInfo[] FieldsOf(Type type) {
			lock (s_Fields) {
				if (s_Fields.TryGetValue(type, out var fields))
					return fields;
				var list = new List<FieldInfo>();
				bool closure = IsClosure(type);
				// Private fields without [SerializeField] are copied here too, as are fields of
				// types Unity can't serialize. Unity's Instantiate copies only serialized fields,
				// and the rest keep whatever the clone's own construction gives them.
				for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (closure || (!f.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(f.FieldType)))
							list.Add(f);
				return s_Fields[type] = list.ToArray();
			}
		}

		static bool IsClosure(Type t) { return t.IsDefined(typeof(CompilerGeneratedAttribute), false); }

		object Copy(object v) {
			if (v == null || v is string || v.GetType().IsValueType)
				return v;
			if (m_Map.TryGetValue(v, out var mapped))
				return mapped;
			switch (v) {
			case Object _:
				return v;
			case Delegate d:
				return CopyDelegate(d);
			case UnityEventBase e:
				return m_Map[v] = e.CloneRemapped(t => t is Delegate ? t : Copy(t));
			case Array a: {
				var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
					copy.SetValue(Copy(a.GetValue(i)), i);
				return copy;
			}
			}
			var type = v.GetType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
				var list = (IList)Activator.CreateInstance(type);
				foreach (var item in (IList)v)
					list.Add(Copy(item));
				return list;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>)) {
				var dict = (IDictionary)Activator.CreateInstance(type);
				foreach (DictionaryEntry item in (IDictionary)v)
					dict[Copy(item.Key)] = Copy(item.Value);
				return dict;
			}
			bool closure = IsClosure(type);
			// An object whose type lacks [Serializable], or is in a System namespace, is shared by
			// reference between the original and the clone here. In Unity such fields aren't
			// serialized, so the clone keeps what its own field initializers give.
			if (closure ? !RefersToClone(v) : !type.IsDefined(typeof(SerializableAttribute), false) || (type.Namespace ?? "").StartsWith("System"))
				return v;
			var obj = !closure && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
				? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
			// Recording the copy before its fields are filled keeps an instance that is referenced
			// twice shared in the clone, and ends cycles. Outside [SerializeReference], Unity's
			// serializer makes a separate copy at each reference.
			m_Map[v] = obj;
			CopyFields(v, obj);
			return obj;
		}

		object CopyDelegate(Delegate d) {
			var calls = d.GetInvocationList();
			if (calls.Length > 1) {
				Delegate sum = null;
				foreach (var c in calls)
					sum = Delegate.Combine(sum, (Delegate)CopyDelegate(c));
				return sum;
			}
			if (d.Target == null)
				return d;
			var target = Copy(d.Target);
			return ReferenceEquals(target, d.Target) ? d : Delegate.CreateDelegate(d.GetType(), target, d.Method);
		}

		// A lambda's captured variables are copied only when they hold something in the copied tree.
		bool RefersToClone(object closure) {
			foreach (var f in FieldsOf(closure.GetType())) {
				var v = f.GetValue(closure);
				if (v == null)
					continue;
				if (m_Map.ContainsKey(v) || (IsClosure(v.GetType()) && RefersToClone(v)))
					return true;
			}
			return false;
		}
	}
}
